using Whiskey.Browser.Core.Events;

namespace Whiskey.Browser.Core.Handlers
{
    /// <summary>
    /// OnCompleted 이벤트에 대한 이벤트 핸들러를 정의합니다.
    /// </summary>
    /// <param name="sender">이벤트에 대한 Sender 에 전달되는 값입니다.</param>
    /// <param name="e">OnCompleted 이벤트에 전달되는 이벤트 값입니다.</param>
    public delegate void OnCompletedEventHandler(object sender, OnCompletedEventArgs e);

    /// <summary>
    /// e.TargetUrl carries the URL for the new window.
    /// </summary>
    public delegate void OnCreatedWindowEventHandler(object sender, OnCreatedWindowEventArgs e);

    /// <summary>
    /// e.Url may be null. It is set only by the two-argument constructor.
    /// </summary>
    public delegate void OnFaviconLoadEventHandler(object sender, OnFaviconLoadEventArgs e);
}
