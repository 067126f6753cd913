// Stand-in for Xilium.CefGlue.WindowsForms, CefGlue's Windows Forms control, which no registry here
// serves. It draws nothing: it fetches each page with System.Net.WebRequest off the control's thread
// and raises its events on the control's thread, with only the members that Whiskey.Browser.Core calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    public class CefWebBrowser : Control
    {
        private readonly List<string> history = new List<string>();
        private int current = -1;
        private int loads;

        public CefWebBrowser()
        {
            StartUrl = "about:blank";
        }

        public event EventHandler<FrameEventArgs> LoadStarted;
        public event EventHandler<FrameEventArgs> LoadEnd;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler LoadingStateChange;
        public event EventHandler<KeyboardEventArgs> Keyboard;
        /// <summary>
        /// CefGlue's own control also downloads responses whose type it cannot display. This stub
        /// downloads only when Content-Disposition begins with "attachment".
        /// </summary>
        public event EventHandler<BeforeDownloadEventArgs> BeforeDownload;
        public event EventHandler<DownloadUpdatedEventArgs> DownloadUpdated;
        public event EventHandler BeforeClose;

        public string StartUrl { get; set; }

        public string Title { get; private set; }

        public CefBrowser Browser { get; private set; }

        public void NavigateTo(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out _))
                url = "http://" + url;
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            Load(++current);
        }

        public void GoBack()
        {
            if (current > 0)
                Load(--current);
        }

        public void GoForward()
        {
            if (current < history.Count - 1)
                Load(++current);
        }

        public void GoRefresh()
        {
            if (current >= 0)
                Load(current);
        }

        internal void RaiseNewWindow(string targetUrl)
        {
            NewWindow?.Invoke(this, new NewWindowEventArgs { TargetUrl = targetUrl });
        }

        internal void RaiseBeforeClose()
        {
            BeforeClose?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Browser == null)
            {
                Browser = new CefBrowser(this);
                NavigateTo(StartUrl);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keyboard?.Invoke(this, new KeyboardEventArgs { KeyEvent = new CefKeyEvent { EventType = CefKeyEventType.RawKeyDown, WindowsKeyCode = (int)(keyData & Keys.KeyCode) } });
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Load(int entry)
        {
            var frame = Browser.GetMainFrame();
            string url = frame.Url = history[entry];
            int load = ++loads;
            Browser.IsLoading = true;
            LoadStarted?.Invoke(this, new FrameEventArgs { Frame = frame });
            AddressChanged?.Invoke(this, new AddressChangedEventArgs { Address = url });
            LoadingStateChange?.Invoke(this, EventArgs.Empty);
            // Started from the IO thread, after the tasks posted before it, and fetched beside the other loads.
            CefRuntime.Post(() => Task.Run(() =>
            {
                string disposition;
                byte[] data = Fetch(url, out disposition);
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        // A load that a later one has replaced ends unseen.
                        if (load == loads)
                            Loaded(frame, url, data, disposition);
                    }));
                }
                catch (InvalidOperationException)
                {
                    // The control is gone: nothing is left to show the page in.
                }
            }));
        }

        // about:blank, and a URL that can't be fetched, give an empty page.
        private static byte[] Fetch(string url, out string disposition)
        {
            disposition = null;
            try
            {
                var request = WebRequest.Create(url);
                var http = request as HttpWebRequest;
                if (http != null)
                    http.CookieContainer = CefCookieManager.GetGlobal(null).Cookies;
                WebResponse response;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = e.Response;
                }
                using (response)
                using (var body = new MemoryStream())
                {
                    disposition = response.Headers["Content-Disposition"];
                    response.GetResponseStream().CopyTo(body);
                    return body.ToArray();
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        private void Loaded(CefFrame frame, string url, byte[] data, string disposition)
        {
            Browser.IsLoading = false;
            if (disposition != null && disposition.StartsWith("attachment", StringComparison.OrdinalIgnoreCase))
            {
                LoadingStateChange?.Invoke(this, EventArgs.Empty);
                var callback = new CefBeforeDownloadCallback(data, new ContentDisposition(disposition).FileName ?? Path.GetFileName(new Uri(url).LocalPath));
                BeforeDownload?.Invoke(this, new BeforeDownloadEventArgs { CallBack = callback });
                if (callback.Saved)
                    DownloadUpdated?.Invoke(this, new DownloadUpdatedEventArgs { Browser = Browser, DownloadItem = new CefDownloadItem { IsComplete = true } });
                return;
            }
            // The body is always decoded as UTF-8 here, whatever charset the response declares;
            // Chromium honours the declared charset.
            frame.Source = Encoding.UTF8.GetString(data);
            var title = Regex.Match(frame.Source, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : url;
            LoadingStateChange?.Invoke(this, EventArgs.Empty);
            LoadEnd?.Invoke(this, new FrameEventArgs { Frame = frame });
        }
    }

    public sealed class FrameEventArgs : EventArgs
    {
        public CefFrame Frame { get; internal set; }
    }

    public sealed class AddressChangedEventArgs : EventArgs
    {
        public string Address { get; internal set; }
    }

    public sealed class NewWindowEventArgs : EventArgs
    {
        public string TargetUrl { get; internal set; }
    }

    public sealed class KeyboardEventArgs : EventArgs
    {
        public CefKeyEvent KeyEvent { get; internal set; }
    }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; internal set; }

        public int WindowsKeyCode { get; internal set; }
    }

    // Only key downs are raised here.
    public enum CefKeyEventType
    {
        RawKeyDown,
    }

    public sealed class BeforeDownloadEventArgs : EventArgs
    {
        public CefBeforeDownloadCallback CallBack { get; internal set; }
    }

    public sealed class CefBeforeDownloadCallback
    {
        private readonly byte[] data;
        private readonly string suggestedName;

        internal CefBeforeDownloadCallback(byte[] data, string suggestedName)
        {
            this.data = data;
            this.suggestedName = suggestedName;
        }

        internal bool Saved { get; private set; }

        // No dialog is shown: an empty path saves under the suggested name in the user's Downloads folder.
        public void Continue(string downloadPath, bool showDialog)
        {
            // The path becomes the user's Downloads folder, and showDialog is ignored. CEF instead
            // uses its default temp directory when the path is blank, and shows a Save As dialog
            // when showDialog is true.
            if (string.IsNullOrEmpty(downloadPath))
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                Directory.CreateDirectory(folder);
                downloadPath = Path.Combine(folder, suggestedName);
            }
            File.WriteAllBytes(downloadPath, data);
            Saved = true;
        }
    }

    public sealed class DownloadUpdatedEventArgs : EventArgs
    {
        public CefBrowser Browser { get; internal set; }

        public CefDownloadItem DownloadItem { get; internal set; }
    }

    public sealed class CefDownloadItem
    {
        public bool IsComplete { get; internal set; }
    }
}
