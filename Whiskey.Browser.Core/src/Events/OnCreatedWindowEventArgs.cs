namespace Whiskey.Browser.Core.Events
{
    /// <summary>
    /// OnCreatedNewWindow 이벤트에 전달되는 인자 값을 정의합니다.
    /// </summary>
    public class OnCreatedWindowEventArgs
    {
        public string TargetUrl { get; private set; }

        /// <summary>
        /// TargetUrl can only be set here and cannot change afterwards.
        /// </summary>
        public OnCreatedWindowEventArgs(string targetUrl)
        {
            this.TargetUrl = targetUrl;
        }
    }
}
