using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Arrange;
using DraveBex.Views.Arrange;
using DraveBex.Views.CameraTrace;
using DraveBex.Views.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TalnoZo.Path;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static App.Tests.SceneTestShapes;
using Scene = SceneElements.Scene;

namespace App.Tests
{
    // The Arrange page from the start: touches on its canvas, its toolbars, popups and dialogs.
    public class ArrangeJobTests : AppRun
    {
        ArrangeView page;
        ArrangeViewModel vm;
        SceneView canvas;
        SKPoint origin;
        DraveBex.DroidHost.AndroidSystem system;

        // The page in front, as the screen shows it.
        Page Front => system.Shown.Last();

        static Scene Scene => DraveBex.App.mainscene;
        static ISettings Settings => ViewModelLocator.Resolve<ISettings>();

        // Launches to Arrange with a Cameo 4 and its default mat and media, an empty scene, and the canvas laid out and shown.
        void Start(string machine = "cutter-cameo4")
        {
            Main(() =>
            {
                Settings.MachineType = machine;
                Settings.MediaSize = null;
                Scene.Reset();
                Scene.ShowRegMarks = false;
                Dialogs.Shown.Clear();
                Dialogs.ActionSheetChoice = null;
            });
            system = LaunchToArrange();
            page = (ArrangeView)system.Shown.Last();
            vm = (ArrangeViewModel)page.BindingContext;
            canvas = Main(() => page.FindByName<SceneView>("CanvasView"));
            Main(() =>
            {
                vm.SetDefaultMatMediaTray();
                vm.IsCustomMediaInch = true;
            });
            Until(() => canvas.Width > 0);
            Calibrate();
        }

        // Where the media's corner is on the canvas: a 80 x 60 mm rectangle at 10,10 drawn on the empty scene.
        void Calibrate()
        {
            Main(() => canvas.InvalidateSurface());
            var empty = Picture();
            Main(() => { Scene.Shapes.AddChild(Rect(10, 10, 90, 70)); canvas.InvalidateSurface(); });
            var box = Diff(empty, Picture());
            var s = canvas.SceneScale;
            origin = new SKPoint(box.Left - 10 * s, box.Top - 10 * s);
            Main(() => { Scene.Reset(); canvas.InvalidateSurface(); });
        }

        // A point of the media, in mm, on the canvas.
        SKPoint P(float x, float y) => new SKPoint(origin.X + x * canvas.SceneScale, origin.Y + y * canvas.SceneScale);

        SKBitmap Picture() => Main(() => SKBitmap.FromImage(canvas.LastImage));

        // The box of the pixels that differ between two pictures.
        static SKRectI Diff(SKBitmap a, SKBitmap b)
        {
            int l = int.MaxValue, t = int.MaxValue, r = -1, bo = -1;
            for (int y = 0; y < a.Height; y++)
                for (int x = 0; x < a.Width; x++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) { l = Math.Min(l, x); t = Math.Min(t, y); r = Math.Max(r, x); bo = Math.Max(bo, y); }
            return r < 0 ? SKRectI.Empty : new SKRectI(l, t, r + 1, bo + 1);
        }

        // A touch, then a turn of the main loop: the canvas paints what it did, as the next frame would.
        void Touch(SKTouchAction action, SKPoint at, long id = 1)
        {
            Main(() => ((ISKCanvasViewController)canvas).OnTouch(new SKTouchEventArgs(id, action, at, action != SKTouchAction.Released)));
            Main(() => { });
        }

        void Tap(SKPoint at)
        {
            Touch(SKTouchAction.Pressed, at);
            Touch(SKTouchAction.Released, at);
        }

        void Drag(SKPoint from, SKPoint to)
        {
            Touch(SKTouchAction.Pressed, from);
            for (int i = 1; i <= 4; i++)
                Touch(SKTouchAction.Moved, new SKPoint(from.X + (to.X - from.X) * i / 4, from.Y + (to.Y - from.Y) * i / 4));
            Touch(SKTouchAction.Released, to);
        }

