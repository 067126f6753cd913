/*
 * Members of a view object that WebKit stores in its WebView property but never reads itself.
 */
namespace Whiskey.Browser.Core
{
    public interface IWebView
    {
       int Index { get; set; }
       object Icon { get; set; }
       string Name { get; set; }
       object Content { get; set; }
       bool IsNavigating { get; set; }
    }
}
