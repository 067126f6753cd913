using System.Drawing;

namespace Whiskey.Browser.Core.Events
{
    /// <summary>
    /// 즐겨찾기 아이콘 로드 완료 시 전달되는 값을 정의합니다.
    /// </summary>
    public class OnFaviconLoadEventArgs
    {
        public Bitmap Icon { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Url stays null with this constructor.
        /// </summary>
        public OnFaviconLoadEventArgs(Bitmap icon)
        {
            this.Icon = icon;
        }

        /// <summary>
        /// Both values are fixed here because the setters are private.
        /// </summary>
        public OnFaviconLoadEventArgs(Bitmap icon, string url)
        {
            this.Icon = icon;
            this.Url = url;
        }
    }
}