        static IEnumerable<Element> All(Element root) =>
            new[] { root }.Concat((root is Xamarin.CommunityToolkit.UI.Views.Popup popup ? new Element[] { popup.Content } : ((IElementController)root).LogicalChildren.ToArray()).SelectMany(All));

        // Taps a toolbar button of the page by its StyleId, or any named button.
        void Tool(string id) => Main(() =>
            ((IButtonController)(page.FindByName<VisualElement>(id) ?? All(page).OfType<VisualElement>().First(e => e.StyleId == id && e is IButtonController))).SendClicked());

        static void ClickIn(Element root, Func<Button, bool> which) => Main(() => ((IButtonController)All(root).OfType<Button>().First(which)).SendClicked());

        static void Same(SKRect expected, SKRect actual)
        {
            Assert.Equal(expected.Left, actual.Left, 2);
            Assert.Equal(expected.Top, actual.Top, 2);
            Assert.Equal(expected.Right, actual.Right, 2);
            Assert.Equal(expected.Bottom, actual.Bottom, 2);
        }

        List<SCShape> Visible => Main(() => Scene.Shapes.Children.Where(c => c.NotDeletedAndVisible).ToList());

        SCShape Add(SCShape shape)
        {
            Main(() => { Scene.Shapes.AddChild(shape); Scene.Shapes.BoundsRefresh(); canvas.InvalidateSurface(); });
            return shape;
        }

        static T Popup<T>() where T : Xamarin.CommunityToolkit.UI.Views.Popup => Main(() => NavigationExtensions.OpenPopups.OfType<T>().Last());

        static void Choose(Element popup, string item) => Main(() => All(popup).OfType<CollectionView>().Single().SelectedItem = item);

        [Fact]
        public void ShapesAreSelectedMovedGroupedAndUndone()
        {
            Start();
            var a = Add(Rect(10, 10, 90, 70));
            var b = Add(Rect(110, 10, 150, 50));

            Tap(P(50, 40));
            Assert.True(a.Selected);
            Assert.Equal(1, Scene.Shapes.SelectionCount());
            Tap(P(100, 120));
            Assert.Equal(0, Scene.Shapes.SelectionCount());

            // A rubber band round both selects both; they group, and ungroup again.
            Drag(P(2, 2), P(160, 90));
            Assert.Equal(2, Scene.Shapes.SelectionCount());
            Tool("GroupButton");
            Assert.Single(Visible);
            Tool("UngroupButton");
            Assert.Equal(2, Visible.Count);

            // One selected can't be grouped: the page says why.
            Tap(P(100, 120));
            Tap(P(130, 30));
            Tool("GroupButton");
            Assert.Contains(Dialogs.Shown, d => d.Contains(Translator.GetString("GroupMessage")));

            // A drag moves the selection; with the grid on it moves in steps of the grid.
            var left = Visible[1].Bounds.Left;
            Drag(P(130, 30), P(140, 35));
            Assert.Equal(left + 10, Visible[1].Bounds.Left, 1);
            Tool("SnapToGridButton");
            Assert.True(canvas.GridSnap);
            left = Visible[1].Bounds.Left;
            Drag(P(140, 30), P(148, 30));
            var step = Visible[1].Bounds.Left - left;
            Assert.True(step > 0);
            Assert.Equal(0, Math.IEEERemainder(step, 6.35), 2);
            Tool("SnapToGridButton");

            // Undo and redo, and the buttons dim when there is nothing to undo or redo.
            var undo = page.FindByName<ImageButton>("UndoButton");
            var redo = page.FindByName<ImageButton>("RedoButton");
            Assert.Equal(1, undo.Opacity);
            Assert.Equal(0.4, redo.Opacity);
            Tool("UndoButton");
            Assert.Equal(left, Visible[1].Bounds.Left, 1);
            Assert.Equal(1, redo.Opacity);
            Tool("RedoButton");
            Assert.Equal(left + step, Visible[1].Bounds.Left, 1);
            while (Main(() => Scene.UndoRedo.GetRemainingUndoCount()) > 0)
                Tool("UndoButton");
            Assert.Equal(0.4, undo.Opacity);
            Assert.Equal(110, Visible[1].Bounds.Left, 1);
        }

