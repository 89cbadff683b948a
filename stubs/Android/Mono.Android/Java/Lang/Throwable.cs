// Stand-in for Android's Java binding (Mono.Android): Java's exceptions, which derive from System.Exception as in the binding.
using System;

namespace Java.Lang
{
    /// <summary>
    /// The base of Java's errors and exceptions.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }

        public Throwable(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// PrintStackTrace here writes the .NET exception text to Console.Error; the binding
        /// instead calls Java's printStackTrace, which prints the Java stack trace.
        /// </summary>
        public virtual void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    /// <summary>java.lang.Exception.</summary>
    public class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }

        public Exception(string message, System.Exception innerException) : base(message, innerException) { }
    }

    /// <summary>java.lang.RuntimeException.</summary>
    public class RuntimeException : Exception
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>java.lang.IllegalArgumentException.</summary>
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }

        public IllegalArgumentException(string message) : base(message) { }
    }

    /// <summary>java.lang.IllegalStateException.</summary>
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }

        public IllegalStateException(string message) : base(message) { }
    }

    /// <summary>java.lang.InterruptedException.</summary>
    public class InterruptedException : Exception
    {
        public InterruptedException() { }

        public InterruptedException(string message) : base(message) { }
    }

    /// <summary>java.lang.NoSuchMethodException.</summary>
    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    /// <summary>java.lang.NoSuchFieldException.</summary>
    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    /// <summary>java.lang.IllegalAccessException.</summary>
    public class IllegalAccessException : Exception
    {
        public IllegalAccessException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>java.io.IOException: what a closed or lost stream throws.</summary>
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }

        public IOException(string message) : base(message) { }

        public IOException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
