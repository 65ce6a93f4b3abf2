/*
 * Shows and edits the active cut job's settings before cutting: machine, media, mat and tray
 * names; the material, action and tool for each carriage; and the auto cross cut and design
 * mirroring toggles. The constructor sets visibility and toggle state from the cutter and the job.
 * InitializeAsync and OnComeBack call UpdateUI to refresh the carriage texts, repair a carriage
 * whose action or tool name is missing, and decide whether auto cross cut is offered. Toggle
 * handlers write each change to both the bound property and the job, and Continue picks the next
 * page from the auto cross cut state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Models.MatActTool;
using DraveBex.ViewModels.MatActTool;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Send;

internal partial class SettingsViewModel : ViewModelBase
{
    private readonly ICutJobManager cutJobManager;

    [ObservableProperty]
    private double previewHeight = 800;

    [ObservableProperty]
    private string? toolText;

    [ObservableProperty]
    private string? matText;

    [ObservableProperty]
    private string? actText;

    [ObservableProperty]
    private string? toolCarriage1;

    [ObservableProperty]
    private string? toolCarriage2;

    [ObservableProperty]
    private string? materialCarriage1;

    [ObservableProperty]
    private string? materialCarriage2;

    [ObservableProperty]
    private string? actionCarriage1;

    [ObservableProperty]
    private string? actionCarriage2;

    [ObservableProperty]
    private bool isCarriage2Visible;

    [ObservableProperty]
    private bool isTrayVisible;

    [ObservableProperty]
    private bool isAutoCrossCutVisible;

    [ObservableProperty]
    private bool isAutoCrossCutToggled;

    [ObservableProperty]
    private bool isMirrorDesignVisible;

    [ObservableProperty]
    private bool isMirrorDesignToggled;

    [ObservableProperty]
    private string? machine;

    [ObservableProperty]
    private string? tray;

    [ObservableProperty]
    private string? matSize;

    [ObservableProperty]
    private string? mediaSize;

    /// <summary>
    /// These read through to the active cut job on every access, so they follow job changes without
    /// being refreshed.
    /// </summary>
    public CuttingMat CuttingMat => cutJobManager.ActiveCutJob.CuttingMat;

    public MediaSpec MediaSpec => cutJobManager.ActiveCutJob.MediaSpec;

    public CutterSpec Cutter => cutJobManager.ActiveCutJob.GetCutter;

    public TrayType TrayType => cutJobManager.ActiveCutJob.Tray.Type;

    public SettingsViewModel(ICutJobManager cutJobManager) : base()
    {
        this.cutJobManager = cutJobManager;
        var cutJob = cutJobManager.ActiveCutJob;

        // The carriage 2 and tray fields are shown only for cutters that support them; UpdateUI
        // also skips carriage 2 while it is hidden.
        IsCarriage2Visible = cutJob.GetCutter.IsCarriage2Supported;
        IsTrayVisible = cutJob.GetCutter.IsTraySupported;

        IsAutoCrossCutToggled = cutJob.IsAutoCrossCutToggled;

        // Mirroring is offered only while registration marks are off, and a mirrored job counts as
        // unmirrored when it is not offered; the scene's mirror state is set from that result.
        IsMirrorDesignVisible = !App.mainscene.ShowRegMarks;
        IsMirrorDesignToggled = cutJob.IsDesignMirrored && IsMirrorDesignVisible;
        App.mainscene.IsMirrored = isMirrorDesignToggled;

        // Auto cross cut visibility is not set here; it is computed later in UpdateUI.
        UpdateJobInfo(cutJob);
    }

    public override Task InitializeAsync(object parameter)
    {
        UpdateUI();
        return base.InitializeAsync(parameter);
    }

    [RelayCommand]
    private Task TestSettings()
    {
        return NavigationService.NavigateToAsync<ModifySettingsViewModel>();
    }

    [RelayCommand]
    private Task Continue()
    {
        // Both must hold, so a toggle left on is ignored while the option is hidden.
        if (IsAutoCrossCutVisible && IsAutoCrossCutToggled)
        {
            return NavigationService.NavigateToAsync<AutoCrossCutViewModel>();
        }
        // On this path the job's auto cross cut is turned off before moving to the action preview.
        cutJobManager.ActiveCutJob.SetAutoCrossCut(false);
        return NavigationService.NavigateToAsync<ActionPreViewModel>();
    }

    [RelayCommand]
    private Task Help()
    {
        return OpenHelpAsync("silhouette-go-cut-settings");
    }

    /// <summary>
    /// Each of these three methods passes the tool number unchanged as the navigation parameter of
    /// its target page.
    /// </summary>
    internal async Task MatAsync(int tool)
    {
        await NavigationService.NavigateToAsync<MatViewModel>(tool);
    }

    internal async Task ActionAsync(int tool)
    {
        await NavigationService.NavigateToAsync<ActViewModel>(tool);
    }

    internal async Task ToolAsync(int tool)
    {
        await NavigationService.NavigateToAsync<ToolViewModel>(tool);
    }

    internal void UpdateUI()
    {
        var cutjob = cutJobManager.ActiveCutJob;

        // Carriage 1 is toolIndex 0; if it has no material, its texts keep their previous values.
        var materialCarriage1 = cutjob.GetMaterial(toolIndex: 0);
        if (materialCarriage1 != null)
        {
            // Custom material names are shown as entered; built-in ones are used as translation
            // keys.
            this.MaterialCarriage1 = materialCarriage1.IsCustom ? materialCarriage1.Name : Translator.GetString(materialCarriage1.Name);
            this.ActionCarriage1 = cutjob.GetAction(toolIndex: 0).Name;
            this.ToolCarriage1 = cutjob.GetTool(toolIndex: 0).Name;

            // if any are null, there must have been an incompatible configuration
            if (this.ActionCarriage1 is null || this.ToolCarriage1 is null)
            {   // default to the first valid material found and transition to a good state
                // The repair changes the job itself: the material becomes the first valid one for
                // this carriage, and the action and tool names are read again.
                cutjob.SetMaterial(toolIndex: 0, cutjob.GetValidMaterials(toolIndex: 0).FirstOrDefault().Id);
                // and update UI again
                this.ActionCarriage1 = cutjob.GetAction(toolIndex: 0).Name;
                this.ToolCarriage1 = cutjob.GetTool(toolIndex: 0).Name;
            }
        }
        // Runs the same refresh and repair for carriage 2 at toolIndex 1, only when the cutter
        // supports a second carriage.
        if (IsCarriage2Visible)
        {
            var materialCarriage2 = cutjob.GetMaterial(toolIndex: 1);
            if (materialCarriage2 != null)
            {
                this.MaterialCarriage2 = materialCarriage2.IsCustom ? materialCarriage2.Name : Translator.GetString(materialCarriage2.Name);
                this.ActionCarriage2 = cutjob.GetAction(toolIndex: 1).Name;
                this.ToolCarriage2 = cutjob.GetTool(toolIndex: 1).Name;

                // if any are null, there must have been an incompatible configuration
                if (this.ActionCarriage2 is null || this.ToolCarriage2 is null)
                {   // default to the first valid material found and transition to a good state
                    cutjob.SetMaterial(toolIndex: 1, cutjob.GetValidMaterials(toolIndex: 1).FirstOrDefault().Id);
                    // and update UI again
                    this.ActionCarriage2 = cutjob.GetAction(toolIndex: 1).Name;
                    this.ToolCarriage2 = cutjob.GetTool(toolIndex: 1).Name;
                }
            }
        }

        UpdateJobInfo(cutjob);

        var activeTool1 = cutjob.GetMaterial(toolIndex: 0);
        if (activeTool1 != null)
        {
            // Worked case: a cutter supporting auto cross cut, carriage 1 material named "Heat
            // Transfer Vinyl" (case-insensitive match on Vinyl or Heat), carriage 1 tool named
            // tooltype-autoadjust and a mat that IsNoneAndNotProtector gives true; any other tool
            // or mat gives false.
            IsAutoCrossCutVisible = cutjob.GetCutter.IsAutoCrossCutSupported
                && (activeTool1.Name.Contains("Vinyl", StringComparison.OrdinalIgnoreCase) || activeTool1.Name.Contains("Heat", StringComparison.OrdinalIgnoreCase))
                && cutjob.GetTool(toolIndex: 0).Name == "tooltype-autoadjust"
                && cutjob.CuttingMat.IsNoneAndNotProtector;

            // A hidden option is also cleared on the job and in the view, so a stale toggle cannot
            // carry into Continue.
            if (!IsAutoCrossCutVisible)
            {
                cutjob.IsAutoCrossCutToggled = false;
                IsAutoCrossCutToggled = false;
            }
        }
    }

    /// <summary>
    /// Cutter and TrayType here read the active job rather than the cutjob argument.
    /// </summary>
    private void UpdateJobInfo(CutJob cutjob)
    {
        Machine = cutjob.GetCutter.Name;
        MediaSize = cutjob.MediaSpec.Name;
        Tray = cutjob.GetTray().Name;

        // The Protector check is case-sensitive; with a Curio2 cutter on the debris tray, a
        // protector mat is shown with the matType_None key instead of its own name.
        if (cutjob.CuttingMat.Name.Contains("Protector") && Cutter.IsCurio2 && TrayType == TrayType.Debris)
        {
            MatSize = "matType_None";
        }
        else
        {
            MatSize = cutjob.CuttingMat.Name;
        }
    }

    /// <summary>
    /// Returning to this page first discards the job's pending material settings changes, then
    /// rebuilds all texts from the job's state.
    /// </summary>
    public override void OnComeBack()
    {
        cutJobManager.ActiveCutJob.DiscardMaterialSettingsChanges();
        UpdateUI();
    }

    /// <summary>
    /// Keeps the bound property and the job's flag in step; Continue reads the property.
    /// </summary>
    public void OnAutoCrossCutValueToggled(bool value)
    {
        IsAutoCrossCutToggled = value;
        cutJobManager.ActiveCutJob.IsAutoCrossCutToggled = value;
    }

    public void OnMirrorDesignValueToggled(bool value)
    {
        App.mainscene.IsMirrored = value;
        IsMirrorDesignToggled = value;
        cutJobManager.ActiveCutJob.IsDesignMirrored = value;
        // Once the scene, view and job all hold the new value, a MirrorToggled message is sent
        // with this view model as sender.
        MessagingCenter.Send(this, "MirrorToggled");
    }
}