        [Fact]
        public void TextIsAddedTypedColouredAndGivenAFont()
        {
            Start();
            Tool("TextButton");
            Click(page, "AddTextButton");
            var text = Assert.Single(Visible);
            Assert.True(text.IsTextShape);

            // A double tap on the text opens the keyboard; typed and deleted letters change the text.
            var at = Main(() => P(text.Bounds.MidX, text.Bounds.MidY));
            Tap(at);
            Assert.True(vm.IsTextStyleEnabled);
            Tap(at);
            Assert.True(canvas.IsTextEditing);
            var editor = page.FindByName<ExtendedEditor>("DummyEntry");
            Assert.Equal("New Text", Main(() => editor.Text));
            Main(() => editor.Text = "New Texts");
            Until(() => canvas.TextHit.ToString() == "New Texts");
            Main(() => editor.Text = "New Te");
            Until(() => canvas.TextHit.ToString() == "New Te" && text.Children.Count(c => c.IsLetterShape) == 6);
            Tap(P(5, 200));
            Assert.False(canvas.IsTextEditing);

            // Stroke and fill colours from the wheels of the text toolbar.
            Tap(at);
            Assert.Same(text, vm.TextHit.TextShape);
            var wheels = All(page).OfType<ColorPicker.ColorWheel>().ToList();
            Main(() => wheels[0].SelectedColor = Color.Red);
            Main(() => wheels[1].SelectedColor = Color.Blue);
            Assert.All(text.Children.Where(c => c.IsLetterShape), c => { Assert.Equal(SKColors.Red, c.Paint.StrokeColor); Assert.Equal(SKColors.Blue, c.Paint.FillColor); });

            // The font button opens the font list: search, choose, continue; the letters change and the font is remembered.
            var before = Main(() => text.Bounds);
            Main(() => ((IButtonController)All(page.FindByName<StackLayout>("textStyleToolbar")).OfType<ImageButton>().First()).SendClicked());
            Until(() => Front is FontSelectionView);
            var fonts = (FontSelectionViewModel)Front.BindingContext;
            var current = text.GetFirstTextFamily();
            var other = fonts.AvailableFonts.First(f => f.FontFamily.Name != current).FontFamily.Name;
            var all = fonts.AvailableFonts.Count;
            Main(() => { fonts.SearchText = other.ToUpperInvariant(); fonts.PerformSearchCommand.Execute(null); });
            Assert.InRange(fonts.AvailableFonts.Count, 1, all - 1);
            Assert.All(fonts.AvailableFonts, f => Assert.Contains(other, f.FontFamily.Name, StringComparison.OrdinalIgnoreCase));
            Main(() => fonts.SelectedFont = fonts.AvailableFonts.First(f => f.FontFamily.Name == other));
            Click(Front, "Continue");
            Until(() => Front is ArrangeView);
            Assert.Equal(other, text.GetFirstTextFamily());
            Assert.NotEqual(before, Main(() => text.Bounds));
            Assert.Equal(other, Settings.LastUsedFontName);
            Main(() => ((IButtonController)All(page.FindByName<StackLayout>("textStyleToolbar")).OfType<ImageButton>().First()).SendClicked());
            Until(() => Front is FontSelectionView);
            Assert.Equal(other, ((FontSelectionViewModel)Front.BindingContext).LastUsedFont.FontFamily.Name);
        }

