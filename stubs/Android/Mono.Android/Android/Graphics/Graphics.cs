// Stand-in for Android's graphics (Mono.Android: Android.Graphics, .Drawables): colours, rectangles, typefaces, matrices and drawables that keep their values.
using System;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(int r, int g, int b, int a = 255)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);

        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Black => new Color(0, 0, 0);

        public static Color White => new Color(255, 255, 255);

        public static Color Gray => new Color(136, 136, 136);

        public static bool operator ==(Color a, Color b) => a.ToArgb() == b.ToArgb();

        public static bool operator !=(Color a, Color b) => !(a == b);

        public override bool Equals(object obj) => obj is Color c && c == this;

        public override int GetHashCode() => ToArgb();

        public override string ToString() => $"#{ToArgb():X8}";
    }

    /// <summary>An integer rectangle.</summary>
    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>Whether the point lies inside (left and top edges included, right and bottom excluded).</summary>
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    /// <summary>A float rectangle.</summary>
    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float CenterX() => (Left + Right) / 2;

        public float CenterY() => (Top + Bottom) / 2;

        public void Offset(float dx, float dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
        }
    }

    /// <summary>A transformation (plain: records the last operations).</summary>
    public class Matrix : Java.Lang.Object
    {
        public float Rotation { get; private set; }

        public float ScaleX { get; private set; } = 1;

        public float ScaleY { get; private set; } = 1;

        /// <summary>
        /// Always returns true and leaves the matrix as it was in this stub, unlike Android, which
        /// replaces the matrix with a mapping of src onto dst per the fit mode and returns false
        /// when src is empty.
        /// </summary>
        public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf) => true;

        public bool PostRotate(float degrees, float px, float py)
        {
            // Only the angle is summed and the pivot is ignored in this stub, unlike Android,
            // which post-concatenates a rotation about (px, py) to the matrix.
            Rotation += degrees;
            return true;
        }

        public bool PostScale(float sx, float sy, float px, float py)
        {
            // The scale factors are multiplied in and the pivot is ignored in this stub, unlike
            // Android, which scales about (px, py).
            ScaleX *= sx;
            ScaleY *= sy;
            return true;
        }

        /// <summary>How a rectangle is fitted into another.</summary>
        public enum ScaleToFit
        {
            Fill = 0,
            Start = 1,
            Center = 2,
            End = 3
        }
    }

    /// <summary>Drawing settings (plain).</summary>
    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; }

        public Color Color { get; set; }

        public Typeface Typeface { get; private set; }

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
    }

    /// <summary>A font: loaded from the app's assets, with a style.</summary>
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string source, TypefaceStyle style)
        {
            Source = source;
            Style = style;
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        /// <summary>The asset or family the font came from.</summary>
        public string Source { get; }

        public TypefaceStyle Style { get; }

        /// <summary>Reads the font from the assets; throws when the asset is missing.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            using (mgr.Open(path)) { }
            return new Typeface(path, TypefaceStyle.Normal);
        }

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Source ?? Default.Source, style);
    }

    /// <summary>A typeface's style.</summary>
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    /// <summary>A camera or video frame buffer (plain).</summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        /// <summary>
        /// texName is ignored in this stub, unlike Android, which streams images into that OpenGL
        /// ES texture.
        /// </summary>
        public SurfaceTexture(int texName) { }

        public int DefaultBufferWidth { get; private set; }

        public int DefaultBufferHeight { get; private set; }

        public void SetDefaultBufferSize(int width, int height)
        {
            DefaultBufferWidth = width;
            DefaultBufferHeight = height;
        }
    }

    /// <summary>Image formats.</summary>
    public enum ImageFormatType
    {
        Unknown = 0,
        Jpeg = 256,
        Yuv420888 = 35,
        Private = 34
    }

    /// <summary>Pixel formats.</summary>
    public enum Format
    {
        Unknown = 0,
        Translucent = -3,
        Transparent = -2,
        Opaque = -1,
        Rgba8888 = 1
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn.</summary>
    public class Drawable : Java.Lang.Object
    {
    }

    /// <summary>A plain colour.</summary>
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }
    }
}
