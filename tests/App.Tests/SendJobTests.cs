/*
 * Drives the send flow end to end from Start, which opens Arrange with the given simulated cutters
 * and an optional job and settings set-up. Each test presses buttons and waits for each page to
 * come to the top. Results come from Received, the settings, the active cut job and view-model
 * properties read by reflection. UI access is wrapped in Main so it runs on the main thread.
 * ToPreview, SendFrom and Reopen chain the steps that many cases share.
 */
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
    // The send jobs, run from the start with the simulated cutters on the air; the bytes a cutter received show the result.
    public class SendJobTests : SendRun
    {
        /// <summary>Arrange's Send, then the cut settings' Continue: the action preview as it appears.</summary>
        Page ToPreview(Page arrange)
        {
            Press(arrange, "Send");
            // The settings page must be on top before its Continue is pressed, or the press would
            // go to Arrange.
            var settings = WaitTop<SettingsView>();
            Press(settings, "Continue");
            var preview = WaitTop<ActionPreView>();
            return preview;
        }

        /// <summary>From the preview to the cutter: Connect, pick it if asked, Continue, then the slides' Skip and Send.</summary>
        Page SendFrom(Page preview, string cutter)
        {
            Press(preview, "Connect");
            // Either page may come next: a cutter that is already connected skips the scan page
            // and goes straight to the slides.
            Until(() => system.Shown.Last() is BluetoothLEView || system.Shown.Last() is MakeItView);
            if (system.Shown.Last() is BluetoothLEView ble)
            {
                var vm = Pick(cutter);
                // Continue is clicked only once the picked cutter reports IsConnected.
                Until(() => Get<bool>(vm, "IsConnected"));
                Click(ble, "Continue");
            }
            var make = WaitTop<MakeItView>();
            Press(make, "Skip");
            Press(make, "SendToCutter");
            var working = WaitTop<WorkingView>();
            // Returns on either outcome; callers assert which one it was.
            Until(() => Get<bool>(Vm(working), "IsJobComplete") || Get<bool>(Vm(working), "IsJobFailed"));
            return working;
        }

        /// <summary>Back to Arrange and its Send again: the cut settings opened anew.</summary>
        SettingsView Reopen(Page arrange, SettingsView settings)
        {
            // Pops the top page off the navigation stack.
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Until(() => system.Shown.Last() == arrange);
            Press(arrange, "Send");
            // Comparing with the old instance makes sure the settings page was built anew.
            Until(() => system.Shown.Last() is SettingsView again && again != settings);
            return Main(() => (SettingsView)system.Shown.Last());
        }

        /// <summary>
        /// Counts non-overlapping occurrences from the length lost when they are removed: "abab"
        /// with "ab" gives (4 − 0) / 2 = 2.
        /// </summary>
        static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        [Fact]
        public void ScanListsCuttersWithSignalAndPairedIcons_ConnectsThenAutoConnectsToTheLast_OtherModelAsksToSwitch()
        {
            // Entries are split by ";", and each has a cutter name with options after "|". The two
            // rssi values give one strong and one weak signal.
            var arrange = Start("CAMEO 4|rssi=-45;CAMEO 4 PLUS|rssi=-90");
            var preview = ToPreview(arrange);
            Press(preview, "Connect");
            var vm = Vm(WaitTop<BluetoothLEView>());
            // Waits until both names are listed.
            Until(() => Cutters(vm).Select(c => Read<string>(c, "Name")).Distinct().Count() == 2);
            Pick("CAMEO 4");
            Until(() => Get<bool>(vm, "IsConnected"));
            // Reads one image property, on the main thread, of the listed cutter with that name.
            object Of(string name, string image) => Main(() => Read<object>(Cutters(vm).First(c => Read<string>(c, "Name") == name), image));
            Assert.NotEqual(Of("CAMEO 4", "SignalStrengthImage"), Of("CAMEO 4 PLUS", "SignalStrengthImage"));
            Assert.NotEqual(Of("CAMEO 4", "BluetoothConnectionImage"), Of("CAMEO 4 PLUS", "BluetoothConnectionImage"));
            // Connecting stores this cutter's name as the last connected one.
            Assert.Equal("CAMEO 4", Main(() => ViewModelLocator.Resolve<ISettings>().LastConnectedCutter));

            // The cutter restarts with another setting (off the air, then on again at its address): a new scan lists each cutter once.
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_CUTTERS", Environment.GetEnvironmentVariable("DRAVEBEX_BT_CUTTERS").Replace("rssi=-45", "rssi=-50"));
            // A snapshot of the listed items, so the wait below can tell a newly listed item from
            // an old one.
            var listed = Cutters(vm);
            Main(() => ((IButtonController)All(system.Shown.Last()).OfType<Button>().First(b => b.Text == T("RescanDevices"))).SendClicked());
            Until(() => Cutters(vm).Any(c => Read<string>(c, "Name") == "CAMEO 4 PLUS" && !listed.Contains(c)));
            // Still two after the rescan: the restarted cutter is not listed twice.
            Assert.Equal(2, Cutters(vm).Count);

            // Another model asks to switch, naming it; Cancel keeps the job's cutter.
            UserDialogs.ConfirmAnswer = false;
            // ConfirmAnswer is false, so the switch dialog is answered with Cancel.
            Pick("CAMEO 4 PLUS");
            // The dialog text must start with the mismatch message formatted with the picked
            // model's name.
            Until(() => UserDialogs.Shown.LastOrDefault()?.StartsWith(string.Format(T("MachineTypeMismatchMessage"), "CAMEO 4 PLUS")) == true);
            Assert.Equal("cutter-cameo4", Main(() => ViewModelLocator.Resolve<ICutJobManager>().ActiveCutJob.GetCutter.CutterSpecID));
            UserDialogs.ConfirmAnswer = true;

            // Back at the preview, Connect goes straight to the slides of the last cutter.
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Until(() => system.Shown.Last() is ActionPreView);
            // The last connected cutter still matches the job, so Connect skips the scan page.
            Press(system.Shown.Last(), "Connect");
            WaitTop<MakeItView>();
        }

        [Fact]
        public void CutterAdvertisingWhileTheScreenIsBusyIsListedOnce()
        {
            Press(ToPreview(Start("CAMEO 4")), "Connect");
            var ble = WaitTop<BluetoothLEView>();
            // The screen is busy for a second as a rescan starts; the cutter's adverts meanwhile are for one device.
            Main(() => { ((IButtonController)All(ble).OfType<Button>().First(b => b.Text == T("RescanDevices"))).SendClicked(); Thread.Sleep(1200); });
            // After that, the manager holds exactly one device.
            Assert.Single(Main(() => ViewModelLocator.Resolve<ISRTBluetoothManager>().getDevices().ToList()));
        }

        [Fact]
        public void AnotherModelSwitchedToGoesBackToArrangeWithTheJobOnIt()
        {
            var arrange = Start("CAMEO 4 PLUS");
            Press(ToPreview(arrange), "Connect");
            // ConfirmAnswer is left true, so picking the other model accepts the switch.
            Pick("CAMEO 4 PLUS");
            // A stack of one page means the app went back to its root, Arrange.
            Until(() => Application.Current.MainPage.Navigation.NavigationStack.Count == 1);
            Assert.Equal("cutter-cameo4plus", Main(() => ViewModelLocator.Resolve<ICutJobManager>().ActiveCutJob.GetCutter.CutterSpecID));
            Assert.Equal("cutter-cameo4plus", Main(() => ViewModelLocator.Resolve<ISettings>().MachineType));
        }

        [Fact]
        public void FirmwareUpdateNeededIsStreamedWithProgressAndTheVersionsNoted()
        {
            // With fw=1.00, connecting leads to the update page that the lines below wait for.
            var arrange = Start("CAMEO 4|fw=1.00");
            Press(ToPreview(arrange), "Connect");
            var vm = Pick("CAMEO 4");
            var update = WaitTop<FirmwareUpdateView>();
            Until(() => Get<bool>(Vm(update), "IsCompleted"));
            // Progress must end at exactly 1.0.
            Assert.Equal(1.0, Get<double>(Vm(update), "Progress"));
            Assert.Equal(T("UpdateFirmwareSuccessMessage"), Get<string>(Vm(update), "CompletionMessage"));
            Until(() => system.Shown.Last() is BluetoothLEView);
            // Besides the progress, the received bytes must include this escape sequence.
            Assert.True(Received.Contains("\u001b\u0012"));
            // The cutter restarts with the new firmware; the versions are noted, so no check is due on the next connect.
            Assert.NotNull(Main(() => ViewModelLocator.Resolve<ISettings>().LastFirmwareVersions));
            // Clearing the selection lets the next Pick select the same cutter again.
            Main(() => ((BluetoothLEView)system.Shown.Last()).FindByName<CollectionView>("availableMachinesList").SelectedItem = null);
            Pick("CAMEO 4");
            // Connects with no further update page, since the versions were noted.
            Until(() => Get<bool>(vm, "IsConnected"));
        }

        [Fact]
        public void CancelMidUpdateSendsTheCancelAndGoesBackWithTheVersionsNotNoted()
        {
            var arrange = Start("CAMEO 4|fw=1.00|flash=3000");
            Press(ToPreview(arrange), "Connect");
            Pick("CAMEO 4");
            var update = WaitTop<FirmwareUpdateView>();
            // The cutter is storing the first packet of the firmware when Cancel is confirmed.
            Until(() => Received.Contains("S0060000"));
            // Pressed only after that packet was seen, so the cancel falls in the middle of the
            // update.
            Press(update, "Cancel");
            Until(() => system.Shown.Last() is BluetoothLEView);
            Assert.Contains("\u001b\u0013", Received);
            Assert.False(Get<bool>(Vm(update), "IsCompleted"));
            // Nothing is noted, so unlike the finished update, the next connect is due a check.
            Assert.Null(Main(() => ViewModelLocator.Resolve<ISettings>().LastFirmwareVersions));
        }

        [Fact]
        public void MaterialActionToolChosenSettingsModifiedWithinLimitsSavedAsCustomMaterialAndMirror()
        {
            var arrange = Start("CAMEO 4");
            Press(arrange, "Send");
            var settings = WaitTop<SettingsView>();
            // Of the carriage 1 buttons, the one whose text is the current material name opens the
            // material page.
            Main(() => ((IButtonController)All(settings).OfType<Button>().First(b => b.ClassId == "Carriage1" && b.Text == Get<string>(settings.BindingContext, "MaterialCarriage1"))).SendClicked());
            var mat = WaitTop<MatView>();
            var matVm = Vm(mat);
            // SearchText is set by reflection, then the search command filters MaterialList.
            Main(() => { matVm.GetType().GetProperty("SearchText").SetValue(matVm, "balsa"); Read<ICommand>(matVm, "SearchMaterialsCommand").Execute(null); });
            var balsa = Get<System.Collections.IList>(matVm, "MaterialList").Cast<object>().First(m => Read<string>(m, "Id") == "v4_media_balsa_wood");
            // A long press on the item that the list shows (as the platform's gesture effect reports it) toggles the favourite.
            bool favourite = Main(() => ViewModelLocator.Resolve<ISettings>().IsMaterialFavorite("v4_media_balsa_wood"));
            // Finds the list item view whose BindingContext is the balsa entry and raises a long
            // press through its MultiGestureEffect.
            Main(() => { var item = ((IElementController)mat.FindByName<CollectionView>("materialList")).LogicalChildren.OfType<View>().Single(v => v.BindingContext == balsa); item.Effects.OfType<BRADETO.XamarinFormsUtils.Effects.MultiGestureEffect>().Single().SendLongPressed(item); });
            Assert.Equal(!favourite, Main(() => ViewModelLocator.Resolve<ISettings>().IsMaterialFavorite("v4_media_balsa_wood")));
            // Clears the search first, so the favourites filter is not narrowed by it.
            Main(() => { matVm.GetType().GetProperty("SearchText").SetValue(matVm, ""); matVm.GetType().GetProperty("SelectedFilter").SetValue(matVm, "favorites"); Read<ICommand>(matVm, "SelectedFilterChangedCommand").Execute(null); });
            // Balsa is listed under favourites exactly when it is now a favourite.
            Assert.Equal(!favourite, Get<System.Collections.IList>(matVm, "MaterialList").Cast<object>().Any(m => Read<string>(m, "Id") == "v4_media_balsa_wood"));
            Main(() => mat.FindByName<CollectionView>("materialList").SelectedItem = balsa);
            // Selecting a material is what enables Continue.
            Assert.True(Main(() => mat.FindByName<Button>("Continue").IsEnabled));
            Press(mat, "Continue");
            var act = WaitTop<ActView>();
            // The first cut action and, below, the first tool type are enough to finish the
            // choice.
            Main(() => act.FindByName<CollectionView>("ActionList").SelectedItem = Read<System.Collections.IEnumerable>(act.BindingContext, "CutActions").Cast<object>().First());
            Click(act, "Continue");
            var tool = WaitTop<ToolView>();
            Main(() => tool.FindByName<CollectionView>("ToolList").SelectedItem = Read<System.Collections.IEnumerable>(tool.BindingContext, "ToolTypes").Cast<object>().First());
            Assert.True(Main(() => tool.FindByName<Button>("Continue").IsEnabled));
            Click(tool, "Continue");
            Until(() => system.Shown.Last() == settings || Top == settings);
            // Tool index 0 of the job now has balsa.
            Assert.Equal("v4_media_balsa_wood", Main(() => ViewModelLocator.Resolve<ICutJobManager>().ActiveCutJob.GetMaterial(0).Id));

            // Modify: force and passes above their limits are kept at the limits; saved under a name.
            Press(settings, "TestSettings");
            var modify = WaitTop<ModifySettingsView>();
            // Steppers are taken by position: the asserts show 0 as force, 3 as passes and 1 as
            // speed. 50 is held at 33, 12 at 10, and 0 at 1.
            Main(() => { var st = All(modify).OfType<Stepper>().ToList(); st[0].Value = 50; st[3].Value = 12; st[1].Value = 0; });
            Assert.Equal(33f, Get<float>(Vm(modify), "Force1"));
            Assert.Equal(10, Get<int>(Vm(modify), "NthPass1"));
            Assert.Equal(1f, Get<float>(Vm(modify), "Speed1"));
            // A random suffix keeps the name unique, so the file check below cannot match an
            // earlier save.
            UserDialogs.PromptText = "My balsa " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The first switch on the page is the one checked again later as IPT.
            Main(() => All(modify).OfType<Switch>().First().IsToggled = true);
            // Saving asks for a name, and the prompt answers with PromptText.
            Main(() => ((IButtonController)All(modify).OfType<Button>().First(b => b.Text == T("SaveNewSettings"))).SendClicked());
            Assert.Equal(UserDialogs.PromptText, Get<string>(Vm(modify), "MaterialName1"));
            Assert.Contains(UserDialogs.PromptText, File.ReadAllText(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "user_materials.json")));
            var saved = UserDialogs.PromptText;
            // Cleared so that later prompts get no name.
            UserDialogs.PromptText = null;

            // The custom material is found again under the custom filter.
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Until(() => system.Shown.Last() is SettingsView);
            Main(() => ((IButtonController)All(settings).OfType<Button>().First(b => b.ClassId == "Carriage1" && b.Text == Get<string>(settings.BindingContext, "MaterialCarriage1"))).SendClicked());
            mat = WaitTop<MatView>();
            // The custom filter is expected to list the material just saved.
            Main(() => { mat.BindingContext.GetType().GetProperty("SelectedFilter").SetValue(mat.BindingContext, "custom"); Read<ICommand>(mat.BindingContext, "SelectedFilterChangedCommand").Execute(null); });
            Assert.Contains(Get<System.Collections.IList>(mat.BindingContext, "MaterialList").Cast<object>(), m => Read<string>(m, "Name") == saved);
            Main(() => Application.Current.MainPage.Navigation.PopAsync());

            // It was saved with IPT on: its settings open again with the switch on.
            Until(() => system.Shown.Last() is SettingsView);
            Press(settings, "TestSettings");
            // Must be a new instance, not the modify page from before.
            Until(() => system.Shown.Last() is ModifySettingsView again && again != modify);
            Assert.True(Main(() => All(system.Shown.Last()).OfType<Switch>().First().IsToggled));
            Main(() => Application.Current.MainPage.Navigation.PopAsync());

            // Mirror flips the design in the job; Arrange, when it appears again, shows it unmirrored, and so do the settings opened from it.
            Until(() => system.Shown.Last() is SettingsView);
            // Toggling the switch sets IsMirrored on the shared scene right away.
            Main(() => settings.FindByName<Switch>("mirrorSwitch").IsToggled = true);
            Assert.True(Main(() => DraveBex.App.mainscene.IsMirrored));
            settings = Reopen(arrange, settings);
            // Both must be false: neither the switch nor the scene stays mirrored.
            Assert.False(Main(() => settings.FindByName<Switch>("mirrorSwitch").IsToggled || DraveBex.App.mainscene.IsMirrored));
        }

        [Fact]
        public void TestCutSendsTheTestBoxAndArrowsNudgeAndStop()
        {
            var arrange = Start("CAMEO 4");
            Press(arrange, "Send");
            Press(WaitTop<SettingsView>(), "TestSettings");
            // Connect on the modify page leads to the scan page.
            Press(WaitTop<ModifySettingsView>(), "Connect");
            var vm = Pick("CAMEO 4");
            Until(() => Get<bool>(vm, "IsConnected"));
            Click(system.Shown.Last(), "Continue");
            Press(WaitTop<TestSettingsView>(), "Continue");
            var arrows = WaitTop<TestSettingsArrowsView>();
            // Press and then release on the left arrow, as a short tap.
            Main(() => { var left = All(arrows).OfType<ImageButton>().First(b => b.ClassId == "left"); ((IButtonController)left).SendPressed(); ((IButtonController)left).SendReleased(); });
            // Waits until the nudge sequence has been sent and the last bytes are the stop
            // sequence, so the release is what ended the motion.
            Until(() => Received.Contains("\u001b\u0000\u0008") && Received.EndsWith("\u001b\u0000\u0000"));
            Press(arrows, "Continue");
            WaitTop<WorkingTestView>();
            // The 10 mm square of the test box, after the blade settings.
            Until(() => Received.Contains("M0,0\u0003"));
            // The search starts at the blade settings, so the match belongs to the test box and
            // not to earlier bytes.
            Assert.True(Received.Substring(Received.IndexOf("TF3,1")).Contains("D580,330\u0003"));

            // The result page: the test is counted; troubleshooting help, on to the preview, back to the settings.
            var result = (WorkingTestView)system.Shown.Last();
            Until(() => Get<bool>(Vm(result), "IsJobComplete"));
            // Analytics counts exactly one test.
            Assert.Equal(1, Main(() => ViewModelLocator.Resolve<ICutJobManager>().Analytics.Test));
            Press(result, "Troubleshoot");
            // The troubleshooting help opens in the browser.
            Assert.EndsWith("machine-cutting-issues", Xamarin.Essentials.Browser.Opened.Last().ToString());
            Press(result, "Make");
            // Make leads to the preview; popping it returns to the result page for its last
            // button.
            WaitTop<ActionPreView>();
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Press(result, "ReturnToSettings");
            Until(() => Application.Current.MainPage.Navigation.NavigationStack.Last() is SettingsView);
        }

        [Fact]
        public void TestCutSentWhileTheCutterRestartsLeavesNothingForTheNextJob()
        {
            Press(Start("CAMEO 4"), "Send");
            Press(WaitTop<SettingsView>(), "TestSettings");
            Press(WaitTop<ModifySettingsView>(), "Connect");
            var vm = Pick("CAMEO 4");
            Until(() => Get<bool>(vm, "IsConnected"));
            Click(system.Shown.Last(), "Continue");
            Press(WaitTop<TestSettingsView>(), "Continue");
            var arrows = WaitTop<TestSettingsArrowsView>();
            // The cutter restarts (its link drops) before the test cut goes out, so none of it is written.
            Environment.SetEnvironmentVariable("DRAVEBEX_BT_CUTTERS", Environment.GetEnvironmentVariable("DRAVEBEX_BT_CUTTERS") + "|rssi=-50");
            _ = CutterSimulation.Air.Cutters;
            // Waits until the active device reports Disconnected, so the test cut is sent with no
            // link.
            Until(() => ViewModelLocator.Resolve<ISRTBluetoothManager>().getActiveDevice().GetState() == BluetoothState.Disconnected);
            // Marks how much had arrived, so the check at the end looks only at bytes after this
            // point.
            var sent = Received.Length;
            Press(arrows, "Continue");
            var result = WaitTop<WorkingTestView>();
            Until(() => Get<bool>(Vm(result), "IsJobComplete"));
            Press(result, "Make");
            // Connected again, the job carries no part of the test box.
            SendFrom(WaitTop<ActionPreView>(), "CAMEO 4");
            // Even after SendFrom reconnects and sends a job, no part of the test box follows the
            // mark.
            Assert.DoesNotContain("D580,330\u0003", Received.Substring(sent));
        }

        [Fact]
        public void AutoCrossCutFeedLengthAndForceReachTheJob()
        {
            // The job gets no mat, a material and the auto-adjust tool; with these, the auto cross
            // cut option must show, as the next assert checks.
            var arrange = Start("CAMEO 5", "cutter-cameo5", job: j => { j.CuttingMat.SetMatByName("matType_None"); j.SetMaterial(0, "v4_media_VinylWood"); j.SetTool(0, "tooltype-autoadjust"); });
            Press(arrange, "Send");
            var settings = WaitTop<SettingsView>();
            Assert.True(Get<bool>(Vm(settings), "IsAutoCrossCutVisible"));
            // The auto cross cut switch is the first switch on the page that is not the mirror
            // switch.
            Switch Acc() => All(settings).OfType<Switch>().First(s => s != settings.FindByName<Switch>("mirrorSwitch"));
            Main(() => Acc().IsToggled = true);
            // Opened again from Arrange, the settings show it on.
            settings = Reopen(arrange, settings);
            Assert.True(Main(() => Acc().IsToggled));
            Press(settings, "Continue");
            var acc = WaitTop<AutoCrossCutView>();
            // The asserts below expect 150.4 to reach the job as 150, and the force 23 to appear
            // twice.
            Main(() => { acc.FindByName<Slider>("AutoCrossCutSlider").Value = 150.4; acc.FindByName<Slider>("AutoCrossCutForce").Value = 23; });
            Press(acc, "Continue");
            var preview = WaitTop<ActionPreView>();
            SendFrom(preview, "CAMEO 5");
            Assert.Contains("ACT1,150,", Received);
            Assert.True(Received.Contains(",23,23\u0003"));
        }

        [Fact]
        public void ActionPreviewSetsCutEdgeCutAndDontCutPerShapeAndTool2()
        {
            // Adds a shape at 100–150 beside what Start already put in the scene.
            var arrange = Start("CAMEO 4", job: j => DraveBex.App.mainscene.Shapes.AddChild(Rect(100, 100, 150, 150)));
            var preview = ToPreview(arrange);
            var canvas = Main(() => preview.FindByName<SceneView>("CanvasView"));
            // Touch the second shape: tool 2, cut; then the first: don't cut.
            SKPoint At(float x, float y) => Main(() => { canvas.TouchActPreview(new SKTouchEventArgs(99, SKTouchAction.Cancelled, SKPoint.Empty, false), out var o); canvas.TouchActPreview(new SKTouchEventArgs(99, SKTouchAction.Cancelled, new SKPoint(100, 0), false), out var p); var k = 100 / (p.X - o.X); return new SKPoint((x - o.X) * k, (y - o.Y) * k); });
            // Press and release at the same point, with InContact true, as a tap.
            void Tap(SKPoint p) => Main(() => { var c = (ISKCanvasViewController)canvas; c.OnTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, p, true)); c.OnTouch(new SKTouchEventArgs(1, SKTouchAction.Released, p, true)); });
            // Tapping the tool 2 box picks tool 2 before the shapes are set.
            Main(() => { var tool2 = preview.FindByName<Grid>("tool2_boxView"); ((TapGestureRecognizer)tool2.GestureRecognizers[0]).SendTapped(tool2); });
            Tap(At(125, 125));
            Main(() => ((IButtonController)All(preview).OfType<Button>().First(b => b.Text == T("cut"))).SendClicked());
            Tap(At(40, 40));
            Main(() => ((IButtonController)All(preview).OfType<Button>().First(b => b.Text == T("dontcut"))).SendClicked());
            Assert.False(Main(() => DraveBex.App.mainscene.HasAnyCutData(0)));
            // Index 0 has no cut data and index 1 has some: the first shape is not cut, and the
            // second is on tool 2.
            Assert.True(Main(() => DraveBex.App.mainscene.HasAnyCutData(1)));
            SendFrom(preview, "CAMEO 4");
            Assert.False(Received.Contains("\u0003J1\u0003"));
            // The sent data has "J2" between terminators and never "J1", matching cut data on the
            // second tool only.
            Assert.True(Received.Contains("\u0003J2\u0003"));
        }

        [Fact]
        public void SendsHeaderBladeEveryPassOfTheShapesAndFooter_ThenTheResultPage()
        {
            // Successes starts at 0, so the count checked at the end is this job's.
            var arrange = Start("CAMEO 4", settings: s => s.Successes = 0, job: j => DraveBex.App.mainscene.Shapes.AddChild(Rect(100, 100, 150, 150)));
            Press(arrange, "Send");
            var settings = WaitTop<SettingsView>();
            Press(settings, "TestSettings");
            var modify = WaitTop<ModifySettingsView>();
            // The fourth stepper is the pass count, set to 2.
            Main(() => All(modify).OfType<Stepper>().ElementAt(3).Value = 2);
            Press(modify, "Continue");
            var preview = WaitTop<ActionPreView>();
            var working = SendFrom(preview, "CAMEO 4");
            Assert.True(Get<bool>(Vm(working), "IsJobComplete"));
            var gpgl = Received;
            // The header, the blade settings and the footer are found by their text; the footer is
            // the last match.
            int header = gpgl.IndexOf("TG1\u0003FN0\u0003TB50,0\u0003!5,1\u0003"), blade = gpgl.IndexOf("TF3,1\u0003"), footer = gpgl.LastIndexOf("L0\u0003\\0,0\u0003FN0\u0003TB50,0\u0003");
            // header > 0 also fails a missing header, which would give −1.
            Assert.True(header > 0 && blade > header && footer > blade);
            // Two shapes, two passes: each shape's data twice, all passes in order.
            var data = gpgl.Substring(blade, footer - blade);
            Assert.Equal(2, Count(data, "M400,400\u0003"));
            Assert.Equal(2, Count(data, "M2000,2000\u0003"));
            // The new shape's first data comes before the other shape's last, so the passes are
            // not all of one shape before the other.
            Assert.True(data.IndexOf("M2000,2000") < data.LastIndexOf("M400,400"));

            // The result page asks whether the cut came out well; the yes is counted toward the review request.
            Until(() => ViewModelLocator.Resolve<ISettings>().Successes == 1);
            Assert.Contains(Xamarin.Forms.Platform.Android.Dialogs.Shown, d => d?.StartsWith(T("JobCompletedPromptTitle")) == true);
        }

        [Fact]
        public void CancelMidJobStopsSendingAndGoesBackToThePreview()
        {
            // Forty narrow bars, the last at x 187–189, and ten passes below keep the job sending
            // long enough to cancel it.
            var arrange = Start("CAMEO 4", job: j => { for (int i = 0; i < 40; i++) DraveBex.App.mainscene.Shapes.AddChild(Rect(70 + i * 3, 70, 72 + i * 3, 200)); });
            Press(arrange, "Send");
            Press(WaitTop<SettingsView>(), "TestSettings");
            var modify = WaitTop<ModifySettingsView>();
            Main(() => All(modify).OfType<Stepper>().ElementAt(3).Value = 10);
            Press(modify, "Continue");
            var preview = WaitTop<ActionPreView>();
            Press(preview, "Connect");
            var vm = Pick("CAMEO 4");
            Until(() => Get<bool>(vm, "IsConnected"));
            Click(system.Shown.Last(), "Continue");
            var make = WaitTop<MakeItView>();
            Press(make, "Skip");
            Press(make, "SendToCutter");
            var working = WaitTop<WorkingView>();
            // Any "D" means shape data is on its way, so the cancel falls mid-job.
            Until(() => Received.Contains("D"));
            Main(() => Read<ICommand>(working.BindingContext, "CancelCommand").Execute("Accept"));
            WaitTop<ActionPreView>();
            var gpgl = Received;
            Assert.True(gpgl.Contains("\u001b\u0009"));
            // The footer begins with "L0", as in the footer search of the send test; none was
            // sent.
            Assert.False(gpgl.Contains("L0\u0003"));
        }

        [Fact]
        public void LoadingSlidesPerCutterFamilyDetectTheToolsTheCutterAnswers()
        {
            // The tools option sets what the simulated cutter answers when asked about its tools.
            var arrange = Start("CAMEO 4|tools=2,7");
            var preview = ToPreview(arrange);
            Press(preview, "Connect");
            var vm = Pick("CAMEO 4");
            // Also waits for IsBusy to clear, so Continue is not pressed mid-connect.
            Until(() => Get<bool>(vm, "IsConnected") && !Get<bool>(vm, "IsBusy"));
            Click(system.Shown.Last(), "Continue");
            var make = WaitTop<MakeItView>();
            var slides = Get<System.Collections.IList>(Vm(make), "Slides").Cast<object>().Select(x => x.ToString()).ToList();
            int load = slides.FindIndex(x => x.ToLower().Contains("loadtools"));
            Assert.True(load >= 0);
            // The slides must end with "Make".
            Assert.Equal("Make", slides.Last());
            // On the tool slide the cutter is asked which tools it holds.
            Main(() => make.FindByName<CarouselView>("carousel").Position = load);
            var tools = Get<object>(Vm(make), "LoadToolsContext");
            // Waits until tool 1 is detected from the cutter's answer.
            Until(() => Get<object>(tools, "CurrentTool1DetectionStatus").ToString() == "ToolDetected");
            Assert.True(Received.Contains("TK\u0003"));
        }

        [Fact]
        public void PrintThenCutPrintsThePageWithMarksThenTheCutRegistersThem()
        {
            // A fresh temporary folder for each run, so the single-PDF check counts only this
            // print.
            var printer = Path.Combine(Path.GetTempPath(), "dbx-send-print-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DRAVEBEX_PRINT_DIR", printer);
            var arrange = Start("CAMEO 4");
            // A phone set to a language that writes decimals with a comma.
            var culture = Main(() => Thread.CurrentThread.CurrentCulture);
            Main(() => Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE"));
            Main(() => DraveBex.App.mainscene.ShowRegMarks = true);
            Press(arrange, "Send");
            Press(WaitTop<PrintInfoView>(), "Print");
            var printing = WaitTop<PrintingView>();
            // Printing writes exactly one PDF into that folder.
            Until(() => Directory.Exists(printer) && Directory.GetFiles(printer, "*.pdf").Length == 1);
            // A PDF file begins with "%PDF".
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(printer, "*.pdf")[0]).Substring(0, 4));
            Press(printing, "Continue");
            Press(WaitTop<SettingsView>(), "Continue");
            var preview = WaitTop<ActionPreView>();
            var working = SendFrom(preview, "CAMEO 4");
            Assert.True(Get<bool>(Vm(working), "IsJobComplete"));
            var gpgl = Received;
            // Under de-DE the number is still written with a dot, so the cut data does not follow
            // the phone's culture.
            Assert.True(gpgl.Contains(",117.6,117.6\u0003"));
            // "TB123," must come before the first "M", and "TB0" must appear.
            Assert.True(gpgl.IndexOf("TB123,") < gpgl.IndexOf("M") && gpgl.Contains("TB0\u0003"));
            Main(() => DraveBex.App.mainscene.ShowRegMarks = false);
            Main(() => Thread.CurrentThread.CurrentCulture = culture);
            Environment.SetEnvironmentVariable("DRAVEBEX_PRINT_DIR", null);
            Directory.Delete(printer, true);
        }

        [Fact]
        public void NoCutterOnTheAirShowsItsMessageWhenTheScanEnds()
        {
            // The number of dialogs so far, so the wait below checks only new ones.
            var shown = UserDialogs.Shown.Count;
            Press(ToPreview(Start("")), "Connect");
            WaitTop<BluetoothLEView>();
            // The scan stops by itself after 10 s.
            Until(() => UserDialogs.Shown.Skip(shown).Contains(T("NoBTdevicesMessage")), 15000);
        }
    }
}
