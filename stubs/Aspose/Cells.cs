// Stand-in for the paid Aspose.Cells library: the members that convertservice calls, on NPOI.
// It carries the cells' text, not the layout: each row a text line (see TextPages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        /// <summary>A new workbook with one empty sheet.</summary>
        public Workbook()
        {
            Worksheets.Add("Sheet1");
        }

        /// <summary>Reads an .xls or .xlsx file.</summary>
        public Workbook(string file)
        {
            var formatter = new DataFormatter();
            using (IWorkbook book = WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(file))))
            {
                for (int index = 0; index < book.NumberOfSheets; index++)
                {
                    ISheet sheet = book.GetSheetAt(index);
                    Worksheet worksheet = Worksheets.Add(sheet.SheetName);
                    foreach (IRow row in sheet)
                        worksheet.Rows.Add(string.Join(" ", row.Cells.Select(cell => formatter.FormatCellValue(cell))));
                }
            }
        }

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        /// <summary>Each sheet's rows on its own pages: one page tall enough for them, or A4 pages.</summary>
        public void Save(string fileName, PdfSaveOptions saveOptions)
        {
            var pages = new TextPages();
            foreach (Worksheet sheet in Worksheets)
            {
                double height = saveOptions.OnePagePerSheet
                    ? 2 * TextPages.Margin + TextPages.Leading * Math.Max(1, sheet.Rows.Count)
                    : TextPages.A4Height;
                pages.NewPage(TextPages.A4Width, height);
                sheet.Rows.ForEach(pages.AddLine);
            }
            pages.Save(fileName);
        }

        public void Dispose() { }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet Add(string sheetName)
        {
            var sheet = new Worksheet { Name = sheetName };
            Add(sheet);
            return sheet;
        }

        public void RemoveAt(string name) => RemoveAll(sheet => sheet.Name == name);
    }

    public class Worksheet
    {
        public string Name { get; set; }

        internal List<string> Rows { get; private set; } = new List<string>();

        /// <summary>Takes the source sheet's cell values.</summary>
        public void Copy(Worksheet source)
        {
            Rows = new List<string>(source.Rows);
        }
    }

    public class PdfSaveOptions
    {
        public bool OnePagePerSheet { get; set; }

        /// <summary>Kept only: the stand-in never splits columns.</summary>
        public bool AllColumnsInOnePagePerSheet { get; set; }

        /// <summary>Kept only.</summary>
        public Rendering.PdfCompliance Compliance { get; set; }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfCompliance { None }
}
