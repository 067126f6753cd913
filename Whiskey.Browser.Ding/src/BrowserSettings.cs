using System.Configuration;

namespace Whiskey.Browser.Ding
{
    /// <summary>
    /// 浏览器设置，取自 App.config 的 appSettings。
    /// </summary>
    public static class BrowserSettings
    {
        /// <summary>
        /// 主页地址。
        /// </summary>
        public static string HomeURL
        {
            get
            {
                return ConfigurationManager.AppSettings["HomeURL"];
            }
        }
    }
}
