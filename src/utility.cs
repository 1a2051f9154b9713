/*
 * Shrinks an image to fit a width and height, keeping its aspect ratio and never enlarging it, and
 * saves the result as JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace convertservice
{
    public static class utility
    {
        /// <summary>
        /// 按比例缩小图片到指定范围内(已在范围内则保持原尺寸), 保存为Jpeg
        /// </summary>
        /// <param name="strSourcePath">原始图片路径</param>
        /// <param name="strOutputPath">输出Jpeg路径</param>
        /// <param name="iMaxWidth">最大宽度</param>
        /// <param name="iMaxHeight">最大高度</param>
        public static void ZoomAuto(string strSourcePath, string strOutputPath, int iMaxWidth, int iMaxHeight)
        {
            using (Image source = Image.FromFile(strSourcePath))
            {
                // The smaller fit ratio wins, capped at 1. For example, 2000x1000 into 800x800
                // gives min(0.4, 0.8) = 0.4, so the result is 800x400.
                double zoom = Math.Min(1.0, Math.Min((double)iMaxWidth / source.Width, (double)iMaxHeight / source.Height));
                // Rounding may give 0 for a very thin image, so each side is held to at least one
                // pixel.
                int iWidth = Math.Max(1, (int)Math.Round(source.Width * zoom));
                int iHeight = Math.Max(1, (int)Math.Round(source.Height * zoom));
                using (Bitmap zoomed = new Bitmap(source, iWidth, iHeight))
                {
                    zoomed.Save(strOutputPath, ImageFormat.Jpeg);
                }
            }
        }
    }
}
