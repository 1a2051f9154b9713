// Stand-in for the paid Aspose.PDF library's devices: a page drawn white, its words where they stand.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int value)
        {
            X = value;
        }

        public int X { get; }
    }

    public class RenderingOptions
    {
        public string DefaultFontName { get; set; }
    }

    public abstract class ImageDevice
    {
        private readonly ImageFormat format;

        protected ImageDevice(Resolution resolution, ImageFormat format)
        {
            Resolution = resolution;
            this.format = format;
        }

        public Resolution Resolution { get; }

        public RenderingOptions RenderingOptions { get; } = new RenderingOptions();

        public void Process(Page page, Stream output)
        {
            using (Bitmap image = Render(page))
                Save(image, output);
        }

        protected virtual void Save(Bitmap image, Stream output) => image.Save(output, format);

        internal Bitmap Render(Page page)
        {
            double scale = Resolution.X / 72.0;
            var image = new Bitmap((int)Math.Round(page.Width * scale), (int)Math.Round(page.Height * scale), PixelFormat.Format24bppRgb);
            image.SetResolution(Resolution.X, Resolution.X);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                // Only the words are drawn, in one font at each word's first letter size. The
                // images, paths and colours that Aspose.PDF's devices render are left out.
                foreach (var word in page.Words)
                {
                    float size = (float)(word.Letters[0].PointSize * scale);
                    using (var font = new Font(RenderingOptions.DefaultFontName ?? FontFamily.GenericSansSerif.Name, size, GraphicsUnit.Pixel))
                    {
                        // Drawn from the top of the line, so that the word stands on its baseline.
                        float ascent = size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
                        g.DrawString(word.Text, font, Brushes.Black, (float)(word.BoundingBox.Left * scale),
                            (float)((page.Height - word.Letters[0].StartBaseLine.Y) * scale) - ascent, StringFormat.GenericTypographic);
                    }
                }
            }
            return image;
        }
    }

    public class JpegDevice : ImageDevice
    {
        private readonly int quality;

        public JpegDevice(Resolution resolution, int quality) : base(resolution, ImageFormat.Jpeg)
        {
            this.quality = quality;
        }

        protected override void Save(Bitmap image, Stream output)
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            image.Save(output, jpeg, parameters);
        }
    }

    public class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution, ImageFormat.Png) { }
    }

    public class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution, ImageFormat.Bmp) { }
    }

    public class TiffDevice : ImageDevice
    {
        public TiffDevice(Resolution resolution) : base(resolution, ImageFormat.Tiff) { }

        /// <summary>Page fromPage as a TIFF file (libgdiplus writes no multi-frame TIFF; the caller asks a page at a time).</summary>
        public void Process(Document document, int fromPage, int toPage, string outputFileName)
        {
            // toPage is not used and only one page is written, whereas Aspose.PDF writes the whole
            // range as frames of one TIFF.
            using (Bitmap image = Render(document.Pages[fromPage]))
                image.Save(outputFileName, ImageFormat.Tiff);
        }
    }
}
