/*
 * Builds throwaway input files for the convertservice tests and reads their results back: PDFs
 * through PdfPig's writer, .docx files and workbooks through NPOI, and blank bitmaps through
 * System.Drawing. Each instance owns one temporary folder, which the constructor creates and
 * Dispose deletes along with everything in it, so a test class that holds its own instance gets
 * separate paths through PathOf. PdfText and Request are static helpers that check output and
 * build JSON requests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace convertservice.Tests
{
    /// <summary>Small inputs made by the tests, and readers of what comes out.</summary>
    public class Inputs : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form makes the folder name unique per instance, so test classes that run
        /// at the same time do not share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "convertservice-" + Guid.NewGuid().ToString("N"));

        public Inputs() => Directory.CreateDirectory(Dir);

        public void Dispose() => Directory.Delete(Dir, true);

        public string PathOf(string name) => Path.Combine(Dir, name);

        /// <summary>A PDF of 595×842 pt pages, each with the lines "Page N top" and "Line two of N".</summary>
        public string Pdf(int pages, string name = "in.pdf")
        {
            var builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            for (int n = 1; n <= pages; n++)
            {
                PdfPageBuilder page = builder.AddPage(595, 842);
                page.AddText("Page " + n + " top", 12, new PdfPoint(72, 770), font);
                page.AddText("Line two of " + n, 12, new PdfPoint(72, 750), font);
            }
            File.WriteAllBytes(PathOf(name), builder.Build());
            return PathOf(name);
        }

        /// <summary>A .docx with a page break between the given texts.</summary>
        public string Docx(params string[] pages)
        {
            var doc = new XWPFDocument();
            for (int i = 0; i < pages.Length; i++)
            {
                XWPFRun run = doc.CreateParagraph().CreateRun();
                run.SetText(pages[i]);
                if (i < pages.Length - 1)
                    run.AddBreak(BreakType.PAGE);
            }
            // The name is always in.docx, so a second call on the same instance overwrites the
            // first file.
            using (FileStream file = File.Create(PathOf("in.docx")))
                doc.Write(file);
            return PathOf("in.docx");
        }

        /// <summary>A workbook whose sheet i has rows[i] rows "sheetI rowJ".</summary>
        public string Workbook(string name, params int[] rows)
        {
            // The extension picks the format: a name ending in ".xlsx" gives an XSSF workbook, and
            // any other name, such as "in.xls", gives a binary HSSF one.
            IWorkbook book = name.EndsWith(".xlsx") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            for (int s = 0; s < rows.Length; s++)
            {
                ISheet sheet = book.CreateSheet("S" + (s + 1));
                // For example, Workbook("in.xlsx", 1, 1, 1) gives sheets S1 to S3, each holding
                // the single cell "sheetN row1" in A1.
                for (int r = 0; r < rows[s]; r++)
                    sheet.CreateRow(r).CreateCell(0).SetCellValue("sheet" + (s + 1) + " row" + (r + 1));
            }
            using (FileStream file = File.Create(PathOf(name)))
                book.Write(file);
            return PathOf(name);
        }

        public string Image(string name, int width, int height, System.Drawing.Imaging.ImageFormat format)
        {
            // The pixels are left as created; only the size and the file format matter to the
            // tests.
            using (var image = new Bitmap(width, height))
                image.Save(PathOf(name), format);
            return PathOf(name);
        }

        /// <summary>Each page's words, joined by spaces.</summary>
        public static string[] PdfText(string path)
        {
            using (PdfDocument pdf = PdfDocument.Open(path))
                return pdf.GetPages().Select(page => string.Join(" ", page.GetWords().Select(w => w.Text))).ToArray();
        }

        /// <summary>
        /// Swapping single quotes for double ones lets tests write JSON inside C# strings, but it
        /// also changes any apostrophe inside a value.
        /// </summary>
        public static JObject Request(string json) => JObject.Parse(json.Replace('\'', '"'));
    }
}
