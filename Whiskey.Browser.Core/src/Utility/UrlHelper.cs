using System;

namespace Whiskey.Browser.Utility.Text
{
    /// <summary>
    /// URL 문자열에 대한 기능을 정의합니다.
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// URL 의 도메인을 가져옵니다.
        /// </summary>
        /// <param name="url">도메인을 가져올 URL 입니다.</param>
        /// <param name="withScheme">true 이면 스킴과 포트를 포함한 주소(http://127.0.0.1:8080), false 이면 호스트만 가져옵니다.</param>
        public static string GetDomainFromUrl(string url, bool withScheme)
        {
            var uri = new Uri(url);
            return withScheme ? uri.GetLeftPart(UriPartial.Authority) : uri.Host;
        }
    }
}