        [Fact]
        public void MatMediaBedAndCustomMediaChangeFromThePopups()
        {
            Start("cutter-curio2");
            Tool("MatMediaSelectorButton");
            Assert.True(vm.IsMatMediaTrayVisible);

            // Mat: another of the cutter's mats; the canvas redraws.
            var picture = Picture();
            Click(page, "CuttingMatSizeButton");
            var mats = Popup<ChangeMatPopupView>();
            var mat = Main(() => All(mats).OfType<CollectionView>().Single().ItemsSource.Cast<string>().First(m => m != vm.CuttingMat.Name));
            Choose(mats, mat);
            Assert.Equal(mat, vm.CuttingMat.Name);
            Assert.Equal(mat, Settings.MatSize);
            Assert.DoesNotContain(mats, NavigationExtensions.OpenPopups);
            Assert.False(Diff(picture, Picture()).IsEmpty);

            // Media.
            picture = Picture();
            Click(page, "MediaSizeButton");
            var media = Popup<ChangeMediaPopupView>();
            Choose(media, "media_a4");
            Assert.Equal("media_a4", vm.MediaSpec.Name);
            Assert.False(Diff(picture, Picture()).IsEmpty);

            // Bed.
            Click(page, "ChangeBedButton");
            var bed = Popup<ChangeBedPopupView>();
            var tray = Main(() => All(bed).OfType<CollectionView>().Single().ItemsSource.Cast<string>().First(t => t != vm.Tray.TrayTypeID));
            Choose(bed, tray);
            Assert.Equal(tray, vm.Tray.TrayTypeID);
            Assert.Equal(tray, Settings.TrayType);
        }

        // Custom media from the media popup: at least 1 in (25.4 mm), at most what the mat (or the cutter) takes.
        [Fact]
        public void CustomMediaSizeIsRefusedOutsideItsLimitsInInchesAndMm()
        {
            Start();
            var picture = Picture();
            Media("media_custom");
            var custom = Popup<CustomMediaPopupView>();
            var width = custom.FindByName<Entry>("MediaWidth");
            var height = custom.FindByName<Entry>("MediaHeight");
            var error = custom.FindByName<Label>("CustomMediaErrorDialogue");
            var ok = custom.FindByName<Button>("OKMediaSizeButton");
            var max = Main(() => vm.CuttingMat.GetMaxMediaWidth() * 1000f / 25.4 / 1000d);
            var maxHeight = Main(() => vm.CuttingMat.GetMaxMediaHeight() * 1000f / 25.4 / 1000d);

            // It opens with the mat's size, beyond the mat's cut area: refused at once.
            Assert.Equal(string.Format(Translator.GetString("InvalidMaxHeightInch"), 1, maxHeight), error.Text);
            Assert.False(ok.IsEnabled);
            Main(() => height.Text = "10");
            Main(() => width.Text = "0.5");
            Assert.Equal(string.Format(Translator.GetString("InvalidMinInch"), 1, max), error.Text);
            Assert.False(ok.IsEnabled);
            Main(() => width.Text = (max + 1).ToString());
            Assert.Equal(string.Format(Translator.GetString("InvalidMaxWidthInch"), 1, max), error.Text);
            Assert.False(ok.IsEnabled);
            Main(() => { width.Text = "8"; height.Text = "10"; });
            Assert.Equal("", error.Text);
            Assert.True(ok.IsEnabled);

            // In mm the same limits hold, times 25.4.
            Main(() => ((IButtonController)custom.FindByName<Button>("ToggleCustomUnit")).SendClicked());
            Assert.Equal("203.2", width.Text);
            Assert.Equal("254", height.Text);
            Main(() => height.Text = "20");
            Assert.Equal(string.Format(Translator.GetString("InvalidMinMM"), 25.4, Math.Round(maxHeight * 25.4, 3)), error.Text);
            Assert.False(ok.IsEnabled);
            Main(() => height.Text = "100");
            Assert.True(ok.IsEnabled);
            Main(() => ((IButtonController)ok).SendClicked());
            Assert.Equal(new SKSize(203.2f, 100), vm.MediaSpec.MediaSize);
            Assert.Equal(8, vm.CustomMediaWidth, 3);
            Assert.Equal("203.2,100", Settings.CustomMediaSize);
            Assert.DoesNotContain(custom, NavigationExtensions.OpenPopups);
            Assert.False(Diff(picture, Picture()).IsEmpty);
        }

        // Chooses the media from the media popup.
        void Media(string id)
        {
            Tool("MatMediaSelectorButton");
            Click(page, "MediaSizeButton");
            Choose(Popup<ChangeMediaPopupView>(), id);
        }

