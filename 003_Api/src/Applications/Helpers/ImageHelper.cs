using System.Drawing;

namespace Api.Applications.Helpers
{
    internal static class ImageHelper
    {
        /// <summary>
        /// The image drawn into a square icon of the given size, kept in proportion and centred.
        /// </summary>
        internal static Icon IconFromImage(Image image, int width, int height)
        {
            using (image)
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    float scale = System.Math.Min((float)width / image.Width, (float)height / image.Height);
                    int w = (int)(image.Width * scale), h = (int)(image.Height * scale);
                    graphics.DrawImage(image, (width - w) / 2, (height - h) / 2, w, h);
                }
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }

    internal static class DefaultIcons
    {
        /// <summary>
        /// The folder icon of the installation's icon set.
        /// </summary>
        internal static Icon FolderLarge => new Icon(System.IO.Path.Combine(Product.UserDesktopFilesPath, "icons\\folder.ico"));
    }
}
