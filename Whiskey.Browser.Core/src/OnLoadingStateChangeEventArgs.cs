/*
 * Carries the URL, and optionally a title and loading flag, for WebKit's OnStateChange event.
 * WebKit only uses the URL-only constructor, so Title stays null and IsLoading false in every
 * event it raises.
 */
using System;

namespace Whiskey.Browser.Core
{
    public class OnLoadingStateChangeEventArgs : EventArgs
    {
        public string Url { get; private set; }

        public string Title { get; private set; }

        public bool IsLoading { get; private set; }


        public OnLoadingStateChangeEventArgs()
        {
            
        }

        public OnLoadingStateChangeEventArgs(string url)
        {
            this.Url = url;
        }

        public OnLoadingStateChangeEventArgs(string url, string title, bool isLoading)
        {
            this.Url = url;
            this.Title = title;
            this.IsLoading = isLoading;
        }
    }
}
