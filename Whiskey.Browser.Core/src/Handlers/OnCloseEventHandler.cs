/*
 * Signature for WebKit's OnClose event, raised from BeforeClose.
 */
using Whiskey.Browser.Core.Events;

namespace Whiskey.Browser.Core.Handlers
{
    public delegate void OnCloseEventHandler(object sender, OnCloseEventArgs e);
}
