/*
 * Builds the ordered list of instruction slides shown before a cut is sent to a connected cutter,
 * and holds the child view models behind those slides, creating each only on first use. The
 * constructor reads the job manager's active cut job once. It takes the tools on each carriage,
 * their blade depths, the mat, the tray, and whether each tool has cut data in the main scene. It
 * then picks one slide builder by cutter spec ID, and each builder appends slides in the order the
 * user performs the steps, so list order is display order. StopTasks, ResumeTasks and Dispose
 * touch the tool-loading child only if it already exists; Dispose also disconnects the active
 * Bluetooth device.
 */
using Newtonsoft.Json;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.ViewModels.BluetoothLE;
using DraveBex.ViewModels.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraveBex.Models.MatActTool;

namespace DraveBex.ViewModels.Send
{
    internal abstract class ConnectedViewModel : ViewModelBase, IDisposable
    {
        private readonly ICutJobManager cutJobManager;
        private readonly ISRTBluetoothManager btManager;
        /// <summary>
        /// tool2 is read only when the cutter supports a second carriage and otherwise stays null,
        /// which is why the builders null-check tool2 but dereference tool1 directly.
        /// </summary>
        private readonly ToolType tool1;
        private readonly ToolType tool2;
        /// <summary>
        /// Assigned only when the cutter reports tray support; otherwise it keeps the enum's
        /// default value, which the Curio 2 builder still compares against.
        /// </summary>
        private readonly TrayType trayType;
        private readonly CuttingMat cuttingMat;

        private bool isDisposed;

        // Child VM
        public LoadToolsViewModel LoadToolsContext => loadToolsContext.Value;
        /// <summary>
        /// Resolved from the locator on first access of the property, not at construction;
        /// IsValueCreated lets StopTasks, ResumeTasks and Dispose skip a child that was never shown
        /// instead of creating one just to stop it.
        /// </summary>
        private readonly Lazy<LoadToolsViewModel> loadToolsContext = new Lazy<LoadToolsViewModel>(
            ViewModelLocator.Resolve<LoadToolsViewModel>);

        public DetectMediaThicknessViewModel DetectMediaThicknessContext => detectMediaThicknessContext.Value;
        private readonly Lazy<DetectMediaThicknessViewModel> detectMediaThicknessContext = new Lazy<DetectMediaThicknessViewModel>(
            ViewModelLocator.Resolve<DetectMediaThicknessViewModel>);

        public ConnectElectrostaticViewModel LoadMatContext => loadMatContext.Value;
        /// <summary>
        /// Same view model type as ConnectElectrostaticContext, but backed by its own Lazy field
        /// that makes its own Resolve call.
        /// </summary>
        private readonly Lazy<ConnectElectrostaticViewModel> loadMatContext = new Lazy<ConnectElectrostaticViewModel>(
            ViewModelLocator.Resolve<ConnectElectrostaticViewModel>);

        public LoadMediaViewModel LoadMediaContext => loadMediaContext.Value;
        private readonly Lazy<LoadMediaViewModel> loadMediaContext = new Lazy<LoadMediaViewModel>(
            ViewModelLocator.Resolve<LoadMediaViewModel>);

        public ConnectElectrostaticViewModel ConnectElectrostaticContext => connectElectrostaticContext.Value;
        private readonly Lazy<ConnectElectrostaticViewModel> connectElectrostaticContext = new Lazy<ConnectElectrostaticViewModel>(
            ViewModelLocator.Resolve<ConnectElectrostaticViewModel>);


        /// <summary>
        /// Filled once by the constructor and never cleared, so each instance describes the job as
        /// it stood when the view model was built.
        /// </summary>
        public List<SendSlide> Slides { get; } = new List<SendSlide>();


        /// <summary>
        /// Falls back to an empty string when there is no tool, as for tool2 on a single-carriage
        /// cutter.
        /// </summary>
        public string Tool1Name => tool1?.Name ?? string.Empty;
        public string Tool2Name => tool2?.Name ?? string.Empty;


        public string BladeDepthTool1 { get; }
        /// <summary>
        /// Stays null when the cutter has no second carriage, because only the constructor's
        /// carriage-2 branch sets it.
        /// </summary>
        public string BladeDepthTool2 { get; }


        public string Cutter { get; private set; }

        /// <summary>
        /// Snapshots of the main scene taken in the constructor; the builders use them to show
        /// tool-specific slides only for tools that will actually cut something.
        /// </summary>
        public bool Tool1HasData { get; private set; }

        public bool Tool2HasData { get; private set; }



        public ConnectedViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.cutJobManager = cutJobManager;
            this.btManager = btManager;

