/*
 * Downloads an image from an absolute URL on a background task and reports the outcome through
 * DownloadCompleted. The handler runs on the task's thread, not the caller's, so UI code must
 * marshal back itself. On success it gets a Bitmap plus the URL. A URL that is not well-formed and
 * absolute, or any exception in the download, gives a null icon and a null Url instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading.Tasks;
using Whiskey.Browser.Core.Handlers;

namespace Whiskey.Browser.Core.Helpers
{
    /// <summary>
    /// 즐겨찾기 아이콘을 가져오는 기능을 정의합니다.
    /// </summary>
    public class Favicons
    {
        #region "Events"
        /// <summary>
        /// A private backing event lets only this class raise it; a null value means no
        /// subscribers.
        /// </summary>
        private event OnFaviconLoadEventHandler _downloadCompleted;
        public event OnFaviconLoadEventHandler DownloadCompleted
        {
            add { _downloadCompleted += value; }
            remove { _downloadCompleted -= value; }
        }
        #endregion

        #region "Method"
        public void DownloadIcon(string iconUrl)
        {
            // Task.Start queues the work on the default scheduler, so DownloadIcon returns before
            // any download happens.
            new Task(() =>
            {
                if (Uri.IsWellFormedUriString(iconUrl, UriKind.Absolute))
                {
                    try
                    {
                        var c = System.Net.WebRequest.Create(new Uri(iconUrl));
                        Bitmap bitmap;
                        // The image is copied into a new Bitmap while the stream is still open,
                        // because an Image from FromStream needs its stream to stay alive and all
                        // three are disposed here.
                        using (var r = c.GetResponse())
                        using (var s = r.GetResponseStream())
                        using (var image = Image.FromStream(s))
                            bitmap = new Bitmap(image);

                        if(_downloadCompleted != null)
                            _downloadCompleted(this, new Events.OnFaviconLoadEventArgs(icon: bitmap, url: iconUrl));
                    }
                    
                    catch
                    {
                        if(_downloadCompleted != null)
                            _downloadCompleted(this, new Events.OnFaviconLoadEventArgs(null));
                    }
                }
                else
                {
                    if(_downloadCompleted != null)
                        _downloadCompleted(this, new Events.OnFaviconLoadEventArgs(null));
                }
            }).Start();
        }
        #endregion
    }
}