        [Fact]
        public void RegMarksGoOnWithA4OrLetterAndOff()
        {
            Start();
            var off = Picture();

            // On: the page asks for the media; A4 is chosen, the marks are drawn.
            Dialogs.ActionSheetChoice = Translator.GetString("ChangeToA4");
            Tool("ShowRegMarksButton");
            Assert.Equal(new[] { Translator.GetString("ChangeMediaSize") }, Dialogs.Shown);
            Assert.True(Scene.ShowRegMarks);
            Assert.Equal("media_a4", vm.MediaSpec.Name);
            var on = Picture();
            Assert.False(Diff(off, on).IsEmpty);

            // Off; on again on A4 asks nothing.
            Tool("ShowRegMarksButton");
            Assert.False(Scene.ShowRegMarks);
            Assert.False(Diff(on, Picture()).IsEmpty);
            Tool("ShowRegMarksButton");
            Assert.True(Scene.ShowRegMarks);
            Assert.Single(Dialogs.Shown);
            Tool("ShowRegMarksButton");

            // Letter, and cancel: the marks stay off.
            Media("media_12x12");
            Dialogs.ActionSheetChoice = Translator.GetString("ChangetToLetter");
            Tool("ShowRegMarksButton");
            Assert.True(Scene.ShowRegMarks);
            Assert.Equal("media_letter", vm.MediaSpec.Name);
            Tool("ShowRegMarksButton");
            Media("media_12x12");
            Dialogs.ActionSheetChoice = null;
            Tool("ShowRegMarksButton");
            Assert.False(Scene.ShowRegMarks);
            Assert.Equal("media_12x12", vm.MediaSpec.Name);
        }

        [Fact]
        public void NewSaveToDeviceOpenAndWebLaunch()
        {
            Start();
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Saved.studio3");
            File.Delete(path);

            // New on a scene with shapes asks first; discarding empties it. On an empty scene it asks nothing.
            Add(Rect(10, 10, 90, 70));
            Tool("NewFileButton");
            Assert.True(vm.SaveProgressDialogIsVisible);
            Click(page, "DiscardButton");
            Assert.Empty(Visible);
            Assert.False(vm.SaveProgressDialogIsVisible);
            Tool("NewFileButton");
            Assert.False(vm.SaveProgressDialogIsVisible);

            // Save to the device as a Studio3 file.
            Add(Rect(20, 30, 60, 50));
            Tool("SaveToDeviceButton");
            Assert.True(vm.SaveToDeviceDialogIsVisible);
            Main(() => All(page.FindByName<Frame>("DownloadDialogFrame")).OfType<Entry>().Single().Text = "Saved");
            Click(page, "PopupDownloadButton");
            Until(() => File.Exists(path) && !vm.IsBusy);
            Assert.False(vm.SaveToDeviceDialogIsVisible);

            // Open it back from the device into a new scene.
            Tool("NewFileButton");
            Click(page, "DiscardButton");
            Environment.SetEnvironmentVariable("DRAVEBEX_PICK_FILES", path);
            try
            {
                Tool("MergeButton");
                ClickIn(page.FindByName<StackLayout>("insertToolbar"), b => b.Command == vm.InsertFromDeviceCommand);
                Until(() => !vm.IsBusy && Scene.Shapes.Children.Any(c => c.NotDeletedAndVisible));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRAVEBEX_PICK_FILES", null);
            }
            Assert.Equal(new SKRect(20, 30, 60, 50), Assert.Single(Visible).Bounds);

            // A web page opens the file with the app, naming a cutter: Arrange opens it with that cutter when it first appears.
            Main(() => Scene.Reset());
            var web = (ArrangeView)LaunchToArrange(path, "cutter-portrait4").Shown.Last();
            Until(() => !((ArrangeViewModel)web.BindingContext).IsBusy && Scene.Shapes.Children.Any(c => c.NotDeletedAndVisible));
            Assert.Equal(new SKRect(20, 30, 60, 50), Assert.Single(Visible).Bounds);
            Assert.Equal("cutter-portrait4", Settings.MachineType);

            // A file that isn't there: the app starts, opens nothing and takes the cutter.
            Main(() => Scene.Reset());
            LaunchToArrange(path + ".missing", "cutter-cameo4");
            Until(() => Settings.MachineType == "cutter-cameo4");
            Assert.Empty(Visible);
        }

