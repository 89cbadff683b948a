// Stand-in for Syncfusion.Pdf.Graphics of the Syncfusion PDF package (not served here): pens, brushes, TrueType fonts and drawing, handing on to PDFsharp.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Font styles; Bold is drawn from the regular face.
    /// </summary>
    [Flags]
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }

    /// <summary>
    /// Draws on a page; coordinates are points from the top left corner, text is placed by its
    /// top left corner.
    /// </summary>
    public class PdfGraphics : IDisposable
    {
        private readonly XGraphics graphics;

        internal PdfGraphics(XGraphics graphics)
        {
            this.graphics = graphics;
        }

        public SizeF Size => new SizeF((float)graphics.PageSize.Width, (float)graphics.PageSize.Height);

        public void DrawLine(PdfPen pen, PointF point1, PointF point2)
        {
            graphics.DrawLine(new XPen(pen.Color.ToXColor(), pen.Width), point1.X, point1.Y, point2.X, point2.Y);
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, float x, float y)
        {
            graphics.DrawString(s, font.Font, brush.Brush, x, y, XStringFormats.TopLeft);
        }

        public void Dispose()
        {
            graphics.Dispose();
        }
    }

    /// <summary>
    /// A line colour and width.
    /// </summary>
    public class PdfPen
    {
        public PdfPen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }
        public float Width { get; set; }
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush Brush { get; }
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        internal override XBrush Brush => new XSolidBrush(Color.ToXColor());
    }

    public abstract class PdfFont
    {
        internal XFont Font { get; set; }

        public float Size { get; protected set; }
    }

    /// <summary>
    /// A TrueType font read from a stream; each instance registers the font data with PDFsharp
    /// under a family name of its own.
    /// </summary>
    public class PdfTrueTypeFont : PdfFont
    {
        private static int fontCount;

        public PdfTrueTypeFont(Stream fontStream, float size) : this(fontStream, size, PdfFontStyle.Regular)
        {
        }

        public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style)
        {
            if (fontStream == null)
                throw new ArgumentNullException(nameof(fontStream));
            byte[] data;
            if (fontStream.CanSeek)
                fontStream.Position = 0;
            using (var memory = new MemoryStream())
            {
                fontStream.CopyTo(memory);
                data = memory.ToArray();
            }
            var family = "PdfTrueTypeFont" + Interlocked.Increment(ref fontCount);
            StreamFontResolver.Register(family, data);
            Size = size;
            Font = new XFont(family, size, (style & PdfFontStyle.Bold) != 0 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }
    }

    /// <summary>
    /// Serves the font data of the TrueType fonts created from streams to PDFsharp.
    /// </summary>
    internal class StreamFontResolver : IFontResolver
    {
        private static readonly ConcurrentDictionary<string, byte[]> fonts = new ConcurrentDictionary<string, byte[]>();

        static StreamFontResolver()
        {
            GlobalFontSettings.FontResolver = new StreamFontResolver();
        }

        internal static void Register(string family, byte[] data)
        {
            fonts[family] = data;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName, bold, italic) : null;
        }

        public byte[] GetFont(string faceName)
        {
            return fonts.TryGetValue(faceName, out var data) ? data : null;
        }
    }

    internal static class ColorExtensions
    {
        internal static XColor ToXColor(this Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
