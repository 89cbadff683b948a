// Stand-in for Android's Java binding (Mono.Android): java.lang.Math, java.util collections helpers, java.util.concurrent's Semaphore and TimeUnit, and java.nio's ByteBuffer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Java.Lang
{
    /// <summary>java.lang.Math.</summary>
    public static class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);

        public static float Max(float a, float b) => System.Math.Max(a, b);

        public static int Min(int a, int b) => System.Math.Min(a, b);

        public static float Min(float a, float b) => System.Math.Min(a, b);

        public static double Abs(double a) => System.Math.Abs(a);
    }
}

namespace Java.Util
{
    /// <summary>Compares two objects.</summary>
    public interface IComparator
    {
        int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
    }

    /// <summary>java.util.Collections.</summary>
    public static class Collections
    {
        /// <summary>The least element by the comparator; throws <see cref="NoSuchElementException"/> when empty.</summary>
        public static Java.Lang.Object Min(IEnumerable coll, IComparator comp) => Pick(coll, comp, -1);

        /// <summary>The greatest element by the comparator; throws <see cref="NoSuchElementException"/> when empty.</summary>
        public static Java.Lang.Object Max(IEnumerable coll, IComparator comp) => Pick(coll, comp, 1);

        private static Java.Lang.Object Pick(IEnumerable coll, IComparator comp, int sign)
        {
            Java.Lang.Object best = null;
            bool any = false;
            foreach (Java.Lang.Object item in coll)
            {
                if (!any || sign * comp.Compare(item, best) > 0)
                {
                    best = item;
                    any = true;
                }
            }
            if (!any)
            {
                throw new NoSuchElementException();
            }
            return best;
        }
    }

    /// <summary>java.util.Arrays.</summary>
    public static class Arrays
    {
        /// <summary>
        /// The list is a resizable copy of the array, unlike java.util.Arrays.asList, whose list
        /// has a fixed size and writes through to the array.
        /// </summary>
        public static IList<T> AsList<T>(params T[] array) => array.ToList();
    }

    /// <summary>java.util.NoSuchElementException.</summary>
    public class NoSuchElementException : Java.Lang.RuntimeException
    {
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>Units of time.</summary>
    public enum TimeUnit
    {
        Nanoseconds,
        Microseconds,
        Milliseconds,
        Seconds
    }

    /// <summary>A counting semaphore.</summary>
    public class Semaphore : Java.Lang.Object
    {
        private readonly SemaphoreSlim semaphore;

        /// <summary>
        /// A negative permit count makes SemaphoreSlim throw ArgumentOutOfRangeException here,
        /// while java.util.concurrent.Semaphore accepts it and grants acquires only after enough
        /// releases.
        /// </summary>
        public Semaphore(int permits) { semaphore = new SemaphoreSlim(permits); }

        public int AvailablePermits() => semaphore.CurrentCount;

        public void Acquire() => semaphore.Wait();

        public bool TryAcquire() => semaphore.Wait(0);

        public bool TryAcquire(long timeout, TimeUnit unit)
        {
            // Microsecond and nanosecond timeouts truncate to whole milliseconds (999 µs gives 0
            // ms, a single poll), where Java waits the full time. A wait longer than int.MaxValue
            // milliseconds makes SemaphoreSlim.Wait throw, while Java accepts any long.
            long ms = unit == TimeUnit.Seconds ? timeout * 1000 : unit == TimeUnit.Milliseconds ? timeout : unit == TimeUnit.Microseconds ? timeout / 1000 : timeout / 1000000;
            return semaphore.Wait(TimeSpan.FromMilliseconds(ms));
        }

        public void Release() => semaphore.Release();
    }
}

namespace Java.Nio
{
    /// <summary>A byte buffer read from its position.</summary>
    public class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] data;
        private int position;

        private ByteBuffer(byte[] data) { this.data = data; }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public int Remaining() => data.Length - position;

        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > Remaining())
            {
                throw new BufferUnderflowException();
            }
            Array.Copy(data, position, dst, 0, dst.Length);
            position += dst.Length;
            return this;
        }
    }

    /// <summary>java.nio.BufferUnderflowException.</summary>
    public class BufferUnderflowException : Java.Lang.RuntimeException
    {
    }
}