        // Takes a photo (a black disc on white) and opens the trace page with it.
        (CameraTraceView, DraveBex.ViewModels.CameraTrace.CameraTraceViewModel, SKCanvasView) TracePhoto()
        {
            var photo = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "photo.png");
            using (var bitmap = new SKBitmap(300, 200))
            using (var draw = new SKCanvas(bitmap))
            {
                draw.Clear(SKColors.White);
                draw.DrawCircle(150, 100, 60, new SKPaint { Color = SKColors.Black });
                using (var file = File.Create(photo))
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            Environment.SetEnvironmentVariable("DRAVEBEX_CAMERA_PHOTO", photo);
            try
            {
                Tool("TraceFromCameraButton");
                Until(() => Front is CameraTraceView);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRAVEBEX_CAMERA_PHOTO", null);
            }
            var trace = (CameraTraceView)Front;
            var preview = Main(() => All(trace).OfType<SKCanvasView>().Single());
            return (trace, (DraveBex.ViewModels.CameraTrace.CameraTraceViewModel)trace.BindingContext, preview);
        }

        [Fact]
        public void CameraPhotoIsTracedFilledAndAddedInsideTheCutBorder()
        {
            Start();
            var (trace, tvm, preview) = TracePhoto();
            var disc = Main(() => tvm.CurrentBitmapPath.Bounds);
            Assert.Equal(1, disc.Width / disc.Height, 1);
            Until(() => preview.LastImage != null);

            // Precision and despeckle retrace; invert traces the white around the disc.
            var sliders = Main(() => All(trace).OfType<Slider>().ToList());
            Main(() => sliders[0].Value = 60);
            Assert.Equal(60, tvm.PrecisionThreshold);
            Main(() => sliders[1].Value = 10);
            Assert.Equal(10, tvm.DespeckleThreshold);
            Main(() => All(trace).OfType<Switch>().Single().IsToggled = true);
            Assert.True(Main(() => tvm.CurrentBitmapPath.Bounds.Width) > disc.Width * 1.5);
            Main(() => All(trace).OfType<Switch>().Single().IsToggled = false);

            // A colour fill from the wheel; the preview shows it.
            ClickIn(trace, b => b.Command == tvm.ShowFillColorPopupCommand);
            Assert.True(tvm.IsFillColorPopupVisible);
            Main(() => All(trace).OfType<ColorPicker.ColorWheel>().Single().SelectedColor = Color.Lime);
            ClickIn(trace, b => b.Command == tvm.SelectCommand);
            Assert.False(tvm.IsFillColorPopupVisible);
            Assert.True(tvm.TraceFillColorEnabled);
            var lime = Main(() => SKBitmap.FromImage(preview.LastImage));
            Assert.Equal(SKColors.Lime, lime.GetPixel(180, 200));

            // Preview adds the trace, filled with the colour, to the scene inside the cut border, and goes back.
            ClickIn(trace, b => b.AutomationId == "SkipButton");
            Until(() => Front is ArrangeView);
            var border = Main(() => vm.MediaSpec.GetCutBorder(vm.CuttingMat, false));
            var shape = Assert.Single(Visible);
            Assert.True(border.Contains(shape.Bounds));
            Assert.Equal(SKColors.Lime, shape.Paint.FillColor);

            // Again, filled with the photo.
            (trace, tvm, preview) = TracePhoto();
            Main(() => ((IButtonController)All(trace).OfType<ImageButton>().Single()).SendClicked());
            Assert.False(tvm.TraceFillColorEnabled);
            ClickIn(trace, b => b.AutomationId == "SkipButton");
            Until(() => Front is ArrangeView);
            Assert.Equal(2, Visible.Count);
            Assert.Single(Scene.Images);
            Assert.True(border.Contains(Visible[1].Bounds));
        }

