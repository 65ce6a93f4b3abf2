using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.OS;
using DraveBex.Droid;
using Xamarin.Forms;

namespace DraveBex.DroidHost
{
    /// <summary>
    /// The Android system's part: the main thread running the main looper, the app's MainActivity driven
    /// through its life cycle, and the screen, which writes the page shown each time it changes.
    /// </summary>
    public sealed class AndroidSystem
    {
        static Thread mainThread;
        static Exception crash;

        readonly TextWriter screen;
        Application app;
        bool showPosted, resumed;

        public MainActivity Activity { get; private set; }
        public List<Page> Shown { get; } = new List<Page>();

        public AndroidSystem(TextWriter screen) { this.screen = screen; }

        /// <summary>Runs the action on the main thread and waits for it; fails if the app has crashed.</summary>
        public static T OnMain<T>(Func<T> action)
        {
            lock (typeof(AndroidSystem))
            {
                if (mainThread == null)
                {
                    using var ready = new ManualResetEventSlim();
                    mainThread = new Thread(() =>
                    {
                        Looper.PrepareMainLooper();
                        ready.Set();
                        try { Looper.Loop(); }
                        catch (Exception e) { crash = e; Console.Error.WriteLine(e); }
                    }) { IsBackground = true, Name = "main" };
                    mainThread.Start();
                    ready.Wait();
                }
            }
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() => { try { result = action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            while (!done.Wait(50))
                if (!mainThread.IsAlive)
                    throw new InvalidOperationException("The app has crashed.", crash);
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
            return result;
        }

        /// <summary>The app stopped with this exception on its main thread, or null.</summary>
        public static Exception Crash => crash;

        /// <summary>Keeps the process alive until the main looper ends.</summary>
        public static void Wait() => mainThread?.Join();

        /// <summary>
        /// Launches the app: a new MainActivity, created, started and resumed. With a file it is launched as a web
        /// page opens a Studio3 file with it: ACTION_VIEW with the file's address, the cutter named in an extra.
        /// </summary>
        public void Launch(string file = null, string machineType = null) => OnMain(() =>
        {
            Activity = new MainActivity
            {
                Intent = file == null ? new Intent(Intent.ActionMain)
                    : new Intent(Intent.ActionView, Android.Net.Uri.Parse(new Uri(Path.GetFullPath(file)).AbsoluteUri)).PutExtra(MainActivity.ExtraMachineType, machineType)
            };
            Activity.PerformCreate(null);
            app = Application.Current;
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) PostShow(); };
            app.DescendantAdded += (s, e) => PostShow();
            app.DescendantRemoved += (s, e) => PostShow();
            Show();
            Activity.PerformStart();
            Activity.PerformResume();
            return resumed = true;
        });

        /// <summary>The app goes to the background (pause, stop): Forms sends Sleep.</summary>
        public void Pause() => OnMain(() => { if (resumed) { Activity.PerformPause(); Activity.PerformStop(); } return resumed = false; });

        /// <summary>The app comes back to the front (restart, start, resume): Forms sends Resume.</summary>
        public void Resume() => OnMain(() => { if (!resumed) { Activity.PerformRestart(); Activity.PerformResume(); } return resumed = true; });

        /// <summary>The app is closed: paused and stopped if it is in front, then destroyed.</summary>
        public void Quit()
        {
            Pause();
            OnMain(() => { Activity.PerformDestroy(); return true; });
        }

        void PostShow()
        {
            if (showPosted)
                return;
            showPosted = true;
            new Handler(Looper.MainLooper).Post(Show);
        }

        // The page in front: the top of a navigation stack, the detail of a flyout.
        static Page Front(Page page) => page switch
        {
            NavigationPage navigation when navigation.CurrentPage != null => Front(navigation.CurrentPage),
            FlyoutPage flyout when flyout.Detail != null => Front(flyout.Detail),
            _ => page
        };

        void Show()
        {
            showPosted = false;
            var page = app.MainPage == null ? null : Front(app.MainPage);
            if (page == null || (Shown.Count > 0 && Shown[Shown.Count - 1] == page))
                return;
            Shown.Add(page);
            screen.WriteLine(page.GetType().Name);
        }
    }
}
