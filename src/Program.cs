/*
 * Runs one conversion call from the command line. The first argument picks the call, and the
 * second is a JSON request whose fields go to the matching OtherFormat2Pdf or Pdf2OtherFormat
 * method. That method's integer result is printed. Main checks only the argument count, and Call
 * reads the keys each call needs and passes them by ref.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace convertservice
{
    public static class Program
    {
        /// <summary>
        /// 启动: args[0] 调用名, args[1] JSON请求; 打印调用的返回值
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: convertservice <get_other_page_num|word_2_image|other_format_2_pdf|image_2_pdf|pdf_2_other_format> '<json request>'");
                // Fewer than two arguments print the usage line and exit with 1 before any
                // parsing.
                return 1;
            }
            // Invalid JSON makes JObject.Parse throw, so the process ends on the exception instead
            // of a return code.
            JObject jObj = JObject.Parse(args[1]);
            Console.WriteLine(Call(args[0], jObj));
            return 0;
        }

        private static int Call(string strCall, JObject jObj)
        {
            switch (strCall)
            {
                case "get_other_page_num":
                    {
                        int iImportFormat = (int)jObj["iImportFormat"];
                        string strOtherPath = jObj["p1"].ToString();
                        return OtherFormat2Pdf.get_other_page_num(ref iImportFormat, ref strOtherPath);
                    }
                case "word_2_image":
                    {
                        string strWordPath = jObj["p1"].ToString();
                        string strExportPath = jObj["p2"].ToString();
                        return OtherFormat2Pdf.word_2_image(ref strWordPath, ref strExportPath);
                    }
                case "other_format_2_pdf":
                    return OtherFormat2Pdf.other_format_2_pdf(ref jObj);
                case "image_2_pdf":
                    {
                        List<string> lstImagePath = jObj["p1"].ToObject<List<string>>();
                        string strExportPath = jObj["p2"].ToString();
                        return OtherFormat2Pdf.image_2_pdf(ref lstImagePath, ref strExportPath, (bool)jObj["p3"], (int)jObj["p4"], (bool)jObj["p5"]);
                    }
                case "pdf_2_other_format":
                    return Pdf2OtherFormat.pdf_2_other_format(ref jObj);
                default:
                    // An unknown call name gives -1, which Main prints while still exiting with 0.
                    return -1;
            }
        }
    }
}
