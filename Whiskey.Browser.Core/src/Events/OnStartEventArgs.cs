/*
 * Carries the URL of the frame whose load began; WebKit raises it from LoadStarted, and the
 * parameterless constructor leaves Url null.
 */
using System;

namespace Whiskey.Browser.Core.Events
{
    /// <summary>
    /// OnStart 이벤트에 대한 값을 정의합니다.
    /// </summary>
    public class OnStartEventArgs : EventArgs
    {
        public string Url { get; private set; }

        public OnStartEventArgs()
        {
            
        }

        public OnStartEventArgs(string url)
        {
            this.Url = url;
        }
    }
}
