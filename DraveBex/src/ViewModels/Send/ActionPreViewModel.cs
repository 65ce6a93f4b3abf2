/*
 * Backs the preview screen shown before cutting. Mat, media and cutter are read live from the
 * active cut job, and cut types are written onto shapes in the shared App.mainscene. Cut-type
 * changes are bracketed by SetSelections(true) and SetSelections(false). A connection attempt
 * starts only when either tool has cut data, and a successful connection moves on to the MakeIt
 * screen.
 */
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Acr.UserDialogs;

using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Settings;
using DraveBex.Resources;
using SkiaSharp;

namespace DraveBex.ViewModels.Send
{
    internal partial class ActionPreViewModel : ConnectionViewModel
    {
        /// <summary>
        /// Stays 0 until SetTool is called. It chooses the tool and blade force in
        /// SetSelectedCutType and is passed on as the tool number.
        /// </summary>
        private int toolId;

        public CuttingMat CuttingMat { get { return cutJobManager.ActiveCutJob.CuttingMat; } }
        public MediaSpec MediaSpec { get { return cutJobManager.ActiveCutJob.MediaSpec; } }
        public CutterSpec Cutter { get { return cutJobManager.ActiveCutJob.GetCutter; } }

        [ObservableProperty]
        private bool isCarriage2Visible;

        /// <summary>
        /// The scene's selections are cleared as soon as the screen's view model is built.
        /// </summary>
        public ActionPreViewModel(ICutJobManager cutJobManager, ISettings settings, ISRTBluetoothManager btManager): base(cutJobManager, settings, btManager, "MakeItViewModel")
        {
            IsCarriage2Visible = cutJobManager.ActiveCutJob.GetCutter.IsCarriage2Supported;

            App.mainscene.Shapes.SetSelections(false);
        }


        public void SelectDefaultCut()
        {
            App.mainscene.Shapes.SetSelections(true);
            SetSelectedCutType(CutType.ct_edgecut1);
            App.mainscene.Shapes.SetSelections(false);
        }

        public int GetSelectedCutTypes()
        {
            int types = App.mainscene.GetSelectedCutType(MediaSpec.GetMediaRect(CuttingMat));
            return types;
        }

        public void ClearEdgeCuts()
        {
            App.mainscene.Shapes.SetSelections(true);
            SetSelectedCutType(CutType.ct_none);
            App.mainscene.Shapes.SetSelections(false);
        }

        public void SetTool( int toolId)
        {
            this.toolId = toolId;
        }

        private SKPoint GetMediaOffset()
        {
            // Without a mat, the paper is the media size at the origin; with one, it is the mat's
            // cut area.
            var paperRect = CuttingMat.IsNone ? 
                new SKRect(0, 0, MediaSpec.MediaSize.Width, MediaSpec.MediaSize.Height) : 
                CuttingMat.cutArea;

            return MediaSpec.GetMediaOffset(paperRect, CuttingMat.name);
        }

        /// <summary>
        /// Mirroring flips x and shifts by the media width, falling back to 297 when MediaSpec is
        /// null; the media offset is then added. With width 210 and offset (10, 5), mirrored x = 0
        /// maps to 220, x = 210 maps to 10, and y gains 5.
        /// </summary>
        private SKMatrix GetMediaOffsetMatrix()
        {
            var mediaOffset = GetMediaOffset();

            var matrix = SKMatrix.CreateIdentity();

            if (App.mainscene.IsMirrored)
                matrix = SKMatrix.CreateScaleTranslation(-1, 1, MediaSpec?.MediaSize.Width ?? 297, 0);

            matrix.TransX += mediaOffset.X;
            matrix.TransY += mediaOffset.Y;

            return matrix;
        }

        public void SetSelectedCutType(CutType cuttype, bool clearSelects = true)
        {
            // ct_none writes tool 0, an identity matrix and the default path cut type, and never
            // clears selections, whatever clearSelects says.
            if (cuttype== CutType.ct_none)
                App.mainscene.SetCutType(MediaSpec.GetMediaRect(CuttingMat), 0,
                                   SKMatrix.Identity, default(TalnoZo.Path.SCPathCutType));
            else
            {
                // Both edge-cut types map to cut_edge_selection; every other type maps to
                // cut_normal_selection.
                TalnoZo.Path.SCPathCutType newcuttype =
                    (cuttype == CutType.ct_edgecut1 || cuttype == CutType.ct_edgecut2) ?
                    TalnoZo.Path.SCPathCutType.cut_edge_selection : TalnoZo.Path.SCPathCutType.cut_normal_selection;

                bool md3Enabled = cutJobManager.ActiveCutJob.GetTool(toolId).SmartCutBlade;
                int bladeForce  = cutJobManager.ActiveCutJob.GetBladeForce(toolId);

                App.mainscene.SetCutType(MediaSpec.GetMediaRect(CuttingMat), (uint)toolId,
                                    GetMediaOffsetMatrix(), newcuttype, md3Enabled,bladeForce);

                if (clearSelects)
                {
                    App.mainscene.Shapes.SetSelections(false);
                }
            }
        }

        public void ClearSelections()
        {
            App.mainscene.Shapes.SetSelections(false);
        }

        public override  Task InitializeAsync(object parameter)
        {
            return base.InitializeAsync(parameter);
        }

        protected override Task OnConnection()
        {
            // Data for either TOOL1 or TOOL2 is enough to try a connection; with neither, only a
            // warning is shown.
            if (App.mainscene.HasAnyCutData(CutJob.TOOL1) || App.mainscene.HasAnyCutData(CutJob.TOOL2))
            {
                return TryConnect();
            }
            else
            {
                return UserDialogs.Instance.AlertAsync(Lang.NoShapesToCutWarningMessage);
            }
        }

        protected override void OnConnected()
        {
            NavigationService.NavigateToAsync<MakeItViewModel>();
        }

        [RelayCommand]
        private Task Help()
        {
            return OpenHelpAsync("go-action-preview");
        }
    }
}
