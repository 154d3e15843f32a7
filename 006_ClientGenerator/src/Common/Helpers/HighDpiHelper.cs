using System;
using System.Drawing;

namespace Common.Helpers
{
    /// <summary>
    /// Scales the pixel lengths of the custom controls, drawn for a 96 dpi screen, to the screen's
    /// resolution.
    /// </summary>
    internal static class HighDpiHelper
    {
        private static int dpi;

        internal static int Convert(int value)
        {
            if (dpi == 0)
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    dpi = (int)graphics.DpiX;
            }
            return value * dpi / 96;
        }
    }
}
