// Stand-in for Xamarin.Essentials.MainThread: there is no UI thread off the device,
// so the main thread is whichever thread holds the captured synchronization context, else the caller.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        static SynchronizationContext context;
        static int mainThreadId = -1;

        /// <summary>Makes the calling thread (and its context, if any) the main thread.</summary>
        public static void SetMainThread()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            context = SynchronizationContext.Current;
        }

        public static bool IsMainThread => mainThreadId < 0 || mainThreadId == Environment.CurrentManagedThreadId;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread || context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() =>
            {
                try { action(); tcs.SetResult(true); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }
    }
}
