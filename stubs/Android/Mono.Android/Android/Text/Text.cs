// Stand-in for Android's text (Mono.Android: Android.Text, .Style, Java.Lang.ICharSequence): strings with spans.
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>A readable sequence of chars.</summary>
    public interface ICharSequence
    {
        int Length();
    }
}

namespace Android.Text
{
    /// <summary>Text helpers.</summary>
    public static class TextUtils
    {
        /// <summary>Where an ellipsis goes.</summary>
        public enum TruncateAt
        {
            Start = 0,
            Middle = 1,
            End = 2,
            Marquee = 3
        }
    }

    /// <summary>How a span extends when text is inserted at its ends.</summary>
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34
    }

    /// <summary>A string with style spans over ranges.</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;

        public SpannableString(string text) { this.text = text ?? ""; }

        /// <summary>The spans, with their ranges.</summary>
        public List<(Java.Lang.Object Span, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
            {
                throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            }
            Spans.Add((what, start, end));
        }

        public int Length() => text.Length;

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    /// <summary>Raises text.</summary>
    public class SuperscriptSpan : Java.Lang.Object
    {
    }

    /// <summary>Scales text size.</summary>
    public class RelativeSizeSpan : Java.Lang.Object
    {
        public RelativeSizeSpan(float proportion) { SizeChange = proportion; }

        public float SizeChange { get; }
    }
}

namespace Java.Lang
{
    /// <summary>java.lang.IndexOutOfBoundsException.</summary>
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    /// <summary>java.lang.NullPointerException.</summary>
    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }

        public NullPointerException(string message) : base(message) { }
    }
}
