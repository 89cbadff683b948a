// Stand-in for Android's Java binding (Mono.Android): the base of every bound Java object.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of the bound Java objects; ints, strings and bools convert to it as in the binding.
    /// </summary>
    public class Object : IDisposable
    {
        public virtual void Dispose() { }

        /// <summary>The Java class of this object.</summary>
        public Class Class => Class.FromType(GetType());

        public IntPtr Handle => IntPtr.Zero;

        public static explicit operator int(Object value) => ((Integer)value).Value;

        public static explicit operator bool(Object value) => ((Boolean)value).Value;

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(string value) => new String(value);

        public static implicit operator Object(bool value) => new Boolean(value);
    }

    /// <summary>A boxed Java int.</summary>
    public class Integer : Object
    {
        public Integer(int value) { Value = value; }

        public int Value { get; }

        /// <summary>The class of the primitive int.</summary>
        public static Class Type => Class.FromType(typeof(int));

        public int IntValue() => Value;

        public override string ToString() => Value.ToString();
    }

    /// <summary>A boxed Java string.</summary>
    public class String : Object
    {
        public String(string value) { Value = value; }

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>A boxed Java bool.</summary>
    public class Boolean : Object
    {
        public Boolean(bool value) { Value = value; }

        public bool Value { get; }

        public bool BooleanValue() => Value;

        public override string ToString() => Value ? "true" : "false";
    }
}
