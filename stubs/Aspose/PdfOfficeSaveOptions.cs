// Stand-in for the paid Aspose.PDF library's Office save options. There is no recognition here:
// each writes the kept pages' text lines (as TextAbsorber reads them) into the asked format.
// Mode, RelativeHorizontalProximity and RecognizeBullets are kept and change nothing.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using Aspose.Pdf.Devices;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;

namespace Aspose.Pdf
{
    /// <summary>A Word document, each page's lines as paragraphs; NPOI writes no Word 97 file, so Doc is a .docx too.</summary>
    public class DocSaveOptions : SaveOptions
    {
        public enum RecognitionMode { Textbox, Flow }

        public enum DocFormat { Doc, DocX }

        public RecognitionMode Mode { get; set; }
        public DocFormat Format { get; set; }
        public float RelativeHorizontalProximity { get; set; }
        public bool RecognizeBullets { get; set; }

        internal override void Write(Document document, string path)
        {
            var word = new XWPFDocument();
            foreach (Page page in document.Pages)
            {
                if (page != document.Pages[1])
                    word.CreateParagraph().CreateRun().AddBreak(BreakType.PAGE);
                foreach (string line in page.Lines())
                    word.CreateParagraph().CreateRun().SetText(line);
            }
            using (FileStream file = File.Create(path))
                word.Write(file);
        }
    }

    /// <summary>A workbook, each line a row and its words in successive cells.</summary>
    public class ExcelSaveOptions : SaveOptions
    {
        public enum ExcelFormat { XLS, XLSX }

        public ExcelFormat Format { get; set; }

        /// <summary>All pages on one sheet, else a sheet per page.</summary>
        public bool MinimizeTheNumberOfWorksheets { get; set; }

        internal override void Write(Document document, string path)
        {
            IWorkbook book = Format == ExcelFormat.XLSX ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = null;
            foreach (Page page in document.Pages)
            {
                if (sheet == null || !MinimizeTheNumberOfWorksheets)
                    sheet = book.CreateSheet("Sheet" + (book.NumberOfSheets + 1));
                foreach (string line in page.Lines())
                {
                    IRow row = sheet.CreateRow(sheet.PhysicalNumberOfRows);
                    string[] words = line.Split(' ');
                    for (int column = 0; column < words.Length; column++)
                        row.CreateCell(column).SetCellValue(words[column]);
                }
            }
            using (FileStream file = File.Create(path))
                book.Write(file);
        }
    }

    /// <summary>A minimal .pptx, a slide of the page's size per page: its lines in a text box, or its picture.</summary>
    public class PptxSaveOptions : SaveOptions
    {
        private const string Namespaces = " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        private const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
        private const string Type = "application/vnd.openxmlformats-officedocument.";
        private const string GroupShape = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";

        public bool SlidesAsImages { get; set; }

        internal override void Write(Document document, string path)
        {
            List<Page> pages = document.Pages.ToList();
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                Add(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"png\" ContentType=\"image/png\"/>"
                    + Override("presentation.xml", "presentationml.presentation.main") + Override("slideMasters/slideMaster1.xml", "presentationml.slideMaster")
                    + Override("slideLayouts/slideLayout1.xml", "presentationml.slideLayout") + Override("theme/theme1.xml", "theme")
                    + string.Concat(pages.Select((page, i) => Override("slides/slide" + (i + 1) + ".xml", "presentationml.slide"))) + "</Types>");
                Add(zip, "_rels/.rels", Rels(Relationship(1, "officeDocument", "ppt/presentation.xml")));
                Add(zip, "ppt/presentation.xml", "<p:presentation" + Namespaces + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst><p:sldIdLst>"
                    + string.Concat(pages.Select((page, i) => "<p:sldId id=\"" + (256 + i) + "\" r:id=\"rId" + (i + 3) + "\"/>"))
                    + "</p:sldIdLst><p:sldSz cx=\"" + Emu(pages[0].Width) + "\" cy=\"" + Emu(pages[0].Height) + "\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                Add(zip, "ppt/_rels/presentation.xml.rels", Rels(Relationship(1, "slideMaster", "slideMasters/slideMaster1.xml") + Relationship(2, "theme", "theme/theme1.xml")
                    + string.Concat(pages.Select((page, i) => Relationship(i + 3, "slide", "slides/slide" + (i + 1) + ".xml")))));
                Add(zip, "ppt/slideMasters/slideMaster1.xml", "<p:sldMaster" + Namespaces + "><p:cSld><p:spTree>" + GroupShape + "</p:spTree></p:cSld>"
                    + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                    + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>");
                Add(zip, "ppt/slideMasters/_rels/slideMaster1.xml.rels", Rels(Relationship(1, "slideLayout", "../slideLayouts/slideLayout1.xml") + Relationship(2, "theme", "../theme/theme1.xml")));
                Add(zip, "ppt/slideLayouts/slideLayout1.xml", "<p:sldLayout" + Namespaces + "><p:cSld><p:spTree>" + GroupShape + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
                Add(zip, "ppt/slideLayouts/_rels/slideLayout1.xml.rels", Rels(Relationship(1, "slideMaster", "../slideMasters/slideMaster1.xml")));
                Add(zip, "ppt/theme/theme1.xml", Theme());
                for (int i = 1; i <= pages.Count; i++)
                    AddSlide(zip, i, pages[i - 1]);
            }
        }

