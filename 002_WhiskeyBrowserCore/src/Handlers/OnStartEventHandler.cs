using Whiskey.Browser.Core.Events;

namespace Whiskey.Browser.Core.Handlers
{
    public delegate void OnStartEventHandler(object sender, OnStartEventArgs e);
}
