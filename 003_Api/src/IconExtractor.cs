using log4net;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Api
{
    public static class IconExtractor
    {
        // Reference : https://web.archive.org/web/20210120145530/https://docs.gofiber.io/recipes/store-favicon-to-ico/

        private static readonly ILog log = LogManager.GetLogger("IconExtractor");

        /// <summary>
        /// Returns null when the associated icon cannot be extracted; the error is logged.
        /// </summary>
        public static byte[] GetIconBytes(string filePath)
        {
            try
            {
                using (var icon = Icon.ExtractAssociatedIcon(filePath))
                    return GetIconBytes(icon);
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while extracting icon of file [{filePath}]", ex);
                return null;
            }
        }

        /// <summary>
        /// Saves the icon of an executable as &lt;name&gt;.ico among the applications' icons of the web
        /// root (software\html5\imgs\topmenu), where the web portal shows them.
        /// </summary>
        public static bool Extract(string exeFilePath)
        {
            var iconBytes = GetIconBytes(exeFilePath);
            if (iconBytes == null)
                return false;
            var iconsPath = Path.Combine(Product.WebRootPath, @"software\html5\imgs\topmenu");
            Directory.CreateDirectory(iconsPath);
            File.WriteAllBytes(Path.Combine(iconsPath, Path.GetFileNameWithoutExtension(exeFilePath) + ".ico"), iconBytes);
            return true;
        }

        public static bool SaveAsIco(Icon icon, string icoFilePath)
        {
            using (var bitmapIcon = icon.ToBitmap())
            {
                return SaveAsIco(bitmapIcon, icoFilePath);
            }
        }

        public static bool SaveAsIco(Bitmap bitmap, string icoFilePath)
        {
            try
            {
                File.WriteAllBytes(icoFilePath, GetIconBytes(bitmap));
                return File.Exists(icoFilePath);
            }
            catch
            {
                return false;
            }
        }

        private static byte[] GetIconBytes(Icon icon)
        {
            using (var bitmapIcon = icon.ToBitmap())
            {
                return GetIconBytes(bitmapIcon);
            }
        }

        /// <summary>
        /// Builds a single-image ICO that wraps a PNG; the 6-byte header plus one 16-byte directory
        /// entry gives the fixed data offset of 22.
        /// </summary>
        private static byte[] GetIconBytes(Bitmap bitmapIcon)
        {
            // Reference : https://web.archive.org/web/20210120145530/https://docs.gofiber.io/recipes/store-favicon-to-ico/
            using (var memoryStream = new MemoryStream())
            {
                // 2-3 byte : must be `1` for ICO format
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(1);
                memoryStream.WriteByte(0);

                // 4-5 byte : number of images
                memoryStream.WriteByte(1);
                memoryStream.WriteByte(0);

                // 6 byte : image width (0 for 256 pixels or more)
                memoryStream.WriteByte((byte)(bitmapIcon.Width < 256 ? bitmapIcon.Width : 0));

                // 7 byte : image height (0 for 256 pixels or more)
                memoryStream.WriteByte((byte)(bitmapIcon.Height < 256 ? bitmapIcon.Height : 0));

                // 8 byte : number of colors
                memoryStream.WriteByte(0);

                // 9 byte : reserved
                memoryStream.WriteByte(0);

                // 10-11 byte : color planes
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);

                // 12-13 byte : bits per pixel
                memoryStream.WriteByte(32);
                memoryStream.WriteByte(0);

                // 14-17 byte : image size (placeholder)
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);

                // 18-21 byte : image offset
                memoryStream.WriteByte(22);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);
                memoryStream.WriteByte(0);

                // Save the image directly to the MemoryStream
                bitmapIcon.Save(memoryStream, ImageFormat.Png);

                // Update image size (14th position in the header)
                long imageSize = memoryStream.Length - 22;
                memoryStream.Seek(14, SeekOrigin.Begin);
                memoryStream.WriteByte((byte)(imageSize & 0xFF));
                memoryStream.WriteByte((byte)((imageSize >> 8) & 0xFF));
                memoryStream.WriteByte((byte)((imageSize >> 16) & 0xFF));
                memoryStream.WriteByte((byte)((imageSize >> 24) & 0xFF));

                // Return the entire ICO content as a byte array
                return memoryStream.ToArray();
            }
        }
    }
}
