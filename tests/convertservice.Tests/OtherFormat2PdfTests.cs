/*
 * Tests OtherFormat2Pdf's conversions of Word, Excel, PowerPoint and image files into PDF, its
 * page-count query, and Program.Main's command-line dispatch. Requests are JSON objects with
 * iImportFormat (70 for Word, 72 for PowerPoint, 73 for Excel here), p1 as the input path, p2 as
 * the output, p3 as a page or sheet list, and p4 as a per-format flag or a password. The output
 * PDF is checked by reading its text back with PdfPig. The .pptx input is itself made by
 * Pdf2OtherFormat, so the PowerPoint tests also depend on that conversion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig;
using Xunit;

namespace convertservice.Tests
{
    public class OtherFormat2PdfTests : IDisposable
    {
        /// <summary>
        /// This fixture is expected in a data folder next to the test binaries, not in the
        /// temporary folder.
        /// </summary>
        private static readonly string Locked = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "locked.docx");
        private readonly Inputs inputs = new Inputs();

        public void Dispose() => inputs.Dispose();

        /// <summary>
        /// The wrapper hides the by-ref signature. Per the assertions below, the result is a count,
        /// -1 for an encrypted file, and -2 for a file that can't be read as the given format.
        /// </summary>
        private static int PageNum(int format, string path) => OtherFormat2Pdf.get_other_page_num(ref format, ref path);

        private string[] ToPdf(int format, string input, string p3, string p4)
        {
            // p3 and p4 are spliced in as raw JSON, so callers pass literals such as "[2,3]" or
            // "''", and the output always goes to out.pdf in the temporary folder.
            JObject request = Inputs.Request("{'iImportFormat':" + format + ",'p1':'" + input + "','p2':'" + inputs.PathOf("out.pdf") + "','p3':" + p3 + ",'p4':" + p4 + "}");
            Assert.Equal(0, OtherFormat2Pdf.other_format_2_pdf(ref request));
            return Inputs.PdfText(inputs.PathOf("out.pdf"));
        }

        /// <summary>A 3-slide .pptx, as PDF to PowerPoint writes it.</summary>
        private string Pptx()
        {
            // Export format 12 with p4 true turns the three-page PDF into three text slides, and
            // p3 [] keeps every page.
            JObject request = Inputs.Request("{'iExportFormat':12,'p1':'" + inputs.Pdf(3) + "','p2':'" + inputs.PathOf("in.pptx") + "','p3':[],'p4':true}");
            Pdf2OtherFormat.pdf_2_other_format(ref request);
            return inputs.PathOf("in.pptx");
        }

        [Fact]
        public void PageNum_CountsPagesSheetsAndSlides_AndTellsEncryptedAndUnreadable()
        {
            Assert.Equal(3, PageNum(70, inputs.Docx("one", "two", "three")));
            // -1 marks the encrypted fixture, and a PDF handed over as Word, Excel or PowerPoint
            // gives -2.
            Assert.Equal(-1, PageNum(70, Locked));
            Assert.Equal(-2, PageNum(70, inputs.Pdf(1)));
            Assert.Equal(3, PageNum(73, inputs.Workbook("in.xlsx", 1, 1, 1)));
            Assert.Equal(2, PageNum(73, inputs.Workbook("in.xls", 1, 1)));
            Assert.Equal(-2, PageNum(73, inputs.Pdf(1)));
            Assert.Equal(3, PageNum(72, Pptx()));
            Assert.Equal(-2, PageNum(72, inputs.Pdf(1)));
            // Format 71 gives 0 here, while other_format_2_pdf rejects it with -1 (see the
            // unknown-format test).
            Assert.Equal(0, PageNum(71, inputs.Pdf(1)));
        }

        [Theory]
        [InlineData("[]", new[] { "one", "two", "three" })]
        [InlineData("[2,3]", new[] { "two", "three" })]
        [InlineData("[3,3]", new[] { "three" })]
        [InlineData("[-1]", new[] { "one" })]
        public void WordToPdf_ExportsThePageRange(string p3, string[] pages)
        {
            Assert.Equal(pages, ToPdf(70, inputs.Docx("one", "two", "three"), p3, "''"));
        }

        [Fact]
        public void WordToPdf_DecryptsWithThePassword_AndAWrongOneThrows()
        {
            Assert.Equal(new[] { "Hello page one", "Hello page two", "Third page text" }, ToPdf(70, Locked, "[]", "'secret'"));
            // ThrowsAny is used because the exception type is not pinned; the stub throws
            // InvalidDataException.
            Assert.ThrowsAny<Exception>(() => ToPdf(70, Locked, "[]", "'wrong'"));
        }

        [Theory]
        [InlineData(new[] { "one", "two", "three" }, new[] { "0.png", "1.png" })]
        [InlineData(new[] { "one" }, new[] { "0.png" })]
        public void WordToImage_TheFirstTwoPagesAt300Dpi(string[] pages, string[] files)
        {
            string input = inputs.Docx(pages), output = inputs.PathOf("preview.png");
            // Pages go to 0.png, 1.png and so on in the output's folder, at most two of them, and
            // preview.png itself is not written.
            Assert.Equal(0, OtherFormat2Pdf.word_2_image(ref input, ref output));
            Assert.Equal(files, Directory.GetFiles(inputs.Dir, "*.png").Select(Path.GetFileName).OrderBy(f => f));
            using (var image = new Bitmap(inputs.PathOf("0.png")))
                Assert.Equal(new Size(2480, 3508), image.Size);
        }

        [Theory]
        [InlineData("[]", "true", new[] { "sheet1 row1", "sheet2 row1", "sheet3 row1" })]
        [InlineData("[2]", "true", new[] { "sheet1 row1", "sheet3 row1" })]
        [InlineData("[-1]", "false", new[] { "sheet1 row1" })]
        public void ExcelToPdf_LeavesSheetsOut_OnePagePerSheet(string p3, string p4, string[] pages)
        {
            Assert.Equal(pages, ToPdf(73, inputs.Workbook("in.xlsx", 1, 1, 1), p3, p4));
        }

        [Fact]
        public void ExcelToPdf_ALongSheetGoesOnOverA4Pages_OrOnOneTallPage()
        {
            // With p4 false, 120 rows overflow onto A4 pages (three of them); with p4 true, the
            // sheet stays on one tall page.
            Assert.Equal(3, ToPdf(73, inputs.Workbook("in.xls", 120), "[]", "false").Length);
            Assert.Single(ToPdf(73, inputs.Workbook("in.xls", 120), "[]", "true"));
        }

        [Theory]
        [InlineData("[]", new[] { 1, 2, 3 })]
        [InlineData("[2]", new[] { 1, 3 })]
        [InlineData("[-1]", new[] { 1 })]
        public void PptToPdf_APageOfTheSlideSizePerKeptSlide(string p3, int[] slides)
        {
            // Each kept slide carries its source page's two lines, and the PDF page takes the
            // 595×842 pt slide size from that source.
            Assert.Equal(slides.Select(n => "Page " + n + " top Line two of " + n), ToPdf(72, Pptx(), p3, "false"));
            using (PdfDocument pdf = PdfDocument.Open(inputs.PathOf("out.pdf")))
                Assert.Equal(new[] { 595.0, 842.0 }, new[] { pdf.GetPage(1).Width, pdf.GetPage(1).Height });
        }

        [Fact]
        public void OtherFormatToPdf_UnknownFormatReturnsMinusOne()
        {
            // 71 is counted by get_other_page_num but not converted.
            JObject request = Inputs.Request("{'iImportFormat':71}");
            Assert.Equal(-1, OtherFormat2Pdf.other_format_2_pdf(ref request));
        }

        [Theory]
        [InlineData(false, 0, 300, 200, 300, 200)]
        [InlineData(true, 0, 300, 200, 597.6, 842.4)]
        [InlineData(true, 1, 200, 300, 842.4, 597.6)]
        public void ImageToPdf_APagePerImage_OwnSizeOrFitted(bool bVertical, int iVertical, int width, int height, double pageWidth, double pageHeight)
        {
            var images = new List<string> { inputs.Image("a.jpg", width, height, ImageFormat.Jpeg), inputs.Image("b.png", width, height, ImageFormat.Png) };
            string output = inputs.PathOf("out.pdf");
            Assert.Equal(0, OtherFormat2Pdf.image_2_pdf(ref images, ref output, bVertical, iVertical, false));
            using (PdfDocument pdf = PdfDocument.Open(output))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                UglyToad.PdfPig.Content.Page page = pdf.GetPage(2);
                // Sizes are rounded to one decimal because they come back as doubles.
                Assert.Equal(new[] { pageWidth, pageHeight }, new[] { page.Width, page.Height }.Select(v => Math.Round(v, 1)));
                var bounds = page.GetImages().Single().BoundingBox;
                // Fitted inside the margins, centred; the aspect ratio kept.
                Assert.Equal(pageWidth / 2, bounds.Centroid.X, 1);
                Assert.Equal(pageHeight / 2, bounds.Centroid.Y, 1);
                Assert.Equal((double)width / height, bounds.Width / bounds.Height, 2);
            }
        }

        [Fact]
        public void ImageToPdf_CompressScalesLargeImagesInto2048()
        {
            // With compress true, a 4096×1024 image is scaled so its long side is 2048, giving
            // 2048×512 at the same 4:1 ratio.
            var images = new List<string> { inputs.Image("wide.png", 4096, 1024, ImageFormat.Png) };
            string output = inputs.PathOf("out.pdf");
            OtherFormat2Pdf.image_2_pdf(ref images, ref output, false, 0, true);
            // After the call, the file that the list names holds the scaled image.
            using (var zoomed = new Bitmap(images.Single()))
                Assert.Equal(new Size(2048, 512), zoomed.Size);
            using (PdfDocument pdf = PdfDocument.Open(output))
                Assert.Equal(2048, pdf.GetPage(1).GetImages().Single().WidthInSamples);
        }
    }

    public class ProgramTests
    {
        /// <summary>
        /// Returns "exitCode:printed text". The finally block restores Console.Out so later tests
        /// print normally even if Main throws.
        /// </summary>
        private static string Start(params string[] args)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return Program.Main(args) + ":" + output.ToString().Trim();
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void Main_PrintsTheCallsResult_MinusOneForAnUnknownCall_UsageWithoutArguments()
        {
            using (var inputs = new Inputs())
                Assert.Equal("0:3", Start("get_other_page_num", "{\"iImportFormat\":70,\"p1\":\"" + inputs.Docx("a", "b", "c") + "\"}"));
            Assert.Equal("0:-1", Start("no_such_call", "{}"));
            Assert.StartsWith("1:usage:", Start());
        }
    }
}
