/*
 * Holds the URL, title and loading flag that WebKit reports when a frame finishes loading.
 * Properties are set only by the constructors, so any a constructor skips stays null or false.
 */
using Whiskey.Browser.Core.Handlers;

namespace Whiskey.Browser.Core.Events
{
    /// <summary>
    /// Completed Event 에 전달되는 값들을 정의합니다.
    /// </summary>
    public class OnCompletedEventArgs
    {
        public string Url { get; private set; }
        public string Title { get; private set; }
        public bool IsLoading { get; private set; }

        public OnCompletedEventArgs()
        {
            
        }

        public OnCompletedEventArgs(string url)
        {
            this.Url = url;
        }

        public OnCompletedEventArgs(string url, string title, bool isLoading)
        {
            this.Url = url;
            this.IsLoading = isLoading;
            this.Title = title;
        }
    }
}
