/*
 * Tests Pdf2OtherFormat.pdf_2_other_format, which turns a PDF into text, HTML, images, Word, Excel
 * or PowerPoint as chosen by iExportFormat. Each test builds a PDF whose page N holds "Page N top"
 * and "Line two of N". It converts that PDF with p3 as the page list, p4 as a per-format switch
 * and p5 as the image resolution. It then opens the output with File, NPOI, System.Drawing or a
 * zip reader to check which pages and words survived.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Xunit;

namespace convertservice.Tests
{
    public class Pdf2OtherFormatTests : IDisposable
    {
        private readonly Inputs inputs = new Inputs();

        public void Dispose() => inputs.Dispose();

        /// <summary>
        /// The defaults are 144 dpi, three pages, and an output named out.dat, whose neutral
        /// extension leaves the file type to the format code.
        /// </summary>
        private string Convert(int format, string p3, string p4 = "false", int p5 = 144, int pages = 3, string output = "out.dat")
        {
            JObject request = Inputs.Request("{'iExportFormat':" + format + ",'p1':'" + inputs.Pdf(pages) + "','p2':'" + inputs.PathOf(output)
                + "','p3':" + p3 + ",'p4':" + p4 + ",'p5':" + p5 + "}");
            Assert.Equal(0, Pdf2OtherFormat.pdf_2_other_format(ref request));
            return inputs.PathOf(output);
        }

        [Theory]
        [InlineData("[]", new[] { 1, 2, 3 })]
        [InlineData("[2]", new[] { 1, 3 })]
        [InlineData("[-1]", new[] { 1 })]
        public void Text_HoldsTheKeptPagesLinesInOrder(string p3, int[] kept)
        {
            string[] expected = kept.SelectMany(n => new[] { "Page " + n + " top", "Line two of " + n }).ToArray();
            // Blank lines in the text output are skipped before comparing.
            Assert.Equal(expected, File.ReadAllLines(Convert(11, p3)).Where(line => line.Length > 0));
        }

        [Fact]
        public void Html_HoldsTheKeptPagesTextEncoded()
        {
            // "[3]" drops page 3, so page 2's first line appears as its own paragraph and nothing
            // from page 3 is left.
            string html = File.ReadAllText(Convert(17, "[3]"));
            Assert.Contains("<p>Page 2 top</p>", html);
            Assert.DoesNotContain("Page 3", html);
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        [InlineData(15)]
        [InlineData(16)]
        public void Images_APerPageFileAtTheResolutionWithTheWords(int format)
        {
            // Formats 13 to 16 give JPEG, PNG, BMP and TIFF in that order. Page N is written as
            // "N_page.img" beside the output path, and the output name itself is never created.
            string output = Convert(format, "[]", output: "page.img");
            ImageFormat[] formats = { ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Tiff };
            foreach (int n in new[] { 1, 2, 3 })
                using (var image = new Bitmap(inputs.PathOf(n + "_page.img")))
                {
                    Assert.Equal(formats[format - 13].Guid, image.RawFormat.Guid);
                    // 595×842 pt at 144 dpi is twice the point size: 1190×1684 px.
                    Assert.Equal(new Size(1190, 1684), image.Size);
                    // "Page N top" stands 72 pt from the left, its baseline 72 pt from the top: 144 px, 144 px.
                    Assert.Contains(Enumerable.Range(144, 60), x => image.GetPixel(x, 140).GetBrightness() < 0.5f);
                    // The middle of the page holds no text and stays pure white.
                    Assert.Equal(1f, image.GetPixel(600, 800).GetBrightness());
                }
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void OneImage_StacksThePagesAt90DpiAndRemovesThePageFiles()
        {
            // With p4 true, the pages are stacked into one image at 90 dpi: 595 × 90 / 72 ≈ 744 px
            // wide and 842 × 90 / 72 ≈ 1052 px high per page.
            string output = Convert(14, "[]", "true");
            using (var image = new Bitmap(output))
                Assert.Equal(new Size(744, 3 * 1052), image.Size);
            // The per-page files, such as "1_out.dat", are deleted after stacking.
            Assert.False(File.Exists(inputs.PathOf("1_out.dat")));
        }

        [Fact]
        public void OneImage_StartsANewFilePast24556Pixels()
        {
            // At 1052 px a page, 23 pages make 24196 px, under 24556, while 24 would make 25248.
            // So 25 pages split into "_1_out.dat" with 23 pages and "_2_out.dat" with 2.
            Convert(14, "[]", "true", pages: 25);
            using (var first = new Bitmap(inputs.PathOf("_1_out.dat")))
            using (var second = new Bitmap(inputs.PathOf("_2_out.dat")))
                Assert.Equal(new[] { 23 * 1052, 2 * 1052 }, new[] { first.Height, second.Height });
        }

        [Fact]
        public void UnknownFormat_ReturnsMinusOne_AndAMissingPdfThrows()
        {
            JObject request = Inputs.Request("{'iExportFormat':99,'p1':'" + inputs.Pdf(1) + "'}");
            // An unknown format returns -1, but a missing input PDF lets FileNotFoundException
            // escape instead of giving a return code.
            Assert.Equal(-1, Pdf2OtherFormat.pdf_2_other_format(ref request));
            request = Inputs.Request("{'iExportFormat':11,'p1':'" + inputs.PathOf("none.pdf") + "'}");
            Assert.Throws<FileNotFoundException>(() => Pdf2OtherFormat.pdf_2_other_format(ref request));
        }

        [Theory]
        [InlineData(7, "[2]", new[] { 1, 3 })]
        [InlineData(8, "[-1]", new[] { 1 })]
        public void Word_HoldsTheKeptPagesLinesWithPageBreaks(int format, string p3, int[] kept)
        {
            // Formats 7 and 8 both give a file that XWPFDocument can read.
            using (var word = new XWPFDocument(File.OpenRead(Convert(format, p3))))
            {
                string[] expected = kept.SelectMany(n => new[] { "Page " + n + " top", "Line two of " + n }).ToArray();
                Assert.Equal(expected, word.Paragraphs.Select(p => p.Text.Trim()).Where(t => t.Length > 0));
                // There is one page break per gap between kept pages, so two kept pages give one
                // paragraph holding a break.
                Assert.Equal(kept.Length - 1, word.Paragraphs.Count(p => p.Runs.Any(r => r.GetCTR().GetBrList().Count > 0)));
            }
        }

        [Theory]
        [InlineData(9, "false", 3)]
        [InlineData(10, "true", 1)]
        public void Excel_ASheetPerPageOrOneSheet_TheWordsInCells(int format, string p4, int sheets)
        {
            using (FileStream file = File.OpenRead(Convert(format, "[]", p4)))
            {
                // Format 9 is read as a binary .xls and format 10 as an .xlsx.
                IWorkbook book = format == 9 ? (IWorkbook)new HSSFWorkbook(file) : new XSSFWorkbook(file);
                Assert.Equal(sheets, book.NumberOfSheets);
                // The six lines give two rows on each of three per-page sheets, or six rows on one
                // sheet. The second row is split into one word per cell.
                Assert.Equal(6 / sheets, book.GetSheetAt(0).PhysicalNumberOfRows);
                Assert.Equal(new[] { "Line", "two", "of", "1" }, book.GetSheetAt(0).GetRow(1).Cells.Select(c => c.StringCellValue));
            }
        }

        [Theory]
        [InlineData("true", "<a:t>Page 2 top</a:t>")]
        [InlineData("false", "r:embed=\"rId2\"")]
        public void PowerPoint_ASlidePerKeptPage_TextOrPicture(string p4, string content)
        {
            // "[1]" drops the first page, leaving two slides.
            using (ZipArchive zip = ZipFile.OpenRead(Convert(12, "[1]", p4)))
            {
                string Part(string name) => new StreamReader(zip.GetEntry(name).Open()).ReadToEnd();
                // Counting "<p:sldId " occurrences in presentation.xml gives the number of slides.
                Assert.Equal(2, Part("ppt/presentation.xml").Split(new[] { "<p:sldId " }, StringSplitOptions.None).Length - 1);
                Assert.Contains(content, Part("ppt/slides/slide1.xml"));
                // Picture slides embed the page as media image1.png, and text slides carry no such
                // file.
                Assert.Equal(p4 == "false", zip.GetEntry("ppt/media/image1.png") != null);
            }
        }
    }
}