            var job = cutJobManager.ActiveCutJob;
            var isCarriage2Supported = cutJobManager.ActiveCutJob.GetCutter.IsCarriage2Supported;
            var isTraySupported = cutJobManager.ActiveCutJob.GetCutter.IsTraySupported;

            Cutter = cutJobManager.ActiveCutJob.GetCutter.CutterSpecID;

            tool1 = job.GetTool(CutJob.TOOL1);
            // Depth times ten, truncated by the int cast rather than rounded; for example 0.35
            // becomes 3.5, then 3, then "3", and 1.29 becomes 12.9, then "12".
            this.BladeDepthTool1 = ((int)(job.GetMaterialSettings(CutJob.TOOL1).BladeDepth * 10f)).ToString();
            if (isCarriage2Supported)
            {
                tool2 = job.GetTool(CutJob.TOOL2);
                this.BladeDepthTool2 = ((int)(job.GetMaterialSettings(CutJob.TOOL2).BladeDepth * 10f)).ToString();
            }

            cuttingMat = job.CuttingMat;

            if (isTraySupported)
            {
                trayType = job.Tray.Type;
            }


            Tool1HasData = App.mainscene.HasAnyCutData(CutJob.TOOL1);
            Tool2HasData = App.mainscene.HasAnyCutData(CutJob.TOOL2);

            // Only the cameo4pro case uses this flag; the other Cameo cases pass false explicitly.
            bool isCameo4Pro = job.GetCutter.CutterSpecID == "cutter-cameo4pro";
            // Any mat type except None or Protector sends the user through the mat slides; with
            // either of those the builders show media-loading slides instead.
            bool isMatEnabled = job.CuttingMat.MatType != MatType.None && job.CuttingMat.MatType != MatType.Protector;

            // Several IDs share a builder (cameo5 with cameo5plus, portrait3 with portrait2, and
            // the older Cameos). An ID matching no case leaves Slides empty.
            switch (Cutter)
            {
                case "cutter-curio2":
                    AddCurio2Slides(isMatEnabled);
                    break;
                case "cutter-cameoProMk2":
                    AddCameoProMk2Slides(isMatEnabled);
                    break;
                case "cutter-cameo5":
                    AddCameo5Slides(isMatEnabled);
                    break;
                case "cutter-cameo5plus":
                    AddCameo5Slides(isMatEnabled);
                    break;
                case "cutter-cameo4pro":
                    AddCameoSlides(isMatEnabled, isCameo4Pro, job);
                    break;
                case "cutter-cameo4plus":
                    AddCameoSlides(isMatEnabled, false, job);
                    break;
                case "cutter-cameo4":
                    AddCameoSlides(isMatEnabled, false, job);
                    break;
                case "cutter-cameo3":
                    AddCameoSlides(isMatEnabled, false, job);
                    break;
                case "cutter-portrait4":
                    AddPortrait4Slides(isMatEnabled);
                    break;
                case "cutter-portrait3":
                case "cutter-portrait2":
                    AddPortraitSlides(isMatEnabled, job);
                    break;
            }

        }

        /// <summary>
        /// Pauses the tool-loading child's polling, which ResumeTasks restarts; neither creates the
        /// child if it has not been shown yet.
        /// </summary>
        public void StopTasks()
        {
            if (loadToolsContext.IsValueCreated)
            {
                loadToolsContext.Value.StopPolling();
            }
        }

        public void ResumeTasks()
        {
            if (loadToolsContext.IsValueCreated)
            {
                loadToolsContext.Value.StartPolling();
            }
        }

        /// <summary>
        /// With disposing false, managed cleanup is skipped, but the instance is still marked
        /// disposed so a later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (loadToolsContext.IsValueCreated)
                    {
                        loadToolsContext.Value.Dispose();
                    }

