using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;

using Aspose;
using Aspose.Words;
using Aspose.Words.Loading;

using Aspose.Cells;
using Aspose.Slides;

using Newtonsoft.Json.Linq;
namespace convertservice
{
    public static class OtherFormat2Pdf
    {
        public enum EImportFormat
        {
            WORD = 70,
            IMAGE = 71,
            PPT = 72,
            EXCEL = 73

        }

        /// <summary>
        /// 获取页面数量
        /// </summary>
        /// <param name="iImportFormat">源文档格式</param>
        /// <param name="strOtherPath">源文档路径</param>
        /// <returns>返回页数或负数错误码</returns>
        public static int get_other_page_num(ref int iImportFormat, ref string strOtherPath)
        {
            // Casting accepts any integer, so a code outside the enum reaches the default branch.
            // The ref parameters are only read. WORD, EXCEL and PPT return a count; IMAGE and
            // unlisted codes return 0.
            EImportFormat eFormat = (EImportFormat)iImportFormat;
            switch (eFormat)
            {
                case EImportFormat.WORD:
                    {
                        try
                        {
                            // Detection reads the file's format without a full load, so an
                            // encrypted Word file returns -1 before the Document constructor would
                            // need a password.
                            Aspose.Words.FileFormatInfo fileInfo = Aspose.Words.FileFormatUtil.DetectFileFormat(strOtherPath);
                            //需要解密
                            if (fileInfo.IsEncrypted)
                                return -1;
                            Aspose.Words.Document wordDoc = new Aspose.Words.Document(strOtherPath);
                            return wordDoc.PageCount;
                        }
                        catch (Exception ex)
                        {
                            // Any failure to load or lay out the file, such as a damaged or
                            // unsupported document, is reported as -2 instead of being thrown.
                            return -2;
                        }
                    }
                //Excel文档
                case EImportFormat.EXCEL:
                    {
                        try
                        {
                            Workbook workbook = new Workbook(strOtherPath);
                            // For spreadsheets the count is the number of worksheets, not the
                            // number of printed pages.
                            return workbook.Worksheets.Count;
                        }
                        catch (Exception ex)
                        {
                            return -2;
                        }
                    }
                //Ppt文档
                case EImportFormat.PPT:
                    {
                        try
                        {
                            // The presentation is disposed as soon as its slide count has been
                            // read.
                            using (Presentation ppt = new Presentation(strOtherPath))
                                return ppt.Slides.Count;
                        }
                        catch (Exception ex)
                        {
                            return -2;
                        }
                    }

                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// 将Word文档转换为Pdf
        /// </summary>
        /// <param name="strWordPath">原始Word文档路径</param>
        /// <param name="strExportPath">导出Pdf路径</param>
        /// <param name="pageRange">指定页码范围, 包含起始页和结束页，-1时导出整个文档</param>
        /// <param name="strPassword">Word加密</param>
        private static int word_2_pdf(ref string strWordPath, ref string strExportPath, ref List<int> pageRange, ref string strPassword)
        {
            // The password goes to the loader, so encrypted documents open here. Chinese (PRC)
            // becomes the default editing language used while the text is laid out.
            Aspose.Words.LoadOptions loadOps = new Aspose.Words.LoadOptions(strPassword);
            loadOps.LanguagePreferences.DefaultEditingLanguage = EditingLanguage.ChinesePRC;
            Aspose.Words.Document wordDoc = new Aspose.Words.Document(strWordPath, loadOps);
            int iPageIndex = 1;
            int iPageCount = wordDoc.PageCount;
            Aspose.Words.Saving.PdfSaveOptions saveOps = new Aspose.Words.Saving.PdfSaveOptions();
            // A single-page document skips all range handling and is saved whole.
            if (wordDoc.PageCount > 1  )
            {
                // A range of exactly [-1] exports only the first page, because PageIndex is
                // zero-based and the count is one.
                if (pageRange.Count == 1 && pageRange[0] == -1)
                {
                    saveOps.PageIndex = 0;
                    saveOps.PageCount = 1;
                }
                else if (pageRange.Count == 2 )
                {
                    // Both bounds are clamped to the page count, then converted to a zero-based
                    // start and a length. For a 10-page document, [3,20] gives pages 3 to 10
                    // (PageIndex 2, PageCount 8). [15,20] gives pages 9 to 10 (PageIndex 8,
                    // PageCount 2).
                    iPageIndex = pageRange[0] > iPageCount ? iPageCount - 1 : pageRange[0];
                    iPageCount = pageRange[1] > iPageCount ? iPageCount : pageRange[1];
                    saveOps.PageIndex = iPageIndex - 1;
                    saveOps.PageCount = iPageCount - iPageIndex + 1;
                }
            }
            // If pageRange is empty or has any other length, saveOps keeps its defaults and the
            // whole document is written.
            wordDoc.Save(strExportPath, saveOps);

            // The result is always 0, so failures reach other_format_2_pdf only as exceptions.
            return 0;
        }

        /// <summary>
        /// 将Word文档转换为Png
        /// </summary>
        /// <param name="strWordPath">原始Word文档路径</param>
        /// <param name="strExportPath">导出Png路径</param>
        public static int word_2_image(ref string strWordPath, ref string strExportPath)
        {
            Aspose.Words.LoadOptions loadOps = new Aspose.Words.LoadOptions();
            loadOps.LanguagePreferences.DefaultEditingLanguage = EditingLanguage.ChinesePRC;
            Aspose.Words.Document wordDoc = new Aspose.Words.Document(strWordPath, loadOps);
            Aspose.Words.Saving.ImageSaveOptions saveOps = new Aspose.Words.Saving.ImageSaveOptions(Aspose.Words.SaveFormat.Png);
            saveOps.PageCount = 1;
            saveOps.Resolution = 300;
            // Only the directory of strExportPath is used. Its file name is dropped, and the
            // images are named by zero-based page index, for example 0.png and 1.png.
            string strPath = Path.GetDirectoryName(strExportPath) + Path.DirectorySeparatorChar;
            // At most the first two pages are rendered, one page per PNG at 300 dpi.
            int pageCount = wordDoc.PageCount > 2 ? 2 : wordDoc.PageCount;
            for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
            {
                saveOps.PageIndex = pageIndex;
                string file = strPath + pageIndex + ".png";
                wordDoc.Save(file, saveOps);
            }
            return 0;
        }

        /// <summary>
        /// 将Ppt文档转换为Pdf
        /// </summary>
        /// <param name="strPptPath">原始Ppt文档路径</param>
        /// <param name="strExportPath">导出Pdf路径</param>
        /// <param name="lstDelPage">要删除的页面</param>
        private static int ppt_2_pdf(ref string strPptPath, ref string strExportPath, ref List<int> lstDelPage)
        {
            Presentation ppt = new Presentation(strPptPath);
            List<ISlide> lstISlide = new List<ISlide>();
            // An empty list or a one-slide presentation leaves the slides unchanged before saving.
            if (lstDelPage.Count > 0 && ppt.Slides.Count > 1)
            {
                if (lstDelPage.Count == 1 && lstDelPage[0] == -1)
                {
                    // A new Presentation starts with one blank slide. Removing it leaves only the
                    // clone of the source's first slide.
                    Aspose.Slides.Presentation pptPres = new Presentation();
                    pptPres.Slides.RemoveAt(0);
                    // The slide size is copied from the source before cloning so the cloned slide
                    // keeps the source dimensions, with content scaled to fit.
                    pptPres.SlideSize.SetSize(ppt.SlideSize.Size.Width, ppt.SlideSize.Size.Height, Aspose.Slides.SlideSizeScaleType.EnsureFit);
                    pptPres.Slides.AddClone(ppt.Slides[0]);
                    // The source is disposed here, and ppt now points to the new presentation,
                    // which is saved and disposed below.
                    ppt.Dispose();
                    ppt = pptPres;
                }
                else
                {
                    //搜集删除的Slide对象
                    foreach (int pageNum in lstDelPage)
                    {
                        // Page numbers are 1-based. Slide objects are collected before any removal
                        // because removing by index shifts later slides: with [1,2], removing
                        // index 0 and then index 1 would delete original slides 1 and 3.
                        ISlide pptSlide = ppt.Slides[pageNum - 1];
                        lstISlide.Add(pptSlide);
                    }
                    //然后移除
                    foreach (ISlide pptSlide in lstISlide)
                    {
                        ppt.Slides.Remove(pptSlide);
                    }
                }
            }
            // The presentation is disposed only after a successful save.
            ppt.Save(strExportPath, Aspose.Slides.Export.SaveFormat.Pdf);
            ppt.Dispose();

            return 0;
        }

        /// <summary>
        /// 将Excel表格转换为Pdf
        /// </summary>
        /// <param name="strExcelPath">原始Excel表格路径</param>
        /// <param name="strExportPath">导出Pdf路径</param>
        /// <param name="lstDelPages">要删除的页面</param>
        /// <param name="bOnePagePerSheet">每个工作表输出独立列,转化为页数就不一样了</param>
        private static int excel_2_pdf(ref string strExcelPath, ref string strExportPath, ref List<int> lstDelPages, bool bOnePagePerSheet)
        {
            Workbook book = new Workbook(strExcelPath);

            List<string> lstWorkSheets = new List<string>();
            // As with slides, an empty list or a single-sheet workbook leaves the worksheets
            // untouched.
            if(lstDelPages.Count > 0 && book.Worksheets.Count > 1)
            {
                if (lstDelPages.Count == 1 && lstDelPages[0] == -1)
                {
                    //复制第一张页生成新Workbook
                    Worksheet sheet = book.Worksheets[0];
                    // The default sheets of the new workbook are cleared. A sheet with the source
                    // sheet's name is added, and its content is then copied from the source sheet.
                    Workbook pageBook = new Workbook();
                    pageBook.Worksheets.Clear();
                    Worksheet pageSheet = pageBook.Worksheets.Add(sheet.Name);
                    pageSheet.Copy(sheet);
                    book.Dispose();
                    book = pageBook;
                }
                else
                {
                    //搜集删除的Sheet名称
                    foreach (int pageNum in lstDelPages)
                    {
                        // Sheet names are gathered first, then removed by name. This way each
                        // 1-based number refers to the original sheet order, not to positions
                        // shifted by earlier removals.
                        lstWorkSheets.Add(book.Worksheets[pageNum - 1].Name);
                    }
                    //然后移除
                    foreach (string strSheetName in lstWorkSheets)
                    {
                        book.Worksheets.RemoveAt(strSheetName);
                    }
                }
            }
            Aspose.Cells.PdfSaveOptions saveOps = new Aspose.Cells.PdfSaveOptions();
            // Every column of a sheet is fitted onto one page width. When bOnePagePerSheet is
            // true, each whole sheet is also rendered as a single page.
            saveOps.AllColumnsInOnePagePerSheet = true;
            saveOps.OnePagePerSheet = bOnePagePerSheet;
            saveOps.Compliance = Aspose.Cells.Rendering.PdfCompliance.None;
            book.Save(strExportPath, saveOps);
            book.Dispose();

            return 0;
        }
        /// <summary>
        /// 转换为Pdf
        /// </summary>
        /// <param name="jObj">请求参数声明</param>
        public static int other_format_2_pdf(ref JObject jObj)
        {
            // The request's iImportFormat selects the branch. The keys are p1 for the input path,
            // p2 for the output path, p3 for an integer array, and p4 for the Word password or the
            // Excel one-page flag.
            int iImportFormat = (int)jObj["iImportFormat"];
            EImportFormat eFormat = (EImportFormat)iImportFormat;
            switch (eFormat)
            {
                case EImportFormat.WORD:
                    {
                        string strInputPath = jObj["p1"].ToString();
                        string strOutputPath = jObj["p2"].ToString();
                        List<int> pageRange = new List<int>();
                        var tempLst = jObj.GetValue("p3");
                        // p3 must be present in the request. An empty array leaves the list empty,
                        // which exports everything unchanged.
                        if (tempLst.HasValues)
                        {
                            pageRange = tempLst.ToObject<List<int>>();
                        }
                        string strPassword = jObj["p4"].ToString();
                        // The helper's return value is discarded. Conversion errors propagate as
                        // exceptions, and this method still reports 0 when the helper returns
                        // normally.
                        word_2_pdf(ref strInputPath, ref strOutputPath, ref pageRange, ref strPassword);
                    }
                    break;
                case EImportFormat.PPT:
                    {
                        string strInputPath = jObj["p1"].ToString();
                        string strOutputPath = jObj["p2"].ToString();
                        List<int> lstDelPage = new List<int>();
                        var tempLst = jObj.GetValue("p3");
                        if (tempLst.HasValues)
                        {
                            lstDelPage = tempLst.ToObject<List<int>>();
                        }
                        ppt_2_pdf(ref strInputPath, ref strOutputPath, ref lstDelPage);
                    }
                    break;
                case EImportFormat.EXCEL:
                    {
                        string strInputPath = jObj["p1"].ToString();
                        string strOutputPath = jObj["p2"].ToString();
                        List<int> lstDelPages = new List<int>();
                        var tempLst = jObj.GetValue("p3");
                        if (tempLst.HasValues)
                        {
                            lstDelPages = tempLst.ToObject<List<int>>();
                        }
                        // For Excel, p4 must be a JSON boolean, unlike the Word branch, which
                        // reads it as a password string.
                        bool bOnePagePerSheet = (bool)jObj["p4"];
                        excel_2_pdf(ref strInputPath, ref strOutputPath, ref lstDelPages, bOnePagePerSheet);
                    }
                    break;
                default:
                    // The IMAGE code, like any unlisted code, returns -1 here. Images are
                    // converted through image_2_pdf instead.
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// 将图片转为pdf
        /// </summary>
        /// <param name="lstImagePath">图片文件路径</param>
        /// <param name="strExportPath">导出文件路径</param>
        /// <param name="bVertical">是否修改图片方向</param>
        /// <param name="iVertical">修改图片方向选项</param>
        /// <param name="bCompress">是否对图片进行压缩 如果存在压缩就拓展成指定pdf格式即A4大小 不改变长宽比</param>
        public static int image_2_pdf(ref List<string> lstImagePath, ref string strExportPath, bool bVertical, int iVertical, bool bCompress)
        {
            //新建空pdf
            Aspose.Pdf.Document doc = new Aspose.Pdf.Document();
            string ZoomDirePath = "";

            if (bCompress)
            {
                // Resized copies go into a folder under the user's Personal folder, named after
                // the first image's file name without its extension.
                ZoomDirePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "izpdfconvert\\Temp\\ZoomDire\\" + Path.GetFileNameWithoutExtension(lstImagePath[0]));
                if (!Directory.Exists(ZoomDirePath))
                {
                    Directory.CreateDirectory(ZoomDirePath);
                }
                string outputPath = string.Empty;
                int iZoomDire = 0;
                List<String> lstTempZoomPic = new List<string>();
                foreach (string strImagePath in lstImagePath)
                {
                    // A running counter in each output name keeps the names distinct when two
                    // inputs share a base name.
                    iZoomDire++;
                    //build zoompic path
                    outputPath = Path.Combine(ZoomDirePath, Path.GetFileNameWithoutExtension(strImagePath) + "_" + iZoomDire + ".jpg");
                    //generaze zoompic
                    utility.ZoomAuto(strImagePath, outputPath, 2048, 2048);
                    lstTempZoomPic.Add(outputPath);
                }
                //list replace
                lstImagePath.Clear();
                // lstImagePath is passed by ref. The caller's original list is emptied, and the
                // caller's variable ends up holding the resized file paths.
                lstImagePath = new List<string>(lstTempZoomPic);
            }

            int i = 0;

            foreach (string path in lstImagePath)
            {
                double llx = 0;
                double lly = 0;
                double urx = 200;
                double ury = 200;
                Stream picStream = null;
                System.Drawing.Image image = null;
                Aspose.Pdf.Page page = doc.Pages.Add();
                // The file is copied into memory and its handle is closed before decoding, so the
                // image on disk is not held open while the page is built.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] picByte = new byte[fs.Length];
                    fs.Read(picByte, 0, picByte.Length);
                    picStream = new MemoryStream(picByte);

                    picStream.Read(picByte, 0, picByte.Length);
                    picStream.Seek(0, SeekOrigin.Begin);
                }
                // The decoded image depends on its source stream while it is in use. That is why
                // picStream is disposed only after the page has been drawn.
                image = System.Drawing.Image.FromStream(picStream, true);

                var stream = new MemoryStream();
                // Each image is re-encoded as JPEG whatever its source format, and this stream is
                // what gets embedded in the PDF.
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                if (!bVertical)//不进行水平化
                {
                    // Without reorientation, the page takes the image's pixel dimensions and the
                    // image fills it from the origin.
                    page.SetPageSize(image.Width, image.Height);
                    urx = image.Width;
                    ury = image.Height;
                }
                else
                {
                    double marginX = 0;
                    double marginY = 0;
                    double pageWidth = 0;
                    double pageHeight = 0;
                    // An iVertical of 0 gives a portrait page. Any other value swaps to landscape
                    // with different margins.
                    if (iVertical == 0) //水平 
                    {
                        marginX = 50;
                        marginY = 80;
                        pageWidth = 597.6;
                        pageHeight = 842.4;
                    }
                    else// 垂直
                    {
                        marginX = 70;
                        marginY = 20;
                        pageWidth = 842.4;
                        pageHeight = 597.6;
                    }
                    page.SetPageSize(pageWidth, pageHeight);
                    // The larger ratio of image size to usable area decides the scale. Portrait
                    // with a 1000x500 image: usable area 497.6x682.4, ratios 2.0096 and 0.7327, so
                    // zoom 2.0096 and the drawn size is 497.6x248.8.
                    double widthZoom = image.Width / (pageWidth - marginX * 2);
                    double heightZoom = image.Height / (pageHeight - marginY * 2);
                    double zoom = widthZoom > heightZoom ? widthZoom : heightZoom;//最大缩放比
                    double zoomedWidth = image.Width / zoom;
                    double zoomedHeight = image.Height / zoom;
                    // When width limits the scale, the image spans the margins horizontally and is
                    // centred vertically. In the example, lly is 296.8 and ury is 545.6, between
                    // llx 50 and urx 547.6.
                    if (widthZoom > heightZoom)//宽度缩放比大。  宽度顶A4 
                    {
                        llx = marginX;
                        lly = (pageHeight - zoomedHeight) / 2;
                        urx = pageWidth - marginX;
                        ury = pageHeight - (pageHeight - zoomedHeight) / 2;
                    }
                    else //高度顶A4 按高度比例
                    {
                        llx = (pageWidth - zoomedWidth) / 2;
                        lly = marginY;
                        urx = pageWidth - (pageWidth - zoomedWidth) / 2;
                        ury = pageHeight - marginY;
                    }
                }

                page.Resources.Images.Add(stream);
                // GSave and GRestore bracket the drawing so the transformation matrix does not
                // affect anything drawn later on the page.
                page.Contents.Add(new Aspose.Pdf.Operators.GSave());
                var rectangle = new Aspose.Pdf.Rectangle(llx, lly, urx, ury);
                // PDF paints an image into a unit square. This matrix scales it to the rectangle's
                // width and height and moves it to the lower-left corner.
                var matrix = new Aspose.Pdf.Matrix(new[] { rectangle.URX - rectangle.LLX, 0, 0, rectangle.URY - rectangle.LLY, rectangle.LLX, rectangle.LLY });
                page.Contents.Add(new Aspose.Pdf.Operators.ConcatenateMatrix(matrix));
                // Aspose.Pdf collections are 1-based, so index Count is the image added just
                // above.
                var ximage = page.Resources.Images[page.Resources.Images.Count];
                page.Contents.Add(new Aspose.Pdf.Operators.Do(ximage.Name));
                page.Contents.Add(new Aspose.Pdf.Operators.GRestore());
                stream.Close();
                stream.Dispose();
                i++;
                if (picStream != null || image != null)
                {
                    picStream.Dispose();
                    image.Dispose();
                }
                // The counter is already incremented, so this check passes on every pass. The
                // document is rewritten after each page, and the last save holds all pages.
                if (i > 0)
                {
                    doc.Save(strExportPath);
                }
            }
            // The method returns 0 after the final save, and any failure surfaces as an exception.
            doc.Dispose();

            return 0;
        }
    }
}
