// Stand-in for Xilium.CefGlue, the CefGlue binding of Chromium, which no registry here serves.
// A plain replacement, not a browser engine: it renders nothing and runs no JavaScript, and holds
// only the members that Whiskey.Browser.Core calls. CefWebBrowser.cs holds the control that drives it.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xilium.CefGlue.WindowsForms;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser
    {
        private readonly CefFrame mainFrame;

        internal CefBrowser(CefWebBrowser control)
        {
            Control = control;
            mainFrame = new CefFrame(this);
        }

        internal CefWebBrowser Control { get; private set; }

        public bool IsLoading { get; internal set; }

        // Pages never open popups here: window.open raises the control's NewWindow instead.
        public bool IsPopup { get { return false; } }

        public bool HasDocument { get { return mainFrame.Source != null; } }

        public CefFrame GetMainFrame()
        {
            return mainFrame;
        }

        public CefBrowserHost GetHost()
        {
            return new CefBrowserHost(this);
        }
    }

    public sealed class CefBrowserHost
    {
        private readonly CefBrowser browser;

        internal CefBrowserHost(CefBrowser browser)
        {
            this.browser = browser;
        }

        public void CloseBrowser(bool forceClose)
        {
            browser.Control.RaiseBeforeClose();
        }
    }

    public sealed class CefFrame
    {
        internal CefFrame(CefBrowser browser)
        {
            Browser = browser;
        }

        public CefBrowser Browser { get; private set; }

        public string Url { get; internal set; }

        // The text of the loaded document; null until a page has loaded.
        internal string Source { get; set; }

        // Knows only window.open('<url>') and window.close(); any other script does nothing.
        public void ExecuteJavaScript(string code, string url, int line)
        {
            var open = Regex.Match(code, @"^\s*window\.open\(\s*'([^']*)'");
            if (open.Success)
                Browser.Control.RaiseNewWindow(new Uri(new Uri(Url), open.Groups[1].Value).AbsoluteUri);
            else if (Regex.IsMatch(code, @"^\s*window\.close\(\s*\)"))
                Browser.GetHost().CloseBrowser(false);
        }

        public void GetSource(CefStringVisitor visitor)
        {
            visitor.Visit(Source ?? string.Empty);
        }
    }

    public abstract class CefStringVisitor
    {
        protected internal abstract void Visit(string value);
    }

    public abstract class CefTask
    {
        protected internal abstract void Execute();
    }

    public enum CefThreadId
    {
        IO,
    }

    public static class CefRuntime
    {
        private static readonly object gate = new object();
        private static Task io = Task.FromResult(0);

        public static void PostTask(CefThreadId threadId, CefTask task)
        {
            Post(task.Execute);
        }

        // The IO thread: actions run off the caller's thread, one after another in the order posted,
        // so a cookie set before a load is sent with it.
        internal static void Post(Action action)
        {
            lock (gate)
                io = io.ContinueWith(done => action());
        }
    }

    public sealed class CefCookie
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public sealed class CefCookieManager
    {
        private static readonly CefCookieManager global = new CefCookieManager();

        internal readonly CookieContainer Cookies = new CookieContainer();

        public static CefCookieManager GetGlobal(object callback)
        {
            return global;
        }

        public bool SetCookie(string url, CefCookie cookie, object callback)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return false;
            try
            {
                Cookies.Add(uri, new Cookie(cookie.Name, cookie.Value));
                return true;
            }
            catch (CookieException)
            {
                return false;
            }
        }
    }
}
