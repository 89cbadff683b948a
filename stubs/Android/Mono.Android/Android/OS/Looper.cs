// Stand-in for Android's message loop (Mono.Android: Android.OS.Looper, Handler, HandlerThread): a queue of actions run by one thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The message loop of a thread. The main looper's thread is the app's main (UI) thread; until a
    /// thread loops it, what is posted to it runs at once on the posting thread.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper current;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private Looper() { SynchronizationContext = new LooperSynchronizationContext(this); }

        /// <summary>The main thread's looper.</summary>
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>The thread that loops this looper; null while none does.</summary>
        public Thread Thread { get; internal set; }

        /// <summary>A context that posts to this looper.</summary>
        internal SynchronizationContext SynchronizationContext { get; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        public static Looper MyLooper() => current;

        /// <summary>Gives the calling thread a looper of its own.</summary>
        public static void Prepare() => current ??= new Looper();

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void PrepareMainLooper() => current = MainLooper;

        /// <summary>Runs the calling thread's looper until it quits.</summary>
        public static void Loop()
        {
            var looper = current ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            looper.Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(looper.SynchronizationContext);
            foreach (var action in looper.queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (System.Exception e) when (looper.UncaughtException != null)
                {
                    looper.UncaughtException(e);
                }
            }
        }

        /// <summary>Called with an exception a posted action threw; unset, the exception ends the loop.</summary>
        public Action<System.Exception> UncaughtException { get; set; }

        public void Quit() => queue.CompleteAdding();

        public void QuitSafely() => queue.CompleteAdding();

        /// <summary>Queues the action, or runs it at once while no thread loops this looper.</summary>
        internal void Post(Action action)
        {
            if (queue.IsAddingCompleted)
            {
                return;
            }
            if (Thread == null)
            {
                action();
                return;
            }
            try { queue.Add(action); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Runs the action on the looper's thread and waits for it.</summary>
        internal void Send(Action action)
        {
            if (Thread == null || IsCurrentThread)
            {
                action();
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (System.Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Send(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Posts actions to a looper.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }

        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Looper.Post(action));
            return true;
        }

        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
    }

    /// <summary>
    /// A thread with a looper of its own.
    /// </summary>
    public class HandlerThread : Java.Lang.Object
    {
        private readonly Thread thread;
        private readonly ManualResetEventSlim started = new ManualResetEventSlim();
        private Looper looper;

        public HandlerThread(string name)
        {
            thread = new Thread(() =>
            {
                Looper.Prepare();
                looper = Looper.MyLooper();
                looper.Thread = System.Threading.Thread.CurrentThread;
                started.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = name };
        }

        public void Start() => thread.Start();

        /// <summary>The thread's looper; waits until the thread has started.</summary>
        public Looper Looper
        {
            get
            {
                started.Wait();
                return looper;
            }
        }

        public bool QuitSafely()
        {
            Looper.QuitSafely();
            return true;
        }

        public bool Quit() => QuitSafely();

        public void Join() => thread.Join();
    }
}