        // The edit box's handles on an 80 x 60 mm selection: copy (bottom left), delete (top left),
        // rotate (top right: a tap turns 90 degrees, a drag turns in 45 degree snaps), scale (bottom right:
        // a drag keeps the aspect, a tap opens the size dialog).
        [Fact]
        public void EditBoxHandlesCopyDeleteRotateAndScale()
        {
            Start();
            var a = Add(Rect(10, 10, 90, 70));
            Tap(P(50, 40));
            Tap(P(10, 70));
            Assert.Equal(2, Visible.Count);
            Assert.False(a.Selected);
            Tap(P(10, 10));
            Assert.Same(a, Assert.Single(Visible));

            Tap(P(50, 40));
            Tap(P(90, 10));
            Same(new SKRect(20, 0, 80, 80), a.Bounds);
            // Dragged 45 degrees round the centre (50,40) from the handle (80,0).
            Drag(P(80, 0), P(50 + 49.5f, 40 - 7.07f));
            Assert.Equal(99, a.Bounds.Width, 0);
            Assert.Equal(a.Bounds.Width, a.Bounds.Height, 2);
            Tool("UndoButton");
            Tool("UndoButton");
            a = Visible.Single();
            Same(new SKRect(10, 10, 90, 70), a.Bounds);

            Drag(P(90, 70), P(100, 80));
            Assert.Equal(10, a.Bounds.Left, 2);
            Assert.Equal(10, a.Bounds.Top, 2);
            Assert.True(a.Bounds.Width > 85);
            Assert.Equal(4 / 3f, a.Bounds.Width / a.Bounds.Height, 2);
        }

        // Tap on the scale handle: the size in inches or mm, a non-number refused, the aspect locked or not.
        [Fact]
        public void TapResizeTakesInchesOrMmAndKeepsTheAspectWhenLocked()
        {
            Start();
            var a = Add(Rect(10, 10, 90, 70));
            Tap(P(50, 40));
            Tap(P(90, 70));
            Assert.True(vm.TapResize);
            var width = page.FindByName<Entry>("TapWidth");
            var height = page.FindByName<Entry>("TapHeight");
            Assert.Equal(("3.15", "2.36"), (width.Text, height.Text));

            Main(() => width.Text = "abc");
            Click(page, "TapResizeOk");
            Assert.Contains(Dialogs.Shown, d => d.Contains(Translator.GetString("WidthHeightIsNull")));
            Assert.True(vm.TapResize);

            Main(() => width.Text = "3.15");
            Click(page, "ToggleUnit");
            Assert.Equal(("80", "60"), (width.Text, height.Text));
            Assert.Equal("mm", page.FindByName<Button>("ToggleUnit").Text);
            Main(() => { width.Text = "100"; height.Text = "50"; });
            Tool("LockAspect");
            Click(page, "TapResizeOk");
            Assert.False(vm.TapResize);
            Assert.Equal(new SKSize(100, 50), a.Bounds.Size);

            // Locked again, the height follows the width.
            Tap(P(a.Bounds.Right, a.Bounds.Bottom));
            Assert.Equal(("100.00", "50.00"), (width.Text, height.Text));
            Main(() => width.Text = "60");
            Tool("LockAspect");
            Assert.Equal("30", height.Text);
            Click(page, "TapResizeOk");
            Assert.Equal(new SKSize(60, 30), a.Bounds.Size);
        }

        // A straight line has no height: a tap resize gives it the new length and leaves it flat.
        [Fact]
        public void TapResizeOfAStraightLineKeepsItFlat()
        {
            Start();
            var line = Add(new SCShape(new SCPath(SCPathCreate.Line(new SKPoint(10, 40), new SKPoint(90, 40))), SKColors.Transparent, SKColors.Black));
            Tap(P(50, 40));
            Tap(P(90, 40) + new SKPoint(5, 5));
            Assert.True(vm.TapResize);
            Main(() => page.FindByName<Entry>("TapWidth").Text = "4");
            Click(page, "TapResizeOk");
            Same(new SKRect(-0.8f, 40, 100.8f, 40), line.Bounds);
        }

