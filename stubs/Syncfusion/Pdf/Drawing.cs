// Stand-in for Syncfusion.Drawing of the Syncfusion PDF package (not served here): the colour and point types its callers use.
namespace Syncfusion.Drawing
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(int alpha, int red, int green, int blue)
        {
            return new Color { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue };
        }
    }

    /// <summary>
    /// A point in page units (points), measured from the top left corner.
    /// </summary>
    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>
    /// A size in page units (points).
    /// </summary>
    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }
}
