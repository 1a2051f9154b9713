/*
 * Converts a PDF file named in a JSON request into Word, Excel, PowerPoint, text, HTML or raster
 * images, using Aspose.Pdf for loading, page deletion and saving. The public entry
 * `pdf_2_other_format` loads the document, reads the paths and options from the request, and
 * dispatches by format code to one private converter. Each converter first trims pages from the
 * shared `Document` and then saves or renders it. The image converters can pass their per-page
 * files to `images_2_one`, which stacks them vertically into one or more combined images. The
 * document is passed by `ref`, so a converter that swaps in a new single-page document also
 * changes what the entry point later disposes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Newtonsoft.Json.Linq;
using Aspose.Pdf.Text;

namespace convertservice
{
    public class Pdf2OtherFormat
    {
        private static Object m_Lock = new Object();

        /// <summary>
        /// Writes the document as a legacy .doc file after optional page deletion; `bEasyEdit`
        /// picks flowing text over positioned text boxes. Returns 0 on success, and an exception
        /// from the second failed save reaches the caller.
        /// </summary>
        private static int pdf_2_doc(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bEasyEdit)
        {
            // Page trimming runs only when the request listed pages and the document has at least
            // two pages, so a one-page PDF is never emptied. A list holding just -1 keeps page 1
            // alone; any other list is a set of 1-based page numbers to delete.
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        // Copies page 1 into a fresh document and reassigns the `ref` parameter,
                        // so the caller's variable now points at the new one-page document while
                        // the original stays open.
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        // Deletes the listed page numbers in one call, for example [2, 3] on a
                        // five-page file leaves the old pages 1, 4 and 5.
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            // Flow mode produces text that reflows when edited; Textbox mode keeps each text block
            // at its original position inside a frame.
            DocSaveOptions saveOptions = new DocSaveOptions();
            if (true == bEasyEdit)
            {
                saveOptions.Mode = DocSaveOptions.RecognitionMode.Flow;
            }
            else
            {
                saveOptions.Mode = DocSaveOptions.RecognitionMode.Textbox;
            }
            saveOptions.Format = DocSaveOptions.DocFormat.Doc;
            // These settings tune how the library groups text into lines and whether it rebuilds
            // bullet lists, and they are the same for doc and docx output.
            saveOptions.RelativeHorizontalProximity = 2.5f;
            saveOptions.RecognizeBullets = true;
            bool bException = false;
            int limit = 2;
            // The loop always makes one save attempt and makes a second only if the first threw.
            // If the second also throws (`trycount` is 1) the exception is rethrown; once
            // `trycount` reaches `limit` the loop ends.
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    pdf.Save(strExportPath, saveOptions);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            // The return value is always 0; failures are reported only by exceptions.
            return 0;
        }
        /// <summary>
        /// Same flow as the doc converter, but the output is DOCX and `bEasyEdit` defaults to false
        /// (text boxes) when left out.
        /// </summary>
        private static int pdf_2_docx(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bEasyEdit = false)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            DocSaveOptions saveOptions = new DocSaveOptions();
            // The format is set before the mode here, the reverse of the doc converter; the order
            // of these assignments does not change the result.
            saveOptions.Format = DocSaveOptions.DocFormat.DocX;
            if (true == bEasyEdit)
                saveOptions.Mode = DocSaveOptions.RecognitionMode.Flow;
            else
                saveOptions.Mode = DocSaveOptions.RecognitionMode.Textbox;
            saveOptions.RelativeHorizontalProximity = 2.5f;
            saveOptions.RecognizeBullets = true;
            bool bException = false;
            int limit = 2;
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    pdf.Save(strExportPath, saveOptions);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            return 0;
        }
        /// <summary>
        /// Exports to a spreadsheet with one save plus one retry. `bToOneSheet` asks the library to
        /// put the content on as few worksheets as it can instead of one per page.
        /// </summary>
        private static int pdf_2_xls(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bToOneSheet = false)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            // No `Format` is assigned, so the library's default spreadsheet format is what gets
            // written; only the xlsx converter sets one explicitly.
            ExcelSaveOptions saveOptions = new ExcelSaveOptions();
            saveOptions.MinimizeTheNumberOfWorksheets = bToOneSheet;
            bool bException = false;
            int limit = 2;
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    pdf.Save(strExportPath, saveOptions);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            return 0;
        }
        /// <summary>
        /// Matches the xls converter except that the output format is forced to XLSX, and
        /// `bToOneSheet` has no default value here.
        /// </summary>
        private static int pdf_2_xlsx(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bToOneSheet)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            ExcelSaveOptions saveOptions = new ExcelSaveOptions();
            saveOptions.Format = ExcelSaveOptions.ExcelFormat.XLSX;
            saveOptions.MinimizeTheNumberOfWorksheets = bToOneSheet;
            bool bException = false;
            int limit = 2;
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    pdf.Save(strExportPath, saveOptions);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            return 0;
        }
        /// <summary>
        /// Exports to PowerPoint with the same trimming and retry steps; `bEasyEdit` defaults to
        /// true, which gives editable slide content.
        /// </summary>
        private static int pdf_2_pptx(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bEasyEdit = true)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            PptxSaveOptions saveOptions = new PptxSaveOptions();
            // The flag is inverted: editable output (true) turns off rendering each slide as a
            // single picture, and false gives image-only slides.
            saveOptions.SlidesAsImages = !bEasyEdit;
            bool bException = false;
            int limit = 2;
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    pdf.Save(strExportPath, saveOptions);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            return 0;
        }
        /// <summary>
        /// Extracts the plain text of every remaining page and writes it to the export path. There
        /// is no retry loop, so any exception from extraction or writing reaches the caller at
        /// once.
        /// </summary>
        private static int pdf_2_txt(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            // The absorber collects text as it visits pages; `Accept` on the page collection walks
            // every page, so `Text` then holds the whole document.
            TextAbsorber textAbsorber = new TextAbsorber();

            // Accept the absorber for all the pages
            pdf.Pages.Accept(textAbsorber);
            string strExtractedText = textAbsorber.Text;
            // The `StreamWriter` path constructor creates or overwrites the file with UTF-8
            // encoding. `WriteLine` adds one line terminator after the extracted text.
            StreamWriter writer = new StreamWriter(strExportPath);
            writer.WriteLine(strExtractedText);
            writer.Close();
            return 0;
        }
        /// <summary>
        /// Renders each remaining page to a JPEG file beside the export path and can merge them
        /// into one tall image. Without `bOneImage` the per-page files are the result and nothing
        /// is written at `strExportPath` itself.
        /// </summary>
        private static int pdf_2_jpg(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bOneImage, int iResolution)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            // The directory keeps a trailing separator so names can be built by plain
            // concatenation; a path with no directory part gives an empty directory and files land
            // in the working directory.
            string strExportDir = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            string strExportPureFileName = Path.GetFileName(strExportPath);
            if (true == bOneImage)
            {
                // Merged output ignores the requested resolution and always renders at 90, which
                // keeps the stacked bitmaps smaller before they are combined.
                iResolution = 90;
            }
            Resolution imageResolution = new Resolution(iResolution);
            // JPEG quality is set to 100, the highest the device accepts. Fonts the renderer
            // cannot resolve fall back to the named default font.
            JpegDevice jpgDevice = new JpegDevice(imageResolution, 100);
            jpgDevice.RenderingOptions.DefaultFontName = "SimSun";
            List<string> lstImagePath = new List<string>();
            // Pages are 1-based. For export path "out/a.jpg", page 3 becomes "out/3_a.jpg", and
            // these names are collected in page order for the merge step.
            for (int index = 1; index <= pdf.Pages.Count; index++)
            {
                string imagePath = strExportDir + index + "_" + strExportPureFileName;
                lstImagePath.Add(imagePath);
                using (FileStream fs = new FileStream(imagePath, FileMode.Create))
                {
                    jpgDevice.Process(pdf.Pages[index], fs);
                    fs.Close();
                }
            }
            // After merging, `images_2_one` deletes every per-page file listed here.
            if (true == bOneImage)
            {
                images_2_one(ref lstImagePath, ref strExportPath, ImageFormat.Jpeg);
            }
            return 0;
        }
        /// <summary>
        /// PNG version of the JPEG flow: same file naming, resolution override for merged output,
        /// and merge step.
        /// </summary>
        private static int pdf_2_png(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bOneImage, int iResolution)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            string strExportDir = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            string strExportPureFileName = Path.GetFileName(strExportPath);
            if (true == bOneImage)
            {
                iResolution = 90;
            }
            Resolution imageResolution = new Resolution(iResolution);
            // The PNG device takes no quality argument; only the resolution and fallback font are
            // configured.
            PngDevice pngDevice = new PngDevice(imageResolution);
            pngDevice.RenderingOptions.DefaultFontName = "SimSun";
            List<string> lstImagePath = new List<string>();
            for (int index = 1; index <= pdf.Pages.Count; index++)
            {
                string imagePath = strExportDir + index + "_" + strExportPureFileName;
                lstImagePath.Add(imagePath);
                using (FileStream fs = new FileStream(imagePath, FileMode.Create))
                {
                    pngDevice.Process(pdf.Pages[index], fs);
                    fs.Close();
                }
            }
            if (true == bOneImage)
            {
                images_2_one(ref lstImagePath, ref strExportPath, ImageFormat.Png);
            }
            return 0;
        }
        /// <summary>
        /// BMP version of the same per-page rendering and optional merge.
        /// </summary>
        private static int pdf_2_bmp(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bOneImage, int iResolution)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            string strExportDir = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            string strExportPureFileName = Path.GetFileName(strExportPath);
            if (true == bOneImage)
            {
                iResolution = 90;
            }
            Resolution imageResolution = new Resolution(iResolution);
            BmpDevice bmpDevice = new BmpDevice(imageResolution);
            bmpDevice.RenderingOptions.DefaultFontName = "SimSun";
            List<string> lstImagePath = new List<string>();
            for (int index = 1; index <= pdf.Pages.Count; index++)
            {
                string imagePath = strExportDir + index + "_" + strExportPureFileName;
                lstImagePath.Add(imagePath);
                using (FileStream fs = new FileStream(imagePath, FileMode.Create))
                {
                    bmpDevice.Process(pdf.Pages[index], fs);
                    fs.Close();
                }
            }
            if (true == bOneImage)
            {
                images_2_one(ref lstImagePath, ref strExportPath, ImageFormat.Bmp);
            }
            return 0;
        }
        /// <summary>
        /// TIFF version of the per-page rendering. It differs in that the device writes each page
        /// straight to a file path instead of to a stream opened here.
        /// </summary>
        private static int pdf_2_tiff(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages, bool bOneImage, int iResolution)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            string strExportDir = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            string strExportPureFileName = Path.GetFileName(strExportPath);
            if (true == bOneImage)
            {
                iResolution = 90;
            }
            Resolution imageResolution = new Resolution(iResolution);
            TiffDevice tiffDevice = new TiffDevice(imageResolution);
            tiffDevice.RenderingOptions.DefaultFontName = "SimSun";
            List<string> lstImagePath = new List<string>();
            for (int index = 1; index <= pdf.Pages.Count; index++)
            {
                string imagePath = strExportDir + index + "_" + strExportPureFileName;
                lstImagePath.Add(imagePath);
                // The page range start and end are both `index`, so each TIFF file holds exactly
                // one page.
                tiffDevice.Process(pdf, index, index, imagePath);
            }
            if (true == bOneImage)
            {
                images_2_one(ref lstImagePath, ref strExportPath, ImageFormat.Tiff);
            }
            return 0;
        }
        /// <summary>
        /// Stacks the listed images top to bottom, each left-aligned, and saves the result in
        /// `format`. When the next image would push the running height over 24556 pixels, the
        /// current stack is flushed to its own numbered file. Afterwards every input file is
        /// deleted and 0 is returned.
        /// </summary>
        private static int images_2_one(ref List<string> lstImagePath, ref string strExportPath, ImageFormat format)
        {
            // `imgW` tracks the widest image in the current stack and `imgH` the sum of heights;
            // `lstbmp` holds the open bitmaps waiting to be drawn.
            int imgW = 0, imgH = 0;
            List<Bitmap> lstbmp = new List<Bitmap>();
            bool bMulFile = false;
            int FileIndex = 1;
            string strExportDir = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            string strExportPureFileName = Path.GetFileName(strExportPath);
            foreach (string strImagePath in lstImagePath)
            {
                // Missing page files are skipped, so a gap in rendering only shortens the result.
                // With no readable images the sizes stay 0, which the `Bitmap` constructor rejects
                // with an `ArgumentException`.
                if (!File.Exists(strImagePath))
                    continue;
                Bitmap pageImage = new Bitmap(strImagePath);
                // Example: three pages 10000 pixels high. The first two bring `imgH` to 20000; the
                // third would make 30000, so the first two are saved as "_1_name" and the third
                // starts a new stack.
                if (imgH + pageImage.Height > 24556)
                {
                    using (Bitmap imgNew = new Bitmap(imgW, imgH))
                    {
                        using (Graphics g = Graphics.FromImage(imgNew))
                        {
                            g.Clear(SystemColors.AppWorkspace);
                            int startH = 0;
                            foreach (Bitmap bmp in lstbmp)
                            {
                                g.DrawImage(bmp, new System.Drawing.Rectangle(0, startH, bmp.Width, bmp.Height));
                                startH = startH + bmp.Height;
                            }
                        }
                        // Numbered parts use the pattern "_N_" before the file name, for example
                        // "out/_1_a.png", which keeps them apart from the per-page "N_" files.
                        string strExport = strExportDir + "_" + FileIndex + "_" + strExportPureFileName;
                        imgNew.Save(strExport, format);
                    }
                    FileIndex++;
                    bMulFile = true;
                    // The new stack starts from the current image alone, so its width and height
                    // restart from this image rather than carrying over the flushed maximum.
                    imgW = pageImage.Width;
                    imgH = pageImage.Height;
                    foreach (Bitmap bmp in lstbmp)
                        bmp.Dispose();
                    lstbmp.Clear();
                    lstbmp.Add(pageImage);
                    continue;
                }
                // Narrower images leave a strip on the right that keeps the background color from
                // `Clear`.
                if (pageImage.Width > imgW)
                    imgW = pageImage.Width;
                imgH = imgH + pageImage.Height;
                lstbmp.Add(pageImage);
            }
            // Draws whatever remains in the stack, the whole image set when no flush happened.
            using (Bitmap imgNew = new Bitmap(imgW, imgH))
            {
                using (Graphics g = Graphics.FromImage(imgNew))
                {
                    g.Clear(SystemColors.AppWorkspace);
                    int startH = 0;
                    foreach (Bitmap bmp in lstbmp)
                    {
                        g.DrawImage(bmp, new System.Drawing.Rectangle(0, startH, bmp.Width, bmp.Height));
                        startH = startH + bmp.Height;
                    }
                }
                // Once any part has been flushed, the last part also gets a numbered name (in the
                // example above, "_2_name"), so no file is written at the plain export path.
                if (bMulFile == true)
                {
                    string strExport = strExportDir + "_" + FileIndex + "_" + strExportPureFileName;
                    imgNew.Save(strExport, format);
                }
                else
                {
                    imgNew.Save(strExportPath, format);
                }
            }
            // The bitmaps are disposed before deletion because `new Bitmap(path)` keeps its source
            // file locked while the object is alive.
            foreach (Bitmap bmp in lstbmp)
                bmp.Dispose();

            // Every listed per-page file is removed, including any skipped as missing earlier;
            // `File.Delete` does nothing when a file does not exist.
            foreach (string imagePath in lstImagePath)
                File.Delete(imagePath);
            return 0;
        }
        /// <summary>
        /// Saves the trimmed document as HTML with one retry, using the library's default HTML
        /// options.
        /// </summary>
        private static int pdf_2_html(ref Document pdf, ref string strExportPath, ref List<int> lstDelPages)
        {
            if (lstDelPages.Count > 0)
            {
                if (1 < pdf.Pages.Count)
                {
                    if (1 == lstDelPages.Count && -1 == lstDelPages[0])
                    {
                        Document pdf_bak = new Document();
                        pdf_bak.Pages.Add(pdf.Pages[1]);
                        pdf = pdf_bak;
                    }
                    else
                    {
                        pdf.Pages.Delete(lstDelPages.ToArray());
                    }
                }
            }

            bool bException = false;
            int limit = 2;
            for (int trycount = 0; trycount < 1 || (trycount < limit && bException); trycount++)
            {
                try
                {
                    // Saving through a `SaveFormat` value instead of an options object means no
                    // HTML-specific settings are applied.
                    pdf.Save(strExportPath, SaveFormat.Html);
                }
                catch (System.Exception ex)
                {
                    bException = true;
                    if (1 == trycount)
                        throw ex;
                }
            }
            return 0;
        }

        /// <summary>
        /// The codes start at 7, so the request values are DOC 7, DOCX 8, XLS 9, XLSX 10, TXT 11,
        /// PPTX 12, JPG 13, PNG 14, BMP 15, TIFF 16 and HTML 17.
        /// </summary>
        public enum EExportFormat { DOC = 7, DOCX, XLS, XLSX, TXT, PPTX, JPG, PNG, BMP, TIFF, HTML };
        /// <summary>
        /// Handles one conversion request. "p1" is the source PDF, "p2" the export path, "p3" the
        /// page list and "p4" a format-specific flag; image formats also read "p5". Returns 0 after
        /// a conversion, -1 for an unknown format code, and lets converter exceptions propagate.
        /// </summary>
        public static int pdf_2_other_format(ref JObject jObj)
        {
            // Any integer casts to the enum without error, so an out-of-range value such as 3 is
            // only caught by the switch's default branch.
            EExportFormat eExportFormat = (EExportFormat)(int)jObj["iExportFormat"];
            string strPdfPath = jObj["p1"].ToString();
            Document pdf = new Document(strPdfPath);
            // The original reference is kept because a converter may replace `pdf` with a new
            // one-page document; both are then disposed at the end.
            Document pdfSource = pdf;

            switch (eExportFormat)
            {
                case EExportFormat.DOC:
                case EExportFormat.DOCX:
                case EExportFormat.PPTX:
                    {
                        string strExportPath = jObj["p2"].ToString();
                        List<int> lstDelPages = new List<int>();
                        // "p3" must be present. An empty array, or any value with no children,
                        // keeps the list empty, which turns page trimming off.
                        JToken value = jObj.GetValue("p3");
                        if (true == value.HasValues)
                        {
                            lstDelPages = value.ToObject<List<int>>();
                        }
                        // For this group "p4" is the easy-edit flag: Flow versus Textbox for Word
                        // output, and editable versus image slides for PowerPoint.
                        bool bEasyEdit = (bool)jObj["p4"];
                        if (eExportFormat == EExportFormat.DOC)
                        {
                            pdf_2_doc(ref pdf, ref strExportPath, ref lstDelPages, bEasyEdit);
                        }
                        else if (eExportFormat == EExportFormat.DOCX)
                        {
                            pdf_2_docx(ref pdf, ref strExportPath, ref lstDelPages, bEasyEdit);
                        }
                        else if (eExportFormat == EExportFormat.PPTX)
                        {
                            pdf_2_pptx(ref pdf, ref strExportPath, ref lstDelPages, bEasyEdit);
                        }
                    }
                    break;
                case EExportFormat.XLS:
                case EExportFormat.XLSX:
                    {
                        string strExportPath = jObj["p2"].ToString();
                        List<int> lstDelPages = new List<int>();
                        JToken value = jObj.GetValue("p3");
                        if (true == value.HasValues)
                        {
                            lstDelPages = value.ToObject<List<int>>();
                        }
                        // For spreadsheets "p4" instead asks for the fewest worksheets.
                        bool bToOneSheet = (bool)jObj["p4"];
                        if (eExportFormat == EExportFormat.XLS)
                        {
                            pdf_2_xls(ref pdf, ref strExportPath, ref lstDelPages, bToOneSheet);
                        }
                        else if (eExportFormat == EExportFormat.XLSX)
                        {
                            pdf_2_xlsx(ref pdf, ref strExportPath, ref lstDelPages, bToOneSheet);
                        }
                    }
                    break;
                case EExportFormat.TXT:
                case EExportFormat.HTML:
                    {
                        string strExportPath = jObj["p2"].ToString();
                        List<int> lstDelPages = new List<int>();
                        JToken value = jObj.GetValue("p3");
                        if (true == value.HasValues)
                        {
                            lstDelPages = value.ToObject<List<int>>();
                        }
                        if (eExportFormat == EExportFormat.TXT)
                        {
                            pdf_2_txt(ref pdf, ref strExportPath, ref lstDelPages);
                        }
                        else if (eExportFormat == EExportFormat.HTML)
                        {
                            pdf_2_html(ref pdf, ref strExportPath, ref lstDelPages);
                        }
                    }
                    break;
                case EExportFormat.JPG:
                case EExportFormat.PNG:
                case EExportFormat.BMP:
                case EExportFormat.TIFF:
                    {
                        string strExportPath = jObj["p2"].ToString();
                        List<int> lstDelPages = new List<int>();
                        JToken value = jObj.GetValue("p3");
                        if (true == value.HasValues)
                        {
                            lstDelPages = value.ToObject<List<int>>();
                        }
                        // For images "p4" asks for merged output, and "p5" is the resolution,
                        // which is ignored whenever merging is on.
                        bool bOneImage = (bool)jObj["p4"];
                        int iResolution = (int)jObj["p5"];
                        if (eExportFormat == EExportFormat.PNG)
                        {
                            pdf_2_png(ref pdf, ref strExportPath, ref lstDelPages, bOneImage, iResolution);
                        }
                        else if (eExportFormat == EExportFormat.JPG)
                        {
                            pdf_2_jpg(ref pdf, ref strExportPath, ref lstDelPages, bOneImage, iResolution);
                        }
                        else if (eExportFormat == EExportFormat.BMP)
                        {
                            pdf_2_bmp(ref pdf, ref strExportPath, ref lstDelPages, bOneImage, iResolution);
                        }
                        else if (eExportFormat == EExportFormat.TIFF)
                        {
                            pdf_2_tiff(ref pdf, ref strExportPath, ref lstDelPages, bOneImage, iResolution);
                        }
                    }
                    break;
                // An unmatched code disposes the loaded document and returns -1 without writing
                // any file.
                default:
                    //ret_code:-1 unknown export format
                    pdf.Dispose();
                    return -1;
            }
            // Cleanup runs only after a converter returns normally; if a converter throws, these
            // calls are skipped. When no replacement happened, `pdf` and `pdfSource` are the same
            // object and `Dispose` is called on it twice.
            pdf.FreeMemory();
            pdf.Dispose();
            pdfSource.Dispose();
            return 0;
        }
    }
}
