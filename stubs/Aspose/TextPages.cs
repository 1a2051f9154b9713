// Shared by the stand-ins for the paid Aspose libraries: pages of plain text lines written as a PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Aspose
{
    internal class TextPage
    {
        public double Width, Height;
        public List<string> Lines = new List<string>();
    }

    /// <summary>Text pages: Helvetica, 12 pt on 14 pt lines from a 72 pt margin.</summary>
    internal class TextPages : List<TextPage>
    {
        public const double A4Width = 595.3, A4Height = 841.9, Margin = 72, FontSize = 12, Leading = 14;

        public void NewPage(double width, double height) => Add(new TextPage { Width = width, Height = height });

        /// <summary>Adds a line to the last page, or to a new page of its size when it is full.</summary>
        public void AddLine(string line)
        {
            TextPage page = this[Count - 1];
            if (page.Lines.Count >= Math.Max(1, (int)((page.Height - 2 * Margin) / Leading)))
                NewPage(page.Width, page.Height);
            this[Count - 1].Lines.Add(line);
        }

        public byte[] ToPdf()
        {
            using (var builder = new PdfDocumentBuilder())
            {
                PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
                foreach (TextPage page in this)
                {
                    PdfPageBuilder pageBuilder = builder.AddPage(page.Width, page.Height);
                    double y = page.Height - Margin - FontSize;
                    foreach (string line in page.Lines)
                    {
                        string text = new string(line.Select(c => c >= ' ' && c <= '~' ? c : '?').ToArray());
                        if (text.Trim().Length > 0)
                            pageBuilder.AddText(text, FontSize, new PdfPoint(Margin, y), font);
                        y -= Leading;
                    }
                }
                return builder.Build();
            }
        }

        public void Save(string path) => File.WriteAllBytes(path, ToPdf());
    }
}
