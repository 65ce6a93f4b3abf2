using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Acr.UserDialogs;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Resources;
using DraveBex.Views.BluetoothLE;
using DraveBex.Views.Controls;
using DraveBex.Views.MatActTool;
using DraveBex.Views.Send;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using DraveBex.Settings;
using DraveBex.ViewModels;
using Xamarin.Forms;
using Xunit;
using static App.Tests.SceneTestShapes;

namespace App.Tests
{
    /// <summary>A send run: the app in Arrange with the simulated cutters on the air, the bytes they received in a log.</summary>
    public abstract class SendRun : AppRun
    {
        protected readonly string log = Path.Combine(Path.GetTempPath(), "dbx-send-bt-" + Guid.NewGuid().ToString("N") + ".log");

        public override void Dispose()
        {
            // The cutters are switched off (their links drop), then the user leaves the send screens.
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_CUTTERS", null);
            _ = CutterSimulation.Air.Cutters;
            if (system != null)
            {
                var bt = ViewModelLocator.Resolve<ISRTBluetoothManager>();
                Until(() => bt.getActiveDevice() == null || bt.getActiveDevice().GetState() != BluetoothState.Connected);
                Thread.Sleep(100);
                Main(() => Application.Current.MainPage.Navigation.PopToRootAsync());
                Until(() => Application.Current.MainPage.Navigation.NavigationStack.Count <= 1);
            }
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_LOG", null);
            File.Delete(log);
            base.Dispose();
        }

        protected string Received => File.Exists(log) ? File.ReadAllText(log) : "";

        protected DraveBex.DroidHost.AndroidSystem system;

        /// <summary>The app in Arrange with a square on the mat, the job's cutter set and the cutters on the air.</summary>
        protected Page Start(string cutters, string machine = "cutter-cameo4", Action<ISettings> settings = null, Action<CutJob> job = null)
        {
            // Paired with the phone before, as a cutter in use is.
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_CUTTERS", string.Join(";", cutters.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(c => c + "|bonded=1")));
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_LOG", log);
            UserDialogs.ConfirmAnswer = true;
            UserDialogs.PromptOk = true;
            UserDialogs.PromptText = null;
            system = LaunchToArrange();
            Main(() =>
            {
                var s = ViewModelLocator.Resolve<ISettings>();
                s.MachineType = machine;
                s.MatSize = null;
                s.MediaSize = null;
                s.LastConnectedCutter = null;
                s.KnownBTDevices = new List<string>();
                s.LastFirmwareVersions = null;
                settings?.Invoke(s);
                // A new phone session: no cutter was connected before.
                ViewModelLocator.Resolve<ISRTBluetoothManager>().SaveLastConnectedDevice(null);
                var cutJob = ViewModelLocator.Resolve<ICutJobManager>().ActiveCutJob;
                cutJob.SetCutter(machine);
                cutJob.SetDefaultMatForCutter();
                cutJob.DiscardMaterialSettingsChanges();
                for (int t = 0; t < 2; t++)
                {
                    cutJob.SetMaterial(t, CutJob.DefaultMaterialID);
                    cutJob.SetAction(t, CutJob.DefaultCutActionID);
                    cutJob.SetTool(t, CutJob.DefaultToolTypeID);
                }
                cutJob.IsAutoCrossCutToggled = false;
                cutJob.IsDesignMirrored = false;
                DraveBex.App.mainscene.Reset();
                DraveBex.App.mainscene.IsMirrored = false;
                DraveBex.App.mainscene.ShowRegMarks = false;
                DraveBex.App.mainscene.Shapes.AddChild(Rect(20, 20, 60, 60));
                job?.Invoke(cutJob);
            });
            return system.Shown.Last();
        }


        /// <summary>Runs on the main thread, also when already there (inside Until).</summary>
        protected static T OnMain<T>(Func<T> f) => System.Threading.Thread.CurrentThread.Name == "main" ? f() : Main(f);

        protected static object Vm(Page page) => OnMain(() => page.BindingContext);

        protected static T Get<T>(object vm, string property) => OnMain(() => Read<T>(vm, property));

        protected static T Read<T>(object vm, string property) => (T)vm.GetType().GetProperty(property).GetValue(vm);

        protected static IEnumerable<Element> All(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(All));

        protected T WaitTop<T>() where T : Page
        {
            Until(() => system.Shown.Last() is T);
            return (T)system.Shown.Last();
        }

        /// <summary>Taps the button of the page bound to the view model's command (e.g. "Continue" for ContinueCommand).</summary>
        protected static void Press(Page page, string command) => Main(() =>
        {
            var cmd = Read<ICommand>(page.BindingContext, page.BindingContext.GetType().GetProperty(command + "Command") != null ? command + "Command" : command);
            var button = All(page).OfType<Button>().First(b => b.Command == cmd);
            ((IButtonController)button).SendClicked();
        });

        /// <summary>The cutter screen: waits for the named cutter in the list and picks it.</summary>
        protected object Pick(string name)
        {
            var ble = WaitTop<BluetoothLEView>();
            var vm = Vm(ble);
            Until(() => Cutters(vm).Any(c => Read<string>(c, "Name") == name));
            Main(() => ble.FindByName<CollectionView>("availableMachinesList").SelectedItem = Cutters(vm).First(c => Read<string>(c, "Name") == name));
            return vm;
        }

        protected static List<object> Cutters(object bleVm) => OnMain(() => Read<System.Collections.IEnumerable>(bleVm, "FoundCutters")?.Cast<object>().ToList() ?? new List<object>());

        protected static string T(string key) => Translator.GetString(key);
    }
}
