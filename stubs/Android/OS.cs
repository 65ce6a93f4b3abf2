// Stand-in for Android.OS (Build, Bundle, Looper, Handler), Android.Runtime and Android.Util.Log
// of Mono.Android. The main looper is the phone's UI thread: whoever runs Looper.Loop() on the
// thread that called Looper.PrepareMainLooper() (Forms.Init prepares it if nobody did) runs every
// posted message, and an exception thrown by one ends Loop() the way it ends an Android app.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object { }

    public sealed class Looper
    {
        [ThreadStatic] static Looper current;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; }

        Looper() { Thread = Thread.CurrentThread; }

        public static Looper MyLooper() => current;

        public static void Prepare()
        {
            if (current != null)
                throw new InvalidOperationException("Only one Looper may be created per thread");
            current = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperContext(current));
        }

        public static void PrepareMainLooper()
        {
            if (MainLooper != null)
                throw new InvalidOperationException("The main Looper has already been prepared.");
            Prepare();
            MainLooper = current;
        }

        /// <summary>Runs the messages of this thread's looper until Quit.</summary>
        public static void Loop()
        {
            var me = current ?? throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            foreach (var action in me.queue.GetConsumingEnumerable())
                action();
        }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public void Quit() => queue.CompleteAdding();

        internal bool Enqueue(Action action)
        {
            try { queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                looper.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper ?? throw new ArgumentNullException(nameof(looper)); }

        public bool Post(Action action) => looper.Enqueue(action);

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
                return Post(action);
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); looper.Enqueue(action); }, null, delayMillis, Timeout.Infinite);
            return true;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // The numeric resource ids live in the Resource classes themselves: there is no library
        // whose ids would have to be merged in.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The log buffer (logcat): lines "D/tag: message" are appended to the file named by the
    /// DRAVEBEX_LOGCAT environment variable; without it they go to the debug trace.
    /// </summary>
    public static class Log
    {
        static readonly object gate = new object();

        static int Write(char level, string tag, string msg)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {msg}";
            var file = Environment.GetEnvironmentVariable("DRAVEBEX_LOGCAT");
            if (string.IsNullOrEmpty(file))
                System.Diagnostics.Debug.WriteLine(line);
            else
                lock (gate)
                    File.AppendAllText(file, line + Environment.NewLine);
            return line.Length;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
    }
}
