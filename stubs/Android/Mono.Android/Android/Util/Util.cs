// Stand-in for Android's utilities (Mono.Android: Android.Util): display metrics at density 1, dimension conversion, sizes and attribute sets.
namespace Android.Util
{
    /// <summary>The display's size and density.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;

        public float ScaledDensity { get; set; } = 1;

        public int WidthPixels { get; set; } = 360;

        public int HeightPixels { get; set; } = 640;
    }

    /// <summary>Dimension conversion.</summary>
    public static class TypedValue
    {
        /// <summary>The dimension in pixels.</summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * 160 * metrics.Density / 72;
                default: return value;
            }
        }
    }

    /// <summary>Dimension units.</summary>
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    /// <summary>A width and height.</summary>
    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public override bool Equals(object obj) => obj is Size s && s.Width == Width && s.Height == Height;

        public override int GetHashCode() => Width * 31 + Height;

        public override string ToString() => $"{Width}x{Height}";
    }

    /// <summary>The attributes a view is inflated with.</summary>
    public interface IAttributeSet { }
}
