using System;
using System.IO;
using System.Linq;
using System.Threading;
using CloudServer;
using DraveBex.DroidHost;
using DraveBex.Views.Intro;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A run of the app from its start as examples/DroidHost makes it; the tests drive its pages from the main thread.
    /// </summary>
    [Collection("Forms")]
    public abstract class AppRun : IDisposable
    {
        private static readonly Lazy<CloudServerHost> cloud = new Lazy<CloudServerHost>(() =>
        {
            var server = CloudServerHost.Start(0, null);
            Environment.SetEnvironmentVariable("DRAVEBEX_CLOUD_URL", server.Url);
            return server;
        });

        private readonly IPlatformServices services;
        private readonly DeviceInfo info;

        protected AppRun()
        {
            FormsPlatform.Init();
            services = Device.PlatformServices;
            info = Device.Info;
        }

        /// <summary>The other tests of the collection run on FormsPlatform's services again.</summary>
        public virtual void Dispose()
        {
            Device.PlatformServices = services;
            Device.Info = info;
            DependencyService.Register<ISystemResourcesProvider, FormsPlatform.SystemResources>();
        }

        /// <summary>The cloud service on a free port of this machine, the app pointed at it.</summary>
        protected static CloudServerHost Cloud => cloud.Value;

        /// <summary>Starts the app (with a file, as a web page opening it does) and waits for its first page after the splash.</summary>
        protected static AndroidSystem Launch(string file = null, string machineType = null)
        {
            var system = new AndroidSystem(TextWriter.Null);
            system.Launch(file, machineType);
            Until(() => system.Shown.Count > 1);
            return system;
        }

        /// <summary>Waits for the app, looking from its main thread; a crash of the app fails at once.</summary>
        protected static void Until(Func<bool> done, int timeout = 20000)
        {
            for (var waited = 0; !AndroidSystem.OnMain(done); waited += 20)
            {
                Assert.True(waited < timeout, "timed out");
                Thread.Sleep(20);
            }
        }

        protected static T Main<T>(Func<T> action) => AndroidSystem.OnMain(action);

        protected static void Main(Action action) => AndroidSystem.OnMain(() => { action(); return true; });

        /// <summary>The page on top of the navigation stack.</summary>
        protected static Page Top => Main(() => Application.Current.MainPage is NavigationPage nav ? nav.CurrentPage : Application.Current.MainPage);

        /// <summary>Taps the named button of an element.</summary>
        protected static void Click(Element root, string name) => Main(() => ((IButtonController)root.FindByName<Button>(name)).SendClicked());

        /// <summary>From the intro, skips to Arrange as a user does.</summary>
        protected static AndroidSystem LaunchToArrange(string file = null, string machineType = null)
        {
            var system = Launch(file, machineType);
            Until(() => system.Shown.Last() is IntroView);
            Click(system.Shown.Last(), "Skip");
            Until(() => system.Shown.Last() is DraveBex.Views.Arrange.ArrangeView);
            return system;
        }
    }
}
