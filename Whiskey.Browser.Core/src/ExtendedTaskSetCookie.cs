/*
 * Sets one cookie through CEF's global cookie manager when run as a CEF task; WebKit.SetCookie
 * posts it to the IO thread. Success starts false and holds the SetCookie result once Execute has
 * run.
 */
using Xilium.CefGlue;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;

namespace Whiskey.Browser.Core
{
    public class ExtendedTaskSetCookie : CefTask
    {
        private string url;
        private CefCookie cookie;

        public bool Success { get; set; }

        public ExtendedTaskSetCookie(string url, CefCookie cookie)
        {
            // A null name or value becomes an empty string so the Clone calls below cannot throw;
            // this also changes the caller's cookie object.
            if (cookie.Name == null)
                cookie.Name = "";
            if (cookie.Value == null)
                cookie.Value = "";

            this.Success = false;
            this.url = url;
            // Only Name and Value are copied, so every other cookie field keeps its default.
            this.cookie = new CefCookie();
            this.cookie.Name = (string)cookie.Name.Clone();
            this.cookie.Value = (string)cookie.Value.Clone();
        }

        protected override void Execute()
        {
            Success = CefCookieManager.GetGlobal(null).SetCookie(url, cookie, null);
        }
    }
}
