// Stand-in for the Syncfusion PDF package (not served here): loading a PDF, drawing lines and text on its pages and saving it, handing on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    /// <summary>
    /// A PDF document that can be saved and closed.
    /// </summary>
    public abstract class PdfDocumentBase
    {
        internal PdfSharp.Pdf.PdfDocument Document { get; set; }

        internal abstract IEnumerable<PdfPageBase> AllPages { get; }

        /// <summary>
        /// Writes the document, with everything drawn on its pages, to the stream; the stream stays
        /// open.
        /// </summary>
        public void Save(Stream stream)
        {
            foreach (var page in AllPages)
            {
                page.FinishDrawing();
            }
            Document.Save(stream, false);
        }

        public void Close(bool completely)
        {
            foreach (var page in AllPages)
            {
                page.FinishDrawing();
            }
            Document.Dispose();
        }
    }

    /// <summary>
    /// A page of a document; its graphics draw onto the page's content.
    /// </summary>
    public class PdfPageBase
    {
        private readonly PdfSharp.Pdf.PdfPage page;
        private PdfGraphics graphics;

        internal PdfPageBase(PdfSharp.Pdf.PdfPage page)
        {
            this.page = page;
        }

        public PdfGraphics Graphics => graphics ?? (graphics = new PdfGraphics(XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append)));

        /// <summary>
        /// Ends drawing, so that what was drawn is written into the page's content.
        /// </summary>
        internal void FinishDrawing()
        {
            graphics?.Dispose();
            graphics = null;
        }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    /// <summary>
    /// An existing PDF loaded from a stream, opened for changes.
    /// </summary>
    public class PdfLoadedDocument : PdfDocumentBase
    {
        public PdfLoadedDocument(Stream file)
        {
            Document = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
            var pages = new List<PdfPageBase>();
            foreach (var page in Document.Pages)
            {
                pages.Add(new PdfPageBase(page));
            }
            Pages = new PdfLoadedPageCollection(pages);
        }

        public PdfLoadedPageCollection Pages { get; }

        internal override IEnumerable<PdfPageBase> AllPages => Pages.Items;
    }

    /// <summary>
    /// The pages of a loaded document, by index.
    /// </summary>
    public class PdfLoadedPageCollection
    {
        internal PdfLoadedPageCollection(List<PdfPageBase> items)
        {
            Items = items;
        }

        internal List<PdfPageBase> Items { get; }

        public int Count => Items.Count;

        public PdfPageBase this[int index] => Items[index];
    }
}
