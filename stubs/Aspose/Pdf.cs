// Stand-in for the paid Aspose.PDF library: the members that convertservice calls, on PdfPig.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Pdf.Operators;
using Aspose.Pdf.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Aspose.Pdf
{
    public enum SaveFormat { Html }

    /// <summary>Base of the Office save options; each writes the kept pages' text lines.</summary>
    public abstract class SaveOptions
    {
        internal abstract void Write(Document document, string path);
    }

    public class Document : IDisposable
    {
        private readonly PdfDocument source;

        public PageCollection Pages { get; } = new PageCollection();

        public Document() { }

        public Document(string filename) : this(File.ReadAllBytes(filename)) { }

        internal Document(byte[] data)
        {
            source = PdfDocument.Open(data);
            for (int number = 1; number <= source.NumberOfPages; number++)
                Pages.Add(new Page(source, number));
        }

        /// <summary>Writes a PDF: kept pages copied from their document, new pages with their images.</summary>
        public void Save(string outputFileName)
        {
            using (var builder = new PdfDocumentBuilder())
            {
                foreach (Page page in Pages)
                    page.WriteTo(builder);
                File.WriteAllBytes(outputFileName, builder.Build());
            }
        }

        /// <summary>
        /// The format argument is ignored and each page becomes a block of its text lines, whereas
        /// Aspose.PDF's HTML export keeps the layout, fonts and images.
        /// </summary>
        public void Save(string outputFileName, SaveFormat format)
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n");
            foreach (Page page in Pages)
            {
                html.Append("<div class=\"page\">\n");
                foreach (string line in page.Lines())
                    html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\n");
                html.Append("</div>\n");
            }
            File.WriteAllText(outputFileName, html.Append("</body></html>\n").ToString());
        }

        public void Save(string outputFileName, SaveOptions options) => options.Write(this, outputFileName);

        /// <summary>
        /// Does nothing here, whereas Aspose.PDF's FreeMemory releases the document's cached
        /// resources.
        /// </summary>
        public void FreeMemory() { }

        public void Dispose() => source?.Dispose();
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> pages = new List<Page>();

        public int Count => pages.Count;

        /// <summary>1-based, as in a PDF.</summary>
        public Page this[int number] => pages[number - 1];

        public Page Add() => Add(new Page());

        public Page Add(Page page)
        {
            pages.Add(page);
            return page;
        }

        /// <summary>Deletes the pages with these 1-based numbers.</summary>
        public void Delete(int[] pageNumbers)
        {
            var deleted = pageNumbers.Select(number => pages[number - 1]).ToList();
            pages.RemoveAll(deleted.Contains);
        }

        public void Accept(TextAbsorber absorber)
        {
            foreach (Page page in pages)
                absorber.Visit(page);
        }

        public IEnumerator<Page> GetEnumerator() => pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Page
    {
        private readonly PdfDocument source;
        private readonly int number;
        private readonly UglyToad.PdfPig.Content.Page content;

        internal double Width { get; private set; } = 595;
        internal double Height { get; private set; } = 842;

        public Resources Resources { get; } = new Resources();
        public OperatorCollection Contents { get; } = new OperatorCollection();

        internal Page() { }

        internal Page(PdfDocument source, int number)
        {
            this.source = source;
            this.number = number;
            content = source.GetPage(number);
            Width = content.Width;
            Height = content.Height;
        }

        public void SetPageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        internal IEnumerable<UglyToad.PdfPig.Content.Word> Words =>
            content == null ? Enumerable.Empty<UglyToad.PdfPig.Content.Word>() : content.GetWords();

        /// <summary>The page's text, a line per baseline from the top, words from the left.</summary>
        internal List<string> Lines() =>
            Words.GroupBy(word => Math.Round(word.Letters[0].StartBaseLine.Y))
                .OrderByDescending(line => line.Key)
                .Select(line => string.Join(" ", line.OrderBy(word => word.BoundingBox.Left).Select(word => word.Text)))
                .ToList();

        internal void WriteTo(PdfDocumentBuilder builder)
        {
            if (source != null)
            {
                builder.AddPage(source, number);
                return;
            }
            // A new page here takes only its drawn images. Of its operators, only GSave, GRestore,
            // ConcatenateMatrix and Do act, and each image must be JPEG data. Aspose.PDF writes
            // the page's whole content stream and accepts other image formats.
            PdfPageBuilder page = builder.AddPage(Width, Height);
            var saved = new Stack<Matrix>();
            Matrix current = Matrix.Identity;
            foreach (Operator op in Contents)
            {
                if (op is GSave)
                    saved.Push(current);
                else if (op is GRestore)
                    current = saved.Pop();
                else if (op is ConcatenateMatrix concatenate)
                    current = concatenate.Matrix.Multiply(current);
                else if (op is Do draw)
                {
                    // The image fills the unit square that the matrix maps onto the page.
                    double[] m = current.Data;
                    // Only the scale and offset entries are read, so a rotated or skewed matrix
                    // places the image as an upright box, unlike Aspose.PDF, which keeps the full
                    // transform.
                    page.AddJpeg(Resources.Images[draw.Name].Data, new PdfRectangle(m[4], m[5], m[4] + m[0], m[5] + m[3]));
                }
            }
        }
    }

    public class Resources
    {
        public XImageCollection Images { get; } = new XImageCollection();
    }

    public class XImageCollection
    {
        private readonly List<XImage> images = new List<XImage>();

        public int Count => images.Count;

        /// <summary>1-based.</summary>
        public XImage this[int index] => images[index - 1];

        internal XImage this[string name] => images.First(image => image.Name == name);

        public void Add(Stream image)
        {
            var copy = new MemoryStream();
            image.Position = 0;
            image.CopyTo(copy);
            images.Add(new XImage("Im" + (images.Count + 1), copy.ToArray()));
        }
    }

    public class XImage
    {
        internal XImage(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        internal byte[] Data { get; }
    }

    public class OperatorCollection : IEnumerable<Operator>
    {
        private readonly List<Operator> operators = new List<Operator>();

        public void Add(Operator op) => operators.Add(op);

        public IEnumerator<Operator> GetEnumerator() => operators.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Operator { }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
    }

    /// <summary>A PDF transformation matrix [a b c d e f].</summary>
    public class Matrix
    {
        internal static readonly Matrix Identity = new Matrix(new double[] { 1, 0, 0, 1, 0, 0 });

        public Matrix(double[] matrixArray)
        {
            Data = matrixArray;
        }

        internal double[] Data { get; }

        /// <summary>This matrix followed by <paramref name="other"/>, as PDF's cm operator concatenates.</summary>
        internal Matrix Multiply(Matrix other)
        {
            double[] a = Data, b = other.Data;
            return new Matrix(new[]
            {
                a[0] * b[0] + a[1] * b[2], a[0] * b[1] + a[1] * b[3],
                a[2] * b[0] + a[3] * b[2], a[2] * b[1] + a[3] * b[3],
                a[4] * b[0] + a[5] * b[2] + b[4], a[4] * b[1] + a[5] * b[3] + b[5]
            });
        }
    }
}

namespace Aspose.Pdf.Operators
{
    public class GSave : Operator { }

    public class GRestore : Operator { }

    public class ConcatenateMatrix : Operator
    {
        public ConcatenateMatrix(Matrix matrix)
        {
            Matrix = matrix;
        }

        public Matrix Matrix { get; }
    }

    public class Do : Operator
    {
        public Do(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextAbsorber
    {
        private readonly StringBuilder text = new StringBuilder();

        public string Text => text.ToString();

        internal void Visit(Page page)
        {
            foreach (string line in page.Lines())
                text.AppendLine(line);
        }
    }
}
