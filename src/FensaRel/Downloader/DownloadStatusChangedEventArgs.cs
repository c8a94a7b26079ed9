/*
 * Event data for a download status change, telling whether it can resume.
 */
using System;


namespace FensaRel.Downloader
{
    public class DownloadStatusChangedEventArgs : EventArgs
    {
        public bool canResume;
    }
}
