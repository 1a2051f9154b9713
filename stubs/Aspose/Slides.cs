// Stand-in for the paid Aspose.Slides library: the members that convertservice calls.
// A .pptx is read as a zip of XML parts; a slide carries its paragraphs' text, not its layout.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Aspose.Slides
{
    public enum SlideSizeScaleType { EnsureFit }

    public interface ISlide { }

    internal class Slide : ISlide
    {
        public List<string> Lines { get; } = new List<string>();
    }

    public class SlideCollection : List<ISlide>
    {
        public ISlide AddClone(ISlide sourceSlide)
        {
            // Only the text lines are copied, whereas Aspose.Slides clones the slide's shapes,
            // formatting and layout. A slide not built here fails the cast to Slide.
            var slide = new Slide();
            slide.Lines.AddRange(((Slide)sourceSlide).Lines);
            Add(slide);
            return slide;
        }
    }

    public class SlideSize
    {
        public SizeF Size { get; private set; } = new SizeF(720, 540);

        public void SetSize(float width, float height, SlideSizeScaleType scaleType)
        {
            // The scale type is ignored, whereas in Aspose.Slides EnsureFit also scales the
            // existing shapes to the new size.
            Size = new SizeF(width, height);
        }
    }

    public class Presentation : IDisposable
    {
        private static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace Rels = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>A new presentation with one empty slide.</summary>
        public Presentation()
        {
            Slides.Add(new Slide());
        }

        /// <summary>Reads a .pptx: the slides in presentation.xml's order, each paragraph a line.</summary>
        public Presentation(string file)
        {
            using (var zip = new ZipArchive(new MemoryStream(File.ReadAllBytes(file))))
            {
                XDocument presentation = Read(zip, "ppt/presentation.xml");
                XElement size = presentation.Root.Element(P + "sldSz");
                SlideSize.SetSize((float)((long)size.Attribute("cx") / 12700.0), (float)((long)size.Attribute("cy") / 12700.0), SlideSizeScaleType.EnsureFit);
                var targets = Read(zip, "ppt/_rels/presentation.xml.rels").Root.Elements(Rels + "Relationship")
                    .ToDictionary(rel => (string)rel.Attribute("Id"), rel => (string)rel.Attribute("Target"));
                foreach (XElement id in presentation.Root.Element(P + "sldIdLst")?.Elements(P + "sldId") ?? Enumerable.Empty<XElement>())
                {
                    var slide = new Slide();
                    foreach (XElement paragraph in Read(zip, "ppt/" + targets[(string)id.Attribute(R + "id")].TrimStart('/').Replace("ppt/", "")).Descendants(A + "p"))
                        slide.Lines.Add(string.Concat(paragraph.Descendants(A + "t").Select(text => text.Value)));
                    Slides.Add(slide);
                }
            }
        }

        private static XDocument Read(ZipArchive zip, string part)
        {
            using (Stream stream = zip.GetEntry(part).Open())
                return XDocument.Load(stream);
        }

        public SlideCollection Slides { get; } = new SlideCollection();

        public SlideSize SlideSize { get; } = new SlideSize();

        /// <summary>A page of the slide size per slide, with its lines.</summary>
        public void Save(string fname, Export.SaveFormat format)
        {
            var pages = new TextPages();
            foreach (ISlide slide in Slides)
            {
                pages.NewPage(SlideSize.Size.Width, SlideSize.Size.Height);
                pages[pages.Count - 1].Lines.AddRange(((Slide)slide).Lines);
            }
            pages.Save(fname);
        }

        public void Dispose() { }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Pdf }
}