        private void AddSlide(ZipArchive zip, int number, Page page)
        {
            string frame = "<p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + Emu(page.Width) + "\" cy=\"" + Emu(page.Height) + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>";
            string shape, rels = Relationship(1, "slideLayout", "../slideLayouts/slideLayout1.xml");
            if (SlidesAsImages)
            {
                using (Stream image = zip.CreateEntry("ppt/media/image" + number + ".png").Open())
                    new PngDevice(new Resolution(150)).Process(page, image);
                rels += Relationship(2, "image", "../media/image" + number + ".png");
                shape = "<p:pic><p:nvPicPr><p:cNvPr id=\"2\" name=\"Page\"/><p:cNvPicPr/><p:nvPr/></p:nvPicPr><p:blipFill><a:blip r:embed=\"rId2\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>" + frame + "</p:pic>";
            }
            else
            {
                // All lines go into one text box covering the slide, with no positions or fonts,
                // whereas Aspose.PDF lays the text out as placed shapes.
                shape = "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>" + frame + "<p:txBody><a:bodyPr/><a:lstStyle/>"
                    + string.Concat(page.Lines().Select(line => "<a:p><a:r><a:t>" + SecurityElement.Escape(line) + "</a:t></a:r></a:p>").DefaultIfEmpty("<a:p/>")) + "</p:txBody></p:sp>";
            }
            Add(zip, "ppt/slides/slide" + number + ".xml", "<p:sld" + Namespaces + "><p:cSld><p:spTree>" + GroupShape + shape + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
            Add(zip, "ppt/slides/_rels/slide" + number + ".xml.rels", Rels(rels));
        }

        private static string Theme()
        {
            string[] colors = { "dk1:000000", "lt1:FFFFFF", "dk2:44546A", "lt2:E7E6E6", "accent1:4472C4", "accent2:ED7D31", "accent3:A5A5A5", "accent4:FFC000", "accent5:5B9BD5", "accent6:70AD47", "hlink:0563C1", "folHlink:954F72" };
            string font = "<a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            return "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements><a:clrScheme name=\"Office\">"
                + string.Concat(colors.Select(color => color.Split(':')).Select(c => "<a:" + c[0] + "><a:srgbClr val=\"" + c[1] + "\"/></a:" + c[0] + ">"))
                + "</a:clrScheme><a:fontScheme name=\"Office\"><a:majorFont>" + font + "</a:majorFont><a:minorFont>" + font + "</a:minorFont></a:fontScheme><a:fmtScheme name=\"Office\">"
                + "<a:fillStyleLst>" + Times(fill) + "</a:fillStyleLst><a:lnStyleLst>" + Times("<a:ln>" + fill + "</a:ln>") + "</a:lnStyleLst>"
                + "<a:effectStyleLst>" + Times("<a:effectStyle><a:effectLst/></a:effectStyle>") + "</a:effectStyleLst><a:bgFillStyleLst>" + Times(fill) + "</a:bgFillStyleLst>"
                + "</a:fmtScheme></a:themeElements></a:theme>";
        }

        private static string Times(string xml) => xml + xml + xml;

        private static long Emu(double points) => (long)(points * 12700);

        private static string Override(string part, string type) => "<Override PartName=\"/ppt/" + part + "\" ContentType=\"" + Type + type + "+xml\"/>";

        private static string Relationship(int id, string type, string target) => "<Relationship Id=\"rId" + id + "\" Type=\"" + Rel + type + "\" Target=\"" + target + "\"/>";

        private static string Rels(string relationships) => "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + relationships + "</Relationships>";

        private static void Add(ZipArchive zip, string part, string xml)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(part).Open()))
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + xml);
        }
    }
}
