/*
 * Event data that carries the WebException from a failed download to its handlers.
 */
using System;
using System.Net;


namespace FensaRel.Downloader
{
    public class DownloadErrorEventArgs : EventArgs
    {
        public WebException exception;

        public DownloadErrorEventArgs(WebException e)
        {
            this.exception = e;
        }
    }
}
