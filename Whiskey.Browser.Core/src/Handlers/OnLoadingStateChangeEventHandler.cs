/*
 * Signature for WebKit's OnStateChange event, raised on address changes and LoadURL.
 */
using Whiskey.Browser.Core.Events;

namespace Whiskey.Browser.Core.Handlers
{
    public delegate void OnLoadingStateChangeEventHandler(object sender, OnLoadingStateChangeEventArgs e);
}