                    // Disposing this view model ends the cutter connection, so it must not be
                    // disposed while the connection is still needed elsewhere.
                    if (btManager.getActiveDevice() != null)
                    {
                        btManager.getActiveDevice().Disconnect();
                    }
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// this checks the material types associated with each tool to ensure the one that is going to cut it is a
        /// material type we know requires the user to check the material thickness
        /// </summary>
        private bool IsManualCheckMaterialThicknessRequired()
        {
            // Null when no material is assigned to that tool; the null checks below leave the
            // match false in that case.
            var material1 = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL1)?.Name;
            var material2 = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL2)?.Name;


            var match1 = false;
            var match2 = false;

            var tool1HasData = App.mainscene.HasAnyCutData(CutJob.TOOL1);
            var tool2HasData = App.mainscene.HasAnyCutData(CutJob.TOOL2);

            // Names are compared with exact, case-sensitive string equality against these entries.
            var matcheTable = new string[] { "v4_media_vinylGlitter", "v4_media_StickerPaperHolographic", "v4_media_Perspex", "v4_media_acetate_sheets" };

            if (material1 != null)
            {
                match1 = matcheTable.Any(x => material1.Equals(x));
            }
            if (material2 != null)
            {
                match2 = matcheTable.Any(x => material2.Equals(x));
            }

            // A listed material counts only if its tool has cut data; for example, a listed
            // material on tool1 with no tool1 cut data and no match on tool2 returns false.
            if ((match1 && tool1HasData) || (match2 && tool2HasData))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Curio 2 sequence: mat and tray choice, optional protective sheet and blade depth, tool
        /// loading, tray loading, media securing or electrostatic test, then optional thickness
        /// detection and foil.
        /// </summary>
        private void AddCurio2Slides(bool isMatEnabled)
        {
            if (!isMatEnabled)
            {
                Slides.Add(SendSlide.Curio2ChooseTray);
            }
            else
            {
                Slides.Add(SendSlide.Curio2PlaceMediaOnMat);
                Slides.Add(SendSlide.Curio2ChooseTray);
            }

            // Three tray outcomes follow. Electrostatic gets the protective sheet, electrostatic
            // tray and electrostatic on/test slides. Debris gets the debris tray and secure-media
            // slides. Any other tray value gets the debris tray slide followed by the
            // electrostatic on/test slides.
            if (trayType == TrayType.Electrostatic)
            {
                Slides.Add(SendSlide.Curio2UseProtectiveSheet);
            }

            if ((tool1.Adjustable && Tool1HasData) ||
                   (tool2 != null && tool2.Adjustable && Tool2HasData))
            {
                Slides.Add(SendSlide.AdjustBladeDepth);
            }

            Slides.Add(SendSlide.Curio2LoadTools);
            Slides.Add(SendSlide.Curio2LoadToolsContinued);
            // Any tray other than Electrostatic gets the debris-tray loading slide.
            if (trayType == TrayType.Electrostatic)
            {
                Slides.Add(SendSlide.Curio2LoadElectrostaticTray);
            }
            else
            {
                Slides.Add(SendSlide.Curio2LoadDebrisTray);
            }

            if (trayType == TrayType.Debris)
            {
                Slides.Add(SendSlide.Curio2SecureMediaDebrisTray);
            }
            else
            {
                Slides.Add(SendSlide.Curio2ElectrostaticOn);
                Slides.Add(SendSlide.Curio2ElectrostaticTest);
            }

            // Thickness detection is added for a listed material whose tool has cut data, or when
            // tool2 is a heat pen with cut data.
            if ((IsManualCheckMaterialThicknessRequired() == true) || (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData))
            {
                Slides.Add(SendSlide.Curio2DetectThicknessInfo);
                Slides.Add(SendSlide.Curio2DetectThicknessButtons);
            }

            // The heat pen foil step comes after thickness detection, so foil loading is the final
            // Curio 2 slide.
            if (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData)
            {
                Slides.Add(SendSlide.Curio2LoadFoil);
            }
        }

        /// <summary>
        /// Shared by Cameo 3, 4, 4 Plus and 4 Pro; isPro chooses the Pro-specific mat and media
        /// slides.
        /// </summary>
        private void AddCameoSlides(bool isMatEnabled, bool isPro, CutJob job)
        {
            if (isMatEnabled)
            {
                if (isPro)
                {
                    var isV24Mat = job.CuttingMat.MatType == MatType.Cameo24x24;
                    // Media wider than 584.2 in MediaSize units picks the XL placement slide, but
                    // only on the 24x24 mat.
                    var isXLargeMedia = job.MediaSpec.MediaSize.Width > 584.2f;
                    if (isV24Mat)
                    {
                        Slides.Add(isXLargeMedia ? SendSlide.Cameo4ProXLPlaceOnMat : SendSlide.Cameo4ProPlaceOnMat);
                    }
                    else
                    {
                        Slides.Add(SendSlide.PlaceMediaOnMat);
                    }
                    Slides.Add(isV24Mat ? SendSlide.Cameo4ProLoadLargeMat : SendSlide.Cameo4ProLoadMat);
                }
                else
                {
   
                        Slides.Add(SendSlide.PlaceMediaOnMat);
                        Slides.Add(SendSlide.LoadMat);
                }

            }
            else
            {
                // Without a mat, the only loading slide is the Pro or standard media slide.
                Slides.Add(isPro ? SendSlide.Cameo4ProMedia : SendSlide.Cameo4LoadMedia);
            }

            if ((tool1.Adjustable && Tool1HasData) ||
                   (tool2 != null && tool2.Adjustable && Tool2HasData))
            {
                
                // Cameo 3 gets the two-way blade adjustment slide; the other models in this
                // builder get the standard one.
                if (job.GetCutter.CutterSpecID == "cutter-cameo3")
                {
                    Slides.Add(SendSlide.AdjustBladeDepth2Ways);
                }
                else
                {
                    Slides.Add(SendSlide.AdjustBladeDepth);
                }
            }

            Slides.Add(SendSlide.LoadTools);
        }

        private void AddPortraitSlides(bool isMatEnabled, CutJob job)
        {
            if (isMatEnabled)
            {
                Slides.Add(SendSlide.PlaceMediaOnMat);
                Slides.Add(SendSlide.LoadMat);
            }
            else
            {
                Slides.Add(SendSlide.LoadMedia);
            }

            // Only tool1 is checked, since this builder handles no second carriage.
            if (tool1.Adjustable && Tool1HasData)
            {
                if (job.GetCutter.CutterSpecID == "cutter-portrait2")
                {
                    Slides.Add(SendSlide.AdjustBladeDepth2Ways);
                }
                else
                {
                    Slides.Add(SendSlide.AdjustBladeDepth);
                }
            }

            Slides.Add(SendSlide.LoadTools);
        }


        /// <summary>
        /// Portrait 4 places tool and heat pen steps before media and mat loading, unlike the older
        /// Portrait builder.
        /// </summary>
        private void AddPortrait4Slides(bool isMatEnabled)
        {
            if (tool1.Adjustable && Tool1HasData)
            {
                Slides.Add(SendSlide.AdjustBladeDepth);
            }

            Slides.Add(SendSlide.Portrait4LoadTools);

            // The extra tool slide appears only for a heat pen or engraving tool that has cut
            // data.
            if (tool1.Name == "tooltype-heatpen" || tool1.Name == "tooltype-engrave")
            {
                if (Tool1HasData)
                {
                    Slides.Add(SendSlide.Portrait4LoadToolsContinued);
                }
            }

            Slides.Add(SendSlide.Portrait4LoadToolsContinued2);

            if (tool1.Name == "tooltype-heatpen" && Tool1HasData)
            {
                Slides.Add(SendSlide.Portrait4Preheat);
            }

            // An electrostatic mat skips both the place-on-mat and load-mat slides and gets the
            // four electrostatic slides at the end instead.
            if (isMatEnabled && !cuttingMat.IsElectrostatic)
            {
                Slides.Add(SendSlide.PlaceMediaOnMat);
            }
            if (tool1.Name == "tooltype-heatpen" && Tool1HasData)
            {
                Slides.Add(SendSlide.Portrait4LoadFoil);
            }

            if (isMatEnabled)
            {

                if (!cuttingMat.IsElectrostatic)
                {
                    Slides.Add(SendSlide.Portrait4LoadMat);
                }
            }
            else
            {
                Slides.Add(SendSlide.Portrait4LoadMedia);
            }

            if (cuttingMat.IsElectrostatic)
            {
                Slides.Add(SendSlide.Portrait4ReleaseClips);
                Slides.Add(SendSlide.Portrait4ConnectElectrostatic);
                Slides.Add(SendSlide.Portrait4LoadElectrostatic);
                Slides.Add(SendSlide.Portrait4LoadElectrostatic2);
            }

        }

        /// <summary>
        /// Cameo 5 and 5 Plus: blade depth, tools, preheat, media placement, foil, optional roll
        /// feeding, then mat, media or electrostatic loading.
        /// </summary>
        private void AddCameo5Slides(bool isMatEnabled)
        {
            if ((tool1.Adjustable && Tool1HasData) ||
                   (tool2 != null && tool2.Adjustable && Tool2HasData))
            {
                Slides.Add(SendSlide.AdjustBladeDepth);
            }

            Slides.Add(SendSlide.Cameo5LoadTools);
            Slides.Add(SendSlide.Cameo5LoadToolsContinued);

            if (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData)
            {
                Slides.Add(SendSlide.Cameo5Preheat);
            }

            if (isMatEnabled && !cuttingMat.IsElectrostatic)
            {
                Slides.Add(SendSlide.PlaceMediaOnMat);
            }

            if (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData)
            {
                Slides.Add(SendSlide.Cameo5LoadFoil);
            }

            Material tool1Material = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL1);
            Material tool2Material = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL2);
            // Case-insensitive substring match on material names, so a name such as
            // "v4_media_vinylGlitter" counts as vinyl.
            var hasVinylMaterial = (tool1Material != null && tool1Material.Name.Contains("Vinyl", comparisonType: StringComparison.OrdinalIgnoreCase)) || (tool2Material != null && tool2Material.Name.Contains("Vinyl", comparisonType: StringComparison.OrdinalIgnoreCase));
            var hasHeatMaterial = (tool1Material != null && tool1Material.Name.Contains("Heat", comparisonType: StringComparison.OrdinalIgnoreCase)) || (tool2Material != null && tool2Material.Name.Contains("Heat", comparisonType: StringComparison.OrdinalIgnoreCase));
            // The four roll slides are added only when no mat is used and a tool's material name
            // contains Vinyl or Heat.
            if (!isMatEnabled && (hasVinylMaterial || hasHeatMaterial) && Cutter != "cutter-curio2")
            {
                Slides.Add(SendSlide.Cameo5ReleaseClipsRoll);
                Slides.Add(SendSlide.Cameo5OpenRoll);
                Slides.Add(SendSlide.Cameo5InsertRoll);
                Slides.Add(SendSlide.Cameo5LoadRoll);

            }

            if (isMatEnabled)
            {
                if (!cuttingMat.IsElectrostatic)
                {
                    Slides.Add(SendSlide.Cameo5LoadMat);
                }
            }
            else
            {
                Slides.Add(SendSlide.Cameo5LoadMedia);
            }

            // Electrostatic loading replaces the load-mat slide, which the block above skips for
            // electrostatic mats.
            if (cuttingMat.IsElectrostatic)
            {
                Slides.Add(SendSlide.Cameo5ConnectElectrostatic);
                Slides.Add(SendSlide.Cameo5LoadElectrostatic);
                Slides.Add(SendSlide.Cameo5LoadElectrostatic2);
            }
        }

        private void AddCameoSlidesNew(bool isMatEnabled)
        {
        }

        private void AddPortraitSlidesNew(bool isMatEnabled)
        {
        }

        /// <summary>
        /// Same shape as the Cameo 5 builder, with Mk2 slides and a three-step roll feeder sequence
        /// in place of the four-step roll sequence.
        /// </summary>
        private void AddCameoProMk2Slides(bool isMatEnabled)
        {
            if ((tool1.Adjustable && Tool1HasData) ||
                   (tool2 != null && tool2.Adjustable && Tool2HasData))
            {
                Slides.Add(SendSlide.AdjustBladeDepth);
            }

            Slides.Add(SendSlide.CameoProMK2LoadTools);
            Slides.Add(SendSlide.CameoProMK2LoadToolsContinued);


            if (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData)
            {
                Slides.Add(SendSlide.CameoProMK2Preheat);
            }

            if (isMatEnabled)
            {
                Slides.Add(SendSlide.CameoProMK2PlaceMediaOnMat);
            }

            if (tool2 != null && tool2.Name == "tooltype-heatpen" && Tool2HasData)
            {
                Slides.Add(SendSlide.CameoProMK2LoadFoil);
            }

            Material tool1Material = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL1);
            Material tool2Material = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL2);
            var hasVinylMaterial = (tool1Material != null && tool1Material.Name.Contains("Vinyl", comparisonType: StringComparison.OrdinalIgnoreCase)) || (tool2Material != null && tool2Material.Name.Contains("Vinyl", comparisonType: StringComparison.OrdinalIgnoreCase));
            var hasHeatMaterial = (tool1Material != null && tool1Material.Name.Contains("Heat", comparisonType: StringComparison.OrdinalIgnoreCase)) || (tool2Material != null && tool2Material.Name.Contains("Heat", comparisonType: StringComparison.OrdinalIgnoreCase));
            // Roll feeder slides are offered only when loading without a mat and a material name
            // contains Vinyl or Heat.
            if (!isMatEnabled && (hasVinylMaterial || hasHeatMaterial) && Cutter != "cutter-curio2")
            {
                Slides.Add(SendSlide.CameoProMK2AttachRollFeeder);
                Slides.Add(SendSlide.CameoProMK2InsertRoll);
                Slides.Add(SendSlide.CameoProMK2EnsureRoll);

            }

            if (isMatEnabled)
            {
                Slides.Add(SendSlide.CameoProMK2LoadMat);
            }
            else
            {
                Slides.Add(SendSlide.CameoProMK2LoadMedia);
            }

        }

        /// <summary>
        /// Public entry that runs the managed cleanup path and tells the runtime no finalizer call
        /// is needed.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }







    }
}
