/*
 * Wraps the CefGlue Windows Forms browser control behind IWebCore, turning CEF events into this
 * library's own events and adding navigation, script, cookie and favicon helpers. The constructor
 * subscribes to the base control's events once, and each handler forwards to a private event field
 * only when it has subscribers. When a load ends, the main frame's source is fetched
 * asynchronously and parsed on the control's thread for an icon link. A Favicons download then
 * starts, and its result is raised again as OnFaviconLoad. Cookies are set by posting a task to
 * the CEF IO thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using Whiskey.Browser.Core.Handlers;
using Whiskey.Browser.Utility.Text;
using Whiskey.Browser.Core.Helpers;
using Whiskey.Browser.Core.Events;

namespace Whiskey.Browser.Core
{
    /// <summary>
    /// Contract for a browser core: page info, navigation commands, cookie setting and the
    /// lifecycle events that WebKit raises.
    /// </summary>
    public interface IWebCore
    {
        string StartLoad { get; set; }
        string HomeUrl { get; set; }

        IWebView WebView { get; set; }
        string PageTitle { get; }
        string PageUrl { get; }

        void CommandHome();
        void CommandBack();
        void CommandForward();
        void CommandRefresh();
        void CommandDispose();
        void LoadURL(string url);
        void SetCookie(string urlString, string name, string value);

        event OnStartEventHandler OnStart;
        event OnCloseEventHandler OnClose;
        event OnCompletedEventHandler OnCompleted;
        event OnFaviconLoadEventHandler OnFaviconLoad;
        event OnCreatedWindowEventHandler OnCreatedWindow;
        event OnLoadingStateChangeEventHandler OnStateChange;
    }

    public class WebKit : CefWebBrowser, IWebCore
    {
        #region "Delegates and Events"
        /// <summary>
        /// Each public event wraps a private event field through explicit add and remove, so the
        /// class raises it through the field after a null check for subscribers.
        /// </summary>
        private event OnStartEventHandler _onStart;
        public event OnStartEventHandler OnStart
        {
            add { _onStart += value; }
            remove { _onStart -= value; }
        }

        private event OnCloseEventHandler _onClose;
        public event OnCloseEventHandler OnClose
        {
            add { _onClose += value; }
            remove { _onClose -= value; }
        }

        private event OnCompletedEventHandler _onCompleted;
        public event OnCompletedEventHandler OnCompleted
        {
            add { _onCompleted += value; }
            remove { _onCompleted -= value; }
        }

        private event OnCreatedWindowEventHandler _onCreated;
        public event OnCreatedWindowEventHandler OnCreatedWindow
        {
            add { _onCreated += value; }
            remove { _onCreated -= value; }
        }

        private event OnLoadingStateChangeEventHandler _onLoadingStateChange;
        public event OnLoadingStateChangeEventHandler OnStateChange
        {
            add { _onLoadingStateChange += value; }
            remove { _onLoadingStateChange -= value; }
        }

        private event OnFaviconLoadEventHandler _onFaviconLoadEventHandler;
        public event OnFaviconLoadEventHandler OnFaviconLoad
        {
            add { _onFaviconLoadEventHandler += value; }
            remove { _onFaviconLoadEventHandler -= value; }
        }
        #endregion
       
        #region "Public Properties"
        /// <summary>
        /// StartLoad is a pass-through to the base control's StartUrl.
        /// </summary>
        public string StartLoad { get { return base.StartUrl; } set { base.StartUrl = value; } }

        public string HomeUrl { get; set; }

        public IWebView WebView { get; set; }

        public string PageTitle { get { return base.Title; } }

        /// <summary>
        /// Returns about:blank until the CEF browser exists; after that, the main frame's URL, even
        /// while a child frame is loading.
        /// </summary>
        public string PageUrl
        {
            get
            {
                if (base.Browser == null)
                    return "about:blank";
                else
                    return base.Browser.GetMainFrame().Url;
            }
        }
        #endregion

        public WebKit()
        {
            #region "Browser Events"
            // Forwards the URL of the frame named in the event, which need not be the main frame.
            base.LoadStarted += (s, e) =>
            {
                if (_onStart != null)
                    _onStart(this, new OnStartEventArgs(url: e.Frame.Url));
            };

            // Reports the frame URL, the control's title and the browser's loading flag, then
            // starts a favicon lookup on every load end.
            base.LoadEnd += (s, e) =>
            {
                if(_onCompleted != null)
                    _onCompleted(this, new OnCompletedEventArgs(url: e.Frame.Url, title: base.Title, isLoading: e.Frame.Browser.IsLoading));

                // Favicon
                GetFavicon(e.Frame);
            };

            base.NewWindow += (s, e) =>
            {
                if(_onCreated != null)
                    _onCreated(this, new OnCreatedWindowEventArgs(targetUrl: e.TargetUrl));
            };

            // An address change is reported through OnStateChange with only the URL set.
            base.AddressChanged += (s, e) =>
            {
                if(_onLoadingStateChange != null)
                    _onLoadingStateChange(this, new OnLoadingStateChangeEventArgs(url: e.Address));
            };

            base.LoadingStateChange += (s, e) =>
            {
                
            };

            // F5 on a raw key-down refreshes the page; every other key is left to CEF.
            base.Keyboard += (s, e) =>
            {
                if (e.KeyEvent.WindowsKeyCode == (int)Keys.F5 && e.KeyEvent.EventType == CefKeyEventType.RawKeyDown)
                {
                    base.GoRefresh();
                    return;
                }   
            };

            // An empty path with the dialog flag set lets CEF ask the user where to save, starting
            // from its suggested file name.
            base.BeforeDownload += (s, e) =>
            {
                e.CallBack.Continue(string.Empty, true);
            };

            base.DownloadUpdated += (s, e) =>
            {
                // A finished download in a popup that has no document closes that popup; false
                // asks for a normal, not forced, close.
                if (e.DownloadItem.IsComplete && e.Browser.IsPopup && !e.Browser.HasDocument)
                {
                    e.Browser.GetHost().CloseBrowser(false); // Close only popups.
                }
            };
            
            // OnClose is raised without the browser, so its Browser property is null.
            base.BeforeClose += (s, e) =>
            {
                if(_onClose != null)
                    _onClose(this, new OnCloseEventArgs());                
            };
            #endregion
        }

        #region "Public Method"
        /// <summary>
        /// OnStateChange is raised at once with the requested URL, so subscribers may see it again
        /// later from AddressChanged with the address CEF actually loads.
        /// </summary>
        public void LoadURL(string url)
        {
            base.NavigateTo(url);
            if (_onLoadingStateChange != null)
            {
                _onLoadingStateChange(this, new OnLoadingStateChangeEventArgs(url));
            }
        }

        /// <summary>
        /// Needs the CEF browser to exist, since base.Browser is used without a check; the frame
        /// URL serves as the script's source URL, with 0 as its start line.
        /// </summary>
        public void RunScirpt(String javascript)
        {
            CefFrame frame = base.Browser.GetMainFrame();
            frame.ExecuteJavaScript(javascript, frame.Url, 0);
        }

        public void CommandHome()
        {
            // A null HomeUrl falls back to about:blank, but an empty string is passed through
            // unchanged.
            base.NavigateTo(HomeUrl != null ? HomeUrl : "about:blank");
        }

        public void CommandBack()
        {
            base.GoBack();
        }

        public void CommandForward()
        {
            base.GoForward();
        }

        public void CommandRefresh()
        {
            base.GoRefresh();
        }

        public void CommandDispose()
        {
            base.Dispose();
        }
        #endregion
    
        #region "Private Method"
        /// <summary>
        /// Visit is called by CEF, so parsing and the download start are posted with BeginInvoke
        /// onto the control's thread. Relative links are resolved against the frame that finished
        /// loading, while the source always comes from the main frame.
        /// </summary>
        private void GetFavicon(CefFrame frame)
        {
            var sourceVisitor = new SourceVisitor(text =>
            {
                this.BeginInvoke(new Action(() =>
                {
                    string rhref = string.Empty;
                    // Only double-quoted rel and href values match, and the last matching link
                    // wins: with rel="icon" href="/a.png" followed by rel="apple-touch-icon"
                    // href="/b.png", rhref ends as "/b.png".
                    foreach (Match match in Regex.Matches(text, @"<link[^>]*(rel=""icon""|rel=""shortcut icon""|rel=""apple-touch-icon""|rel=""apple-touch-icon-precomposed"")[^>]*[\/]?>", RegexOptions.IgnoreCase))
                    {
                        var hrefMatch = Regex.Match(match.Value, @"href=""([^""]*)""", RegexOptions.IgnoreCase);
                        if (hrefMatch.Success)
                        {
                            rhref = hrefMatch.Groups[1].Value;
                        }
                    }

                    string favicon_url = string.Empty;
                    if (!string.IsNullOrEmpty(rhref) && (rhref.StartsWith("http") || Uri.IsWellFormedUriString(rhref, UriKind.Relative)))
                    {
                        if (Uri.IsWellFormedUriString(rhref, UriKind.Absolute))
                            favicon_url = rhref;
                        else if (Uri.IsWellFormedUriString(rhref, UriKind.Relative))
                            favicon_url = new Uri(new Uri(frame.Url), rhref).AbsoluteUri;
                    }
                    else
                        favicon_url = Whiskey.Browser.Utility.Text.UrlHelper.GetDomainFromUrl(frame.Url, true) + "/favicon.ico";

                    // A new Favicons per load; its result is raised again as OnFaviconLoad on the
                    // download task's thread, not the UI thread.
                    Favicons f = new Favicons();
                    f.DownloadCompleted += (s,e) =>
                    {
                        if(_onFaviconLoadEventHandler != null)
                            _onFaviconLoadEventHandler(this, e);
                    };

                    f.DownloadIcon(iconUrl: favicon_url);
                }));
            });

            frame.Browser.GetMainFrame().GetSource(sourceVisitor);
        }
        
        /// <summary>
        /// Returns before the cookie is set, because the task runs later on the CEF IO thread; its
        /// Success result is not read here.
        /// </summary>
        public void SetCookie(string urlString, string name, string value)
        {
            var cookie = new CefCookie();
            cookie.Name = name;
            cookie.Value = value;

            var t = new ExtendedTaskSetCookie(urlString, cookie);
            CefRuntime.PostTask(CefThreadId.IO, t);
        }
        #endregion
    }

    /// <summary>
    /// Adapts a CEF string visitor to a plain callback, which GetFavicon uses to receive the page
    /// source.
    /// </summary>
    public class SourceVisitor : CefStringVisitor
    {
        private readonly Action<string> _callback;
        
        public SourceVisitor(Action<string> callback)
	    {
            _callback = callback;
	    }

        protected override void Visit(string value)
        {
            _callback(value);
        }
    }
}