        // Flip, align and reorder act on the selection, with undo; with nothing selected they do nothing.
        [Fact]
        public void FlipAlignAndReorderTheSelection()
        {
            Start();
            var a = Add(Rect(10, 10, 90, 70));
            var b = Add(Rect(110, 10, 150, 50));
            Tool("FlipVButton");
            Assert.Equal(0, Scene.UndoRedo.Count());

            Tap(P(50, 40));
            Tool("FlipVButton");
            Assert.Equal(-1, a.Matrix.ScaleX);
            Assert.Equal(new SKRect(10, 10, 90, 70), a.Bounds);

            var border = Main(() => vm.MediaSpec.GetCutBorder(vm.CuttingMat, false));
            Tool("AlignButton");
            Main(() => ((IButtonController)All(page.FindByName<StackLayout>("alignToolbar")).OfType<ImageButton>().Single(i => i.ClassId == "Right")).SendClicked());
            Assert.Equal(border.Right, a.Bounds.Right, 2);
            Main(() => ((IButtonController)All(page.FindByName<StackLayout>("alignToolbar")).OfType<ImageButton>().Single(i => i.ClassId == "Bottom")).SendClicked());
            Assert.Equal(border.Bottom, a.Bounds.Bottom, 2);

            Tool("ArrangeButton");
            ClickIn(page.FindByName<StackLayout>("arrangeObjectToolbar"), x => true); // the first: to the front
            Assert.Same(a, Scene.Shapes.Children.Last());
            Tool("UndoButton");
            Assert.Equal(b.Bounds, Scene.Shapes.Children.Last().Bounds);
        }

        // Two fingers: spreading zooms in (the mat buttons hide while the mat moves), moving both pans.
        [Fact]
        public void PinchZoomsAndTwoFingersPan()
        {
            Start();
            var a = Add(Rect(10, 10, 90, 70));
            var mediaButton = page.FindByName<Button>("MediaSizeButton");
            var scale = canvas.SceneScale;
            Touch(SKTouchAction.Pressed, new SKPoint(300, 500), 1);
            Touch(SKTouchAction.Pressed, new SKPoint(500, 500), 2);
            Touch(SKTouchAction.Moved, new SKPoint(300, 500), 1);
            Touch(SKTouchAction.Moved, new SKPoint(520, 500), 2);
            Touch(SKTouchAction.Moved, new SKPoint(600, 500), 2);
            Assert.True(canvas.SceneScale > scale * 1.2);
            Assert.True(canvas.IsMatMoving);
            Assert.False(mediaButton.IsVisible);
            Touch(SKTouchAction.Released, new SKPoint(600, 500), 2);
            Touch(SKTouchAction.Released, new SKPoint(300, 500), 1);
            Assert.False(canvas.IsMatMoving);
            Assert.True(mediaButton.IsVisible);

            // Zoomed in again by the same factor, then panned 100 pixels right.
            Calibrate();
            Add(a);
            Touch(SKTouchAction.Pressed, new SKPoint(300, 900), 1);
            Touch(SKTouchAction.Pressed, new SKPoint(500, 900), 2);
            Touch(SKTouchAction.Moved, new SKPoint(300, 900), 1);
            Touch(SKTouchAction.Moved, new SKPoint(500, 900), 2);
            Touch(SKTouchAction.Moved, new SKPoint(400, 900), 1);
            Touch(SKTouchAction.Moved, new SKPoint(600, 900), 2);
            Touch(SKTouchAction.Released, new SKPoint(600, 900), 2);
            Touch(SKTouchAction.Released, new SKPoint(400, 900), 1);
            var at = P(15, 40);
            Tap(at);
            Assert.False(a.Selected);
            Tap(new SKPoint(at.X + 100, at.Y));
            Assert.True(a.Selected);
        }
    }
}
