using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Whiskey.Browser.Utility.Graphics
{
    /// <summary>
    /// 图像转换。
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 把 System.Drawing 的 Bitmap 转换为 WPF 的 BitmapSource。
        /// </summary>
        public static BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
