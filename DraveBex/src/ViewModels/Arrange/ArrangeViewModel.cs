/*
 * Backs the canvas page. It keeps the active cut job's mat, media and tray in step with the stored
 * settings and the shared scene App.mainscene, and it runs the page's commands. Each change goes
 * to the job or scene first, then to settings, then out as property notifications, CanvasDirty and
 * MessagingCenter messages. Scene edits are bracketed by its undo calls: UndoAddShapes with
 * UndoFinish or UndoCancel, and StartTransformUndo with FinishTransformUndo. Pages reached through
 * NavigationService report back through shared picker objects that OnComeBack reads. Picked files
 * are merged into the scene, and a picked folder becomes the save location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TalnoZo.Path;
using TalnoZo.Text.FontManager;
using ValdaNex;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraveBex.Cloud;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels.CameraTrace;
using DraveBex.ViewModels.Cloud;
using DraveBex.ViewModels.Intro;
using DraveBex.ViewModels.Send;

namespace DraveBex.ViewModels.Arrange;

/// <summary>
/// The canvas page: mat, media and tray of the active cut job, print &amp; cut marks, the save dialogs,
/// align, reorder, text colours and font, inserting designs from the library or the device, tracing a
/// photo, and the way into the send flow.
/// </summary>
public partial class ArrangeViewModel : ViewModelBase
{
    /// <summary>
    /// Millimetres per inch: dividing by it turns millimetres into inches, e.g. 210 / 25.4 ≈ 8.27.
    /// </summary>
    private const float INCH_TO_MM = 25.4f;
    /// <summary>
    /// The library entry used as the save folder when the save picker has no folder picked.
    /// </summary>
    private const string HomeFolderId = "1000000000006";
    /// <summary>
    /// Save appends this extension unless the name already ends with it, ignoring case.
    /// </summary>
    private const string FileExtension = ".studio3";

    /// <summary>
    /// Job reads ActiveCutJob from this on every access, so a new active job is seen at once.
    /// </summary>
    private readonly ICutJobManager cutJobManager;
    private readonly ISettings settings;
    private readonly ICloud cloud;
    /// <summary>
    /// Its Cache turns the touched text's family name into the item shown on the font button.
    /// </summary>
    private readonly FontManager fontManager;

    // Filled by BrowserView when it comes back (see BrowserViewModel).
    private FilesPickerModel filesPicker;
    /// <summary>
    /// One instance for the page's lifetime, so the folder and address picked in BrowserView
    /// survive between saves.
    /// </summary>
    private readonly FolderPickerModel savePicker = new FolderPickerModel { DialogType = FolderPickerModel.Save };

    /// <summary>
    /// Raised after anything that changes what the canvas draws: mat, media, tray, reg marks, text
    /// colours or merged designs.
    /// </summary>
    public event EventHandler CanvasDirty;
    /// <summary>
    /// Raised after steps that add or drop an undo record, so the undo and redo buttons can be
    /// refreshed.
    /// </summary>
    public event EventHandler UpdateUndoRedoButtonsState;

    [ObservableProperty] private bool isBusy;
    /// <summary>
    /// Set before the library browser opens and cleared by OnComeBack when nothing was picked, or
    /// when MergeFilesAsync ends.
    /// </summary>
    [ObservableProperty] private bool isMergingFiles;
    /// <summary>
    /// Progress text such as "file 2 of 3", where the first number is the index plus one.
    /// </summary>
    [ObservableProperty] private string mergeMessage;
    [ObservableProperty] private bool isMatMediaTrayVisible;
    [ObservableProperty] private bool showMediaMatSelectorButton = true;
    [ObservableProperty] private bool isTextStyleEnabled;
    /// <summary>
    /// The text commands act on its TextShape and do nothing when it or the shape is null.
    /// </summary>
    [ObservableProperty] private SCTextHit textHit;
    [ObservableProperty] private FontFamilyItem textFont;
    [ObservableProperty] private bool tapResize;
    [ObservableProperty] private bool showCustomMediaDialog;
    [ObservableProperty] private bool saveDialogIsVisible;
    [ObservableProperty] private bool saveToDeviceDialogIsVisible;
    [ObservableProperty] private bool saveProgressDialogIsVisible;
    [ObservableProperty] private bool isSaveAndResetEnabled;
    [ObservableProperty] private string fileName;
    [ObservableProperty] private string saveLocation;
    [ObservableProperty] private Color fontStrokeColor = Color.Black;
    [ObservableProperty] private string fontStrokeColorHEX = Color.Black.ToHex();
    [ObservableProperty] private Color fontFillColor = Color.Transparent;
    [ObservableProperty] private string fontFillColorHEX = Color.Transparent.ToHex();
    /// <summary>
    /// The custom size fields below are in inches; the constructor and RotateMedia fill them by
    /// dividing millimetres by INCH_TO_MM.
    /// </summary>
    [ObservableProperty] private bool isCustomMediaInch = true;
    [ObservableProperty] private double customMediaWidth;
    [ObservableProperty] private double customMediaHeight;

    public ArrangeViewModel(ICutJobManager cutJobManager, ISettings settings, ICloud cloud, FontManager fontManager)
    {
        this.cutJobManager = cutJobManager;
        this.settings = settings;
        this.cloud = cloud;
        this.fontManager = fontManager;

        // The custom size is kept in millimetres ("210,297"); the dialog shows inches by default.
        var size = (settings.CustomMediaSize ?? "210,297").Split(',');
        // Backing fields are set directly, so no change notification is raised during
        // construction. For example, "210,297" gives about 8.27 by 11.69.
        customMediaWidth = float.Parse(size[0], CultureInfo.InvariantCulture) / INCH_TO_MM;
        customMediaHeight = float.Parse(size[1], CultureInfo.InvariantCulture) / INCH_TO_MM;
        // The remembered size is applied to the job only when its media is already custom.
        if (Job.MediaSpec.MediaType == Models.MediaType.Custom)
            Job.MediaSpec.SetCustomSize(float.Parse(size[0], CultureInfo.InvariantCulture), float.Parse(size[1], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Not cached: every member below reads through to whichever job is active now.
    /// </summary>
    private CutJob Job => cutJobManager.ActiveCutJob;

    public string MachineType => settings.MachineType;
    public CuttingMat CuttingMat => Job.CuttingMat;
    public MediaSpec MediaSpec => Job.MediaSpec;
    public TraySpec Tray => Job.Tray;
    public bool IsTrayVisible => Job.GetCutter.IsTraySupported;

    /// <summary>Sets the media by its id ("media_a4", "media_automatic", ...) and remembers it.</summary>
    public string MediaType
    {
        // The getter returns the stored id, not anything read from MediaSpec, so it is null right
        // after SetDefaultMatMediaTray.
        get => settings.MediaSize;
        set
        {
            // Automatic media takes its size from the current mat's name; any other id is resolved
            // for the current cutter.
            if (value == "media_automatic")
                MediaSpec.SetMediaAuto(CuttingMat.Name);
            else
                MediaSpec.SetMedia(value, MachineType);
            // The setting is stored before the notifications so the MediaType getter already
            // returns the new id.
            settings.MediaSize = value;
            OnMatMediaChanged();
            MessagingCenter.Send(this, "MediaChanged");
        }
    }

    /// <summary>
    /// The properties below are computed from Job, so nothing else tells bindings they changed;
    /// this raises them all, then CanvasDirty.
    /// </summary>
    private void OnMatMediaChanged()
    {
        OnPropertyChanged(nameof(MediaType));
        OnPropertyChanged(nameof(CuttingMat));
        OnPropertyChanged(nameof(MediaSpec));
        OnPropertyChanged(nameof(Tray));
        OnPropertyChanged(nameof(IsTrayVisible));
        OnPropertyChanged(nameof(MachineType));
        CanvasDirty?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Null counts as automatic, which is the state SetDefaultMatMediaTray leaves behind.
    /// </summary>
    private bool IsMediaAutomatic => string.IsNullOrEmpty(settings.MediaSize) || settings.MediaSize == "media_automatic";

    #region Mat, media, tray

    /// <summary>The cutter changed: its default mat, media and tray.</summary>
    public void SetDefaultMatMediaTray()
    {
        // The cutter is set before the default mat and tray are taken.
        Job.SetCutter(settings.MachineType);
        Job.SetDefaultMatForCutter();
        Job.SetDefaultTrayForCutter();
        settings.MatSize = CuttingMat.Name;
        // Clearing the media id makes IsMediaAutomatic true, so the next mat change resizes the
        // media.
        settings.MediaSize = null;
        settings.TrayType = Tray.TrayTypeID;
        OnMatMediaChanged();
    }

    public void SetMatFromPopup(MatType matType)
    {
        CuttingMat.SetMat(matType);
        settings.MatSize = CuttingMat.Name;
        // Only automatic media follows the mat; a chosen media keeps its size.
        if (IsMediaAutomatic)
            MediaSpec.SetMediaAuto(CuttingMat.Name);
        OnMatMediaChanged();
    }

    public void SetMediaFromPopup(string mediaId)
    {
        MediaType = mediaId;
    }

    public void SetTrayFromPopup(string trayId)
    {
        Tray.SetTrayFromString(trayId);
        settings.TrayType = trayId;
        // The Curio 2 takes other mats on each tray (none on the debris tray, the protector on the electrostatic one).
        if (Job.GetCutter.IsCurio2 && !Job.GetCutter.IsMatSupportedCurio(CuttingMat.MatType, Tray.Type))
            SetMatFromPopup(Tray.Type == TrayType.Debris ? MatType.None : MatType.Protector);
        OnMatMediaChanged();
    }

    /// <summary>Width and height in millimetres.</summary>
    public void SetMediaSpecCustomSize(float widthMm, float heightMm)
    {
        MediaSpec.SetMedia(Models.MediaType.Custom);
        MediaSpec.SetCustomSize(widthMm, heightMm);
        settings.MediaSize = "media_custom";
        // Invariant culture keeps the decimal point, e.g. 210.5 by 297 becomes "210.5,297", which
        // the constructor can parse back.
        settings.CustomMediaSize = string.Format(CultureInfo.InvariantCulture, "{0},{1}", widthMm, heightMm);
        OnMatMediaChanged();
    }

    /// <summary>
    /// Swaps width and height and turns the media into a custom size.
    /// </summary>
    [RelayCommand]
    private void RotateMedia()
    {
        var size = MediaSpec.MediaSize;
        // The swapped size must fit the mat, unless there is no mat. For example, 210×297 media
        // becomes 297×210, so 297 is checked against the mat's maximum width.
        if (!CuttingMat.IsNone && (size.Height > CuttingMat.GetMaxMediaWidth() || size.Width > CuttingMat.GetMaxMediaHeight()))
            return;
        SetMediaSpecCustomSize(size.Height, size.Width);
        // Uses the generated properties here, unlike the constructor, so the custom size dialog is
        // told of the new inch values.
        CustomMediaWidth = size.Height / INCH_TO_MM;
        CustomMediaHeight = size.Width / INCH_TO_MM;
        // SetMediaSpecCustomSize sends no message, so this one is sent here.
        MessagingCenter.Send(this, "MediaChanged");
    }

    [RelayCommand]
    private Task ChangeMachine()
    {
        // Its own name is passed as the parameter when the cutter chooser opens.
        return NavigationService.NavigateToAsync<ChooseViewModel>(nameof(ArrangeViewModel));
    }

    /// <summary>Pictures and sizes may have changed on other pages (cutter, mat, mirror).</summary>
    public void UpdatePictures()
    {
        OnMatMediaChanged();
    }

    #endregion

    #region Reg marks, mirror

    /// <summary>Toggles the print &amp; cut marks; true when they are on and the media isn't a printer's.</summary>
    public bool ShowRegMarks()
    {
        // Toggled on the shared scene and redrawn before the result is worked out.
        App.mainscene.ShowRegMarks = !App.mainscene.ShowRegMarks;
        CanvasDirty?.Invoke(this, EventArgs.Empty);
        // The result is false whenever the media is A4 or Letter, even if the marks are now on.
        return App.mainscene.ShowRegMarks
            && MediaSpec.MediaType != Models.MediaType.A4
            && MediaSpec.MediaType != Models.MediaType.Letter;
    }

    public void SetRegMarksOff()
    {
        App.mainscene.ShowRegMarks = false;
        CanvasDirty?.Invoke(this, EventArgs.Empty);
    }

    public void SetMirror(bool mirror)
    {
        App.mainscene.IsMirrored = mirror;
        // The scene and the job both hold the flag; Scene.GetCutData uses the scene's copy to flip
        // cuts across the media width.
        Job.IsDesignMirrored = mirror;
    }

    #endregion

    #region Align, reorder

    /// <summary>Aligns the selection inside the cut border; classId names the side (Left, Centre, Right, Top, Middle, Bottom).</summary>
    public void AlignSelection(string classId)
    {
        // The parse is case-sensitive; an unknown id returns before any undo step is started.
        if (!Enum.TryParse(classId, out SCShape.SCAlignPosition position))
            return;
        App.mainscene.StartTransformUndo();
        // The cut border depends on the reg marks setting, so aligned shapes stay clear of the
        // marks.
        App.mainscene.Shapes.AlignSelection(MediaSpec.GetCutBorder(CuttingMat, App.mainscene.ShowRegMarks), position);
        // Records an undo step only if a shape's matrix or deleted flag changed.
        App.mainscene.FinishTransformUndo();
        UpdateUndoRedoButtonsState?.Invoke(this, EventArgs.Empty);
    }

    public void Reorder(SCShapeOrder order)
    {
        // With nothing selected, no undo snapshot is taken, so undo never gets an empty step.
        if (App.mainscene.Shapes.SelectionCount() == 0)
            return;
        App.mainscene.UndoAddShapes();
        App.mainscene.Shapes.ReorderShapes(order);
        App.mainscene.UndoFinish();
        UpdateUndoRedoButtonsState?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Text

    public void SetFontStrokeColor()
    {
        // When nothing text-like is touched, nothing is coloured but the canvas is still redrawn.
        TextHit?.TextShape?.SetTextStrokeColor(FontStrokeColor.ToSKColor());
        CanvasDirty?.Invoke(this, EventArgs.Empty);
    }

    public void SetFontFillColor()
    {
        TextHit?.TextShape?.SetTextFillColor(FontFillColor.ToSKColor());
        CanvasDirty?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The font of the touched text, for the text toolbar's font button.</summary>
    public void UpdateFontThumbnail()
    {
        var family = TextHit?.TextShape?.GetFirstTextFamily();
        // Null when no text is touched or the family is missing from the font cache.
        TextFont = family != null && fontManager.Cache.TryGetValue(family, out var fontFamily) ? new FontFamilyItem(fontFamily) : null;
    }

    [RelayCommand]
    private Task SelectFont()
    {
        if (TextHit?.TextShape == null)
            return Task.CompletedTask;
        // The font page receives the text shape itself as its parameter.
        return NavigationService.NavigateToAsync<FontSelectionViewModel>(TextHit.TextShape);
    }

    #endregion

    #region Insert, trace, send

    [RelayCommand]
    private Task InsertFromLibrary()
    {
        // A fresh picker keeps the previous library page, so the browser opens where the user left
        // it.
        filesPicker = new FilesPickerModel { LibraryPage = filesPicker?.LibraryPage };
        IsMergingFiles = true;
        return NavigationService.NavigateToAsync<BrowserViewModel>(filesPicker);
    }

    [RelayCommand]
    private async Task InsertFromDevice()
    {
        // Null when the user cancels the picker.
        var files = await FilePicker.PickMultipleAsync();
        if (files == null)
            return;
        var providers = new List<IDesignDataProvider>();
        foreach (var file in files)
        {
            // Each file gets its own provider, filled with all of the file's bytes read into
            // memory.
            var provider = ViewModelLocator.Resolve<IDesignDataProvider>();
            using (var stream = await file.OpenReadAsync())
            using (var data = new MemoryStream())
            {
                await stream.CopyToAsync(data);
                provider.InitializeWithSvg(data.ToArray());
            }
            provider.FileName = file.FileName;
            providers.Add(provider);
        }
        await MergeFilesAsync(providers);
        // Sent only after every file has been merged or rejected.
        MessagingCenter.Send(this, "InsertFromDevice");
    }

    /// <summary>Adds the designs to the scene: Studio3 files with their shapes, pictures as an image-filled rectangle.</summary>
    private async Task MergeFilesAsync(IList<IDesignDataProvider> files)
    {
        IsMergingFiles = true;
        IsBusy = true;
        try
        {
            // Files are merged one at a time. A failing file is rolled back and reported, and the
            // loop goes on with the next one.
            for (int i = 0; i < files.Count; i++)
            {
                MergeMessage = string.Format(Lang.MergingFile_m_of_n, i + 1, files.Count);
                try
                {
                    // A snapshot is taken before each file so UndoCancel can restore the scene if
                    // loading throws partway.
                    App.mainscene.UndoAddShapes();
                    var data = await files[i].GetDataAsync();
                    // The extension is compared in lower case. A missing extension counts as ""
                    // and is opened as Studio3.
                    var ext = (files[i].FileExt ?? "").ToLowerInvariant();
                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                        AddPicture(SKBitmap.Decode(data), files[i].FileName);
                    else if (ext == "" || ext == ".studio3" || ext == ".studio")
                        await App.mainscene.OpenStudio3(data);
                    else
                        throw new NotSupportedException(ext);
                    App.mainscene.UndoFinish();
                }
                catch (Exception)
                {
                    // Restores the snapshot and drops it, whether the cause was an unsupported
                    // extension or a load error.
                    App.mainscene.UndoCancel();
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Lang.FileError);
                }
            }
        }
        finally
        {
            // Runs even if an alert or load throws, so the busy and merging flags never stay set.
            IsMergingFiles = false;
            IsBusy = false;
            CanvasDirty?.Invoke(this, EventArgs.Empty);
            UpdateUndoRedoButtonsState?.Invoke(this, EventArgs.Empty);
        }
    }

    private void AddPicture(SKBitmap bitmap, string name)
    {
        var border = MediaSpec.GetCutBorder(CuttingMat, App.mainscene.ShowRegMarks);
        // A GUID suffix keeps keys unique, so two pictures with the same file name don't collide
        // in Images.
        var imageRef = $"{name}_{Guid.NewGuid()}";
        // The rectangle is sized in bitmap pixels, which the scene then reads as millimetres.
        var shape = new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(0, 0, bitmap.Width, bitmap.Height))), SKColors.Transparent, SKColors.Red);
        shape.Paint.SetFillImage(imageRef, SKMatrix.Identity, SKMatrix.Identity);
        App.mainscene.Images.Add(imageRef, SKImage.FromBitmap(bitmap));
        // Shrinks to fit the border but never enlarges, with a 1% margin. For example, a 4000×3000
        // bitmap in a 200×280 border gives min(0.05, 0.093) × 0.99 = 0.0495, about 198×148.5.
        var scale = Math.Min(1f, Math.Min(border.Width / bitmap.Width, border.Height / bitmap.Height)) * .99f;
        shape.Transform(SKMatrix.CreateScale(scale, scale));
        // Only the new picture is selected, so the two align calls move just it to the border's
        // centre.
        App.mainscene.Shapes.SetSelections(false);
        shape.Selected = true;
        App.mainscene.Shapes.AddChild(shape);
        App.mainscene.Shapes.AlignSelection(border, SCShape.SCAlignPosition.Centre);
        App.mainscene.Shapes.AlignSelection(border, SCShape.SCAlignPosition.Middle);
    }

    [RelayCommand]
    private async Task TraceFromCamera()
    {
        var photo = await MediaPicker.PickPhotoAsync();
        if (photo == null)
            return;
        SKBitmap bitmap;
        using (var stream = await photo.OpenReadAsync())
            bitmap = SKBitmap.Decode(stream);
        // A photo that can't be decoded is reported, and the trace page is not opened.
        if (bitmap == null)
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Lang.FileError);
            return;
        }
        // The static border is set before navigating so the trace page knows where traced shapes
        // may go.
        CameraTraceViewModel.CutBorderRect = MediaSpec.GetCutBorder(CuttingMat, App.mainscene.ShowRegMarks);
        await NavigationService.NavigateToAsync<CameraTraceViewModel>(bitmap);
    }

    /// <summary>With print &amp; cut marks the design is printed first; otherwise the cut settings come next.</summary>
    [RelayCommand]
    private Task Send()
    {
        if (App.mainscene.ShowRegMarks)
            return NavigationService.NavigateToAsync<PrintInfoViewModel>();
        return NavigationService.NavigateToAsync<SettingsViewModel>();
    }

    public override void OnComeBack()
    {
        base.OnComeBack();
        // Picks up a folder chosen through ChangeSaveLocation.
        SaveLocation = savePicker.Address;
        UpdateFontThumbnail();
        var picked = filesPicker;
        // The picker is replaced, keeping its library page, so the same picks are not merged again
        // on a later return.
        filesPicker = picked == null ? null : new FilesPickerModel { LibraryPage = picked.LibraryPage };
        if (picked != null && picked.Count > 0)
            _ = MergeFilesAsync(picked);
        else
            IsMergingFiles = false;
        UpdatePictures();
    }

    /// <summary>The web page that started the app may name a cutter and a Studio3 file to open.</summary>
    public async Task HandleDataReceivedFromWeb()
    {
        // Marked handled first, before any step that might fail.
        App.HandledLaunchFromWeb = true;
        if (!string.IsNullOrEmpty(App.WebMachineType))
        {
            settings.MachineType = App.WebMachineType;
            // A cutter named by the web page resets mat, media and tray to its defaults.
            SetDefaultMatMediaTray();
            MessagingCenter.Send(this, "cutterChanged");
        }
        // The file is merged only if the named path exists.
        if (!string.IsNullOrEmpty(App.WebStudio3File) && File.Exists(App.WebStudio3File))
        {
            var provider = ViewModelLocator.Resolve<IDesignDataProvider>();
            provider.InitializeWithSvg(File.ReadAllBytes(App.WebStudio3File));
            provider.FileName = Path.GetFileName(App.WebStudio3File);
            await MergeFilesAsync(new List<IDesignDataProvider> { provider });
        }
    }

    #endregion

    #region Save

    [RelayCommand]
    private void ShowSaveDialog()
    {
        SaveProgressDialogIsVisible = false;
        // Keeps a name typed earlier; only an empty name gets the default.
        FileName ??= Lang.SaveFile;
        SaveLocation = savePicker.Address;
        SaveDialogIsVisible = true;
    }

    [RelayCommand]
    private void ShowSaveToDeviceDialog()
    {
        FileName ??= Lang.SaveFile;
        SaveToDeviceDialogIsVisible = true;
    }

    [RelayCommand]
    private void ShowSaveProgressDialog()
    {
        SaveProgressDialogIsVisible = true;
    }

    [RelayCommand]
    private Task ChangeSaveLocation()
    {
        // Tells the browser this visit picks a save folder; OnComeBack then copies its address.
        savePicker.IsChangingSavingLocation = true;
        return NavigationService.NavigateToAsync<BrowserViewModel>(savePicker);
    }

    /// <summary>Saves the design as a Studio3 file: to the device when that dialog is open, else to the library folder picked.</summary>
    [RelayCommand]
    private async Task Save(object page)
    {
        // Read before the next lines hide every dialog and clear this flag.
        bool toDevice = SaveToDeviceDialogIsVisible;
        var name = string.IsNullOrWhiteSpace(FileName) ? Lang.SaveFile : FileName.Trim();
        // For example, "Card" becomes "Card.studio3", and "card.STUDIO3" is left as it is.
        if (!name.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
            name += FileExtension;
        SaveDialogIsVisible = SaveToDeviceDialogIsVisible = SaveProgressDialogIsVisible = false;
        IsBusy = true;
        try
        {
            var thumbnail = DrawThumbnail();
            var file = new MemoryStream();
            await App.mainscene.SaveStudio3(file, thumbnail);
            // The file is written to memory first, then rewound so each target reads it from the
            // start.
            file.Position = 0;
            if (toDevice)
            {
                // File.Create replaces a file of the same name in the app data folder.
                using (var output = File.Create(Path.Combine(FileSystem.AppDataDirectory, name)))
                    await file.CopyToAsync(output);
            }
            else if (cloud.CurrentUserIsAnonymous)
            {
                IsSaveAndResetEnabled = false;
                // An anonymous user saves nothing; the login page opens with cloud login required.
                await NavigationService.NavigateToLoginAsync(true);
            }
            else
            {
                var library = cloud.CurrentLibrary;
                // Falls back to the home entry when no folder was picked.
                var folder = savePicker.PickedFolder ?? library.Index.FindEntryById(HomeFolderId);
                var thumb = new MemoryStream();
                thumbnail.Encode(thumb, SKEncodedImageFormat.Png, 90);
                thumb.Position = 0;
                await library.SaveFileAsync(folder, null, null, name, file, thumb);
            }
        }
        catch (Exception ex)
        {
            IsSaveAndResetEnabled = false;
            // Any failure, local or in the library, is shown with its message, and save-and-reset
            // is turned off.
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The shapes drawn on white, fitted into a 256 pixel square.</summary>
    private static SKBitmap DrawThumbnail()
    {
        const int size = 256;
        var bitmap = new SKBitmap(size, size);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            var bounds = App.mainscene.Shapes.Bounds;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                // The longer side fills the square. For example, 100×50 bounds give a scale of
                // 2.56, drawn 256×128 from the top left.
                var scale = size / Math.Max(bounds.Width, bounds.Height);
                // The translation moves the bounds' top left corner to the bitmap's origin.
                App.mainscene.DrawShapes(canvas, SKMatrix.CreateScaleTranslation(scale, scale, -bounds.Left * scale, -bounds.Top * scale));
            }
        }
        // An empty design gives a plain white square.
        return bitmap;
    }

    #endregion
}
