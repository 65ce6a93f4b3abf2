/*
 * Builds each concrete page type under the DraveBex.Views namespaces headlessly, with one theory
 * case per full type name. The app is created once. Before that, the Android head's services are
 * registered by reflection, and an active cut job and an active simulated cutter are set up, so
 * pages that need them can be built. Each test then puts that app back as Application.Current.
 */
using System;
using System.Linq;
using System.Threading;
using BRADETO.XamarinFormsUtils;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    [Collection("Forms")]
    public class PagesTests
    {
        /// <summary>
        /// Static because xUnit makes a new instance for each case, so the setup below runs until
        /// it first succeeds.
        /// </summary>
        private static DraveBex.App app;

        // Every page under Views/, by its full name.
        public static TheoryData<string> Pages()
        {
            var pages = new TheoryData<string>();
            // Only non-abstract Page types whose namespace starts with DraveBex.Views are kept.
            // They are ordered by full name, so the cases keep the same order.
            foreach (var type in typeof(DraveBex.App).Assembly.GetTypes()
                .Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace.StartsWith("DraveBex.Views"))
                .OrderBy(t => t.FullName))
                pages.Add(type.FullName);
            return pages;
        }

        public PagesTests()
        {
            FormsPlatform.Init();
            if (app == null)
            {
                // The Android head's services, registered as its MainActivity does before the app is made.
                var droid = typeof(DraveBex.Droid.MainActivity).Assembly;
                // The Droid implementations are found by name at run time, so the Register
                // overload with two type arguments is closed over them with MakeGenericMethod.
                var register = typeof(DependencyService).GetMethods().Single(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 2);
                register.MakeGenericMethod(typeof(ISRTBluetoothManager), droid.GetType("DraveBex.Droid.BRADETOBluetoothManager")).Invoke(null, null);
                register.MakeGenericMethod(typeof(ICrossPackageInfo), droid.GetType("DraveBex.Droid.CrossPackageInfo")).Invoke(null, null);
                var started = new DraveBex.App("pages-test");
                // The send flow's pages come after the user chose a machine, a material and an action for
                // each tool, and a cutter found on the air.
                var job = ViewModelLocator.Resolve<ICutJobManager>().ActiveCutJob;
                job.SetCutter("cutter-cameo4");
                for (int tool = 0; tool < 2; tool++)
                {
                    job.GetMaterial(tool);
                    job.GetAction(tool);
                }
                Environment.SetEnvironmentVariable("DRAVEBEX_BT_CUTTERS", "CAMEO 4");
                var bt = ViewModelLocator.Resolve<ISRTBluetoothManager>();
                // The scan must start, and a device must appear within 5 s, before it is made the
                // active one.
                Assert.True(bt.tryToStartScan());
                Assert.True(SpinWait.SpinUntil(() => bt.getDevices().Count > 0, 5000));
                Assert.True(bt.setActiveDevice("CAMEO 4"));
                // Stored only after every step and assertion has passed, so a failed setup is
                // tried again by the next case.
                app = started;
            }
            Application.Current = app;
        }

        [Theory]
        [MemberData(nameof(Pages))]
        public void EachPageIsCreatedHeadless(string name)
        {
            // Uses the parameterless constructor; a page that throws while it is built fails its
            // case.
            var page = Activator.CreateInstance(typeof(DraveBex.App).Assembly.GetType(name));
            Assert.IsAssignableFrom<Page>(page);
        }
    }
}
