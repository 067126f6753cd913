/*
 * Carries the browser for an OnClose event; WebKit raises it with the parameterless constructor,
 * so Browser stays null.
 */
using Xilium.CefGlue;

namespace Whiskey.Browser.Core.Events
{
    public class OnCloseEventArgs
    {
        public CefBrowser Browser { get; private set; }

        public OnCloseEventArgs()
        {
            
        }

        public OnCloseEventArgs(CefBrowser browser)
        {
            this.Browser = browser;
        }
    }
}
