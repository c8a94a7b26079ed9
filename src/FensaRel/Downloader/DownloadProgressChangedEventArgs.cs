/*
 * Event data reporting download progress: byte counts, percentage, current speed and time left.
 */
using System;


namespace FensaRel.Downloader
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long bytesReceived;
        public long bytesToReceive;
        public float progressPercentage;
        public float currentSpeed;
        public long timeLeft;
    }
}
