// Stand-in for Android's Java binding (Mono.Android): java.lang.Class and reflection, mapped onto .NET reflection (a Java name "fooBar" finds the member FooBar or fooBar).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    /// <summary>
    /// The class of a Java object; members are looked up on the .NET type behind it.
    /// </summary>
    public sealed class Class : Object
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private Class(Type type) { Type = type; }

        /// <summary>The .NET type behind the class.</summary>
        public Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);

        /// <summary>
        /// The method of this name taking as many parameters as given; throws
        /// <see cref="NoSuchMethodException"/> when the type has none.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes?.Length ?? 0;
            var method = Type.GetMethods(All).FirstOrDefault(m => Matches(m.Name, name) && m.GetParameters().Length == count);
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }
            return new Reflect.Method(method);
        }

        /// <summary>
        /// The field of this name declared by the class or a base; throws
        /// <see cref="NoSuchFieldException"/> when there is none.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name)
        {
            for (var t = Type; t != null; t = t.BaseType)
            {
                var field = t.GetFields(All | BindingFlags.DeclaredOnly).FirstOrDefault(f => Matches(f.Name, name));
                if (field != null)
                {
                    return new Reflect.Field(field);
                }
            }
            throw new NoSuchFieldException(name);
        }

        private static bool Matches(string dotnetName, string javaName) =>
            dotnetName == javaName || (javaName.Length > 0 && dotnetName == char.ToUpperInvariant(javaName[0]) + javaName.Substring(1));
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>
    /// A method found by <see cref="Class.GetMethod"/>; boxed Java values are unboxed for the call.
    /// </summary>
    public sealed class Method : Java.Lang.Object
    {
        private readonly MethodInfo method;

        internal Method(MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            try
            {
                var result = method.Invoke(receiver, args?.Select(Field.Unbox).ToArray());
                return Field.Box(result);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }
    }

    /// <summary>
    /// A field found by <see cref="Class.GetDeclaredField"/>.
    /// </summary>
    public sealed class Field : Java.Lang.Object
    {
        private readonly FieldInfo field;

        internal Field(FieldInfo field) { this.field = field; }

        public bool Accessible { get; set; }

        public Java.Lang.Object Get(Java.Lang.Object obj) => Box(field.GetValue(obj));

        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => field.SetValue(obj, Unbox(value));

        internal static object Unbox(Java.Lang.Object value) => value switch
        {
            Integer i => i.Value,
            Boolean b => b.Value,
            Java.Lang.String s => s.Value,
            _ => value
        };

        internal static Java.Lang.Object Box(object value) => value switch
        {
            null => null,
            Java.Lang.Object o => o,
            int i => i,
            bool b => b,
            string s => s,
            _ => new Wrapper(value)
        };

        private sealed class Wrapper : Java.Lang.Object
        {
            public Wrapper(object value) { Value = value; }

            public object Value { get; }
        }
    }
}
