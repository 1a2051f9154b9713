// Stand-in for the paid Aspose.Words library: the members that convertservice calls, on NPOI.
// It carries a document's text, not its layout: A4 pages of text lines (see TextPages).
using System.IO;
using System.Text;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using NPOI.XWPF.UserModel;

namespace Aspose.Words
{
    public enum SaveFormat { Png }

    public class FileFormatInfo
    {
        internal FileFormatInfo(bool isEncrypted)
        {
            IsEncrypted = isEncrypted;
        }

        public bool IsEncrypted { get; }
    }

    public static class FileFormatUtil
    {
        /// <summary>A password-protected .docx is an OLE2 file holding an EncryptionInfo stream.</summary>
        public static FileFormatInfo DetectFileFormat(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (!POIFSFileSystem.HasPOIFSHeader(data))
                return new FileFormatInfo(false);
            return new FileFormatInfo(new POIFSFileSystem(new MemoryStream(data)).Root.HasEntry("EncryptionInfo"));
        }
    }

    public class LoadOptions
    {
        public LoadOptions() { }

        public LoadOptions(string password)
        {
            Password = password;
        }

        public string Password { get; }

        public LanguagePreferences LanguagePreferences { get; } = new LanguagePreferences();
    }

    public class Document
    {
        private readonly TextPages pages = new TextPages();

        public Document(string fileName) : this(fileName, new LoadOptions()) { }

        /// <summary>Reads a .docx (decrypted with the options' password when it is encrypted).</summary>
        public Document(string fileName, LoadOptions loadOptions)
        {
            Stream stream = new MemoryStream(File.ReadAllBytes(fileName));
            if (FileFormatUtil.DetectFileFormat(fileName).IsEncrypted)
            {
                var fileSystem = new POIFSFileSystem(stream);
                Decryptor decryptor = Decryptor.GetInstance(new EncryptionInfo(fileSystem));
                if (!decryptor.VerifyPassword(loadOptions.Password ?? ""))
                    throw new InvalidDataException("The password is incorrect.");
                stream = decryptor.GetDataStream(fileSystem);
            }
            pages.NewPage(TextPages.A4Width, TextPages.A4Height);
            foreach (IBodyElement element in new XWPFDocument(stream).BodyElements)
            {
                if (element is XWPFTable table)
                    foreach (XWPFTableRow row in table.Rows)
                        pages.AddLine(string.Join(" ", row.GetTableCells().ConvertAll(cell => cell.GetText())));
                else if (element is XWPFParagraph paragraph)
                    AddParagraph(paragraph);
            }
        }

        private void AddParagraph(XWPFParagraph paragraph)
        {
            if (paragraph.IsPageBreak && pages[pages.Count - 1].Lines.Count > 0)
                pages.NewPage(TextPages.A4Width, TextPages.A4Height);
            var line = new StringBuilder();
            foreach (XWPFRun run in paragraph.Runs)
            {
                foreach (object item in run.GetCTR().Items)
                {
                    if (item is CT_Text text)
                        line.Append(text.Value);
                    else if (item is CT_Br br && br.type == ST_BrType.page)
                    {
                        if (line.Length > 0)
                            pages.AddLine(line.ToString());
                        line.Clear();
                        pages.NewPage(TextPages.A4Width, TextPages.A4Height);
                    }
                }
            }
            pages.AddLine(line.ToString());
        }

        public int PageCount => pages.Count;

        /// <summary>Pages PageIndex … PageIndex + PageCount - 1: a PDF, or the first of them as an image.</summary>
        public void Save(string fileName, FixedPageSaveOptions saveOptions)
        {
            var saved = new TextPages();
            saved.AddRange(pages.GetRange(saveOptions.PageIndex, System.Math.Min(saveOptions.PageCount, pages.Count - saveOptions.PageIndex)));
            if (saveOptions is ImageSaveOptions image)
            {
                var pdf = new Aspose.Pdf.Document(saved.ToPdf());
                using (var output = new FileStream(fileName, FileMode.Create))
                    new Aspose.Pdf.Devices.PngDevice(new Aspose.Pdf.Devices.Resolution(image.Resolution)).Process(pdf.Pages[1], output);
            }
            else
                saved.Save(fileName);
        }
    }
}

namespace Aspose.Words.Loading
{
    public enum EditingLanguage { ChinesePRC }

    /// <summary>Kept only: the stand-in's text needs no language.</summary>
    public class LanguagePreferences
    {
        public EditingLanguage DefaultEditingLanguage { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public abstract class FixedPageSaveOptions
    {
        public int PageIndex { get; set; }
        public int PageCount { get; set; } = int.MaxValue;
    }

    public class PdfSaveOptions : FixedPageSaveOptions { }

    public class ImageSaveOptions : FixedPageSaveOptions
    {
        /// <summary>
        /// The format argument is ignored and output is always PNG, unlike Aspose.Words, which
        /// saves in the format passed.
        /// </summary>
        public ImageSaveOptions(SaveFormat saveFormat) { }

        public int Resolution { get; set; } = 96;
    }
}
