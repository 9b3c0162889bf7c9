// Stand-in for Spire.PDF (not served here): the document and page members the reporting service
// calls, drawing through PDFsharp 6.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        private readonly PdfPageCollection pages;

        public PdfDocument()
        {
            pages = new PdfPageCollection(document);
        }

        public PdfPageCollection Pages
        {
            get { return pages; }
        }

        // Each page's drawing is flushed into its content stream before the file is written.
        public void SaveToFile(string filename)
        {
            foreach (PdfPageBase page in pages)
                page.Canvas.Flush();
            document.Save(filename);
        }

        public void Close()
        {
            document.Dispose();
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPageBase>
    {
        private readonly PdfSharp.Pdf.PdfDocument document;
        private readonly List<PdfPageBase> pages = new List<PdfPageBase>();

        internal PdfPageCollection(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        public int Count
        {
            get { return pages.Count; }
        }

        // Size and margins are in points; the canvas origin is the top left corner inside the margins.
        public PdfPageBase Add(SizeF size, PdfMargins margins)
        {
            PdfSharp.Pdf.PdfPage pdfpage = document.AddPage();
            pdfpage.Width = XUnit.FromPoint(size.Width);
            pdfpage.Height = XUnit.FromPoint(size.Height);
            PdfPageBase page = new PdfPageBase(new PdfCanvas(XGraphics.FromPdfPage(pdfpage), size, margins));
            pages.Add(page);
            return page;
        }

        public IEnumerator<PdfPageBase> GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return pages.GetEnumerator();
        }
    }

    public class PdfPageBase
    {
        private readonly PdfCanvas canvas;

        internal PdfPageBase(PdfCanvas canvas)
        {
            this.canvas = canvas;
        }

        public PdfCanvas Canvas
        {
            get { return canvas; }
        }
    }

    public static class PdfPageSize
    {
        // 210 x 297 mm in points.
        public static readonly SizeF A4 = new SizeF(595f, 842f);
    }
}
