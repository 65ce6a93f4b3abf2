/*
 * Drives the cut preview page. Canvas touches edit edge cuts through the canvas view, and buttons
 * pick a cut type or tool in the view model; each change repaints the canvas. The view model is
 * read from the binding context that InitializeComponent sets. The first Appearing picks a default
 * cut, fits the mat width and shows the cut buttons, then unsubscribes so this runs once.
 */
using DraveBex.Cutting;
using DraveBex.ViewModels.Send;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionPreView : ContentPageView
    {
        /// <summary>
        /// Set by the first press and never reset, so existing edge cuts are cleared only once per
        /// page instance.
        /// </summary>
        private bool editing = false;

        private readonly ActionPreViewModel viewModel;
        /// <summary>
        /// The cut buttons' starting Y offset from XAML; hiding slides them back to it.
        /// </summary>
        private readonly double cutButtonsTranslationY0;

        public ActionPreView()
        {
            this.InitializeComponent();

            this.viewModel = (ActionPreViewModel)BindingContext;

            this.cutButtonsTranslationY0 = this.cutButtons.TranslationY;

            CanvasView.IsCameoProMk2 = viewModel.Cutter.IsCameoProMk2;
            Appearing += ActionPreView_Appearing;


        }

        void showCutButtons(bool visible)
        {
            // IsEnabled doubles as the shown state, so repeated calls with the same value start no
            // new animation.
            if (cutButtons.IsEnabled != visible)
            {
                cutButtons.IsEnabled = visible;
                if (visible)
                {
                    // Durations scale with the distance left to go. At opacity 0.4, the fade takes
                    // 120 ms and the spring 150 ms, so a reversal mid-fade stays short.
                    var dCut = 1 - cutButtons.Opacity;
                    cutButtons.FadeTo(1, (uint)(200 * dCut));
                    cutButtons.TranslateTo(0, 0, (uint)(250 * dCut), Easing.SpringOut);
                }
                else
                {
                    var length = (uint)(cutButtons.Opacity * 200);
                    cutButtons.FadeTo(0, length);
                    cutButtons.TranslateTo(0, this.cutButtonsTranslationY0, length);
                }
            }
        }

        private void SKcanvas_Touch(object sender, SKTouchEventArgs e)
        {
            if (!editing && (e.ActionType == SKTouchAction.Pressed))
            {
                viewModel.ClearEdgeCuts();
                editing = true;
            }
            SKPoint p = new SKPoint();
            // A positive result means edge cuts changed; the point written to p is not used here.
            bool cutEdgesEdited = CanvasView.TouchActPreview(e, out p) > 0;

            if ((e.ActionType == SKTouchAction.Moved) || (e.ActionType == SKTouchAction.Pressed))
            {
                if (e.ActionType == SKTouchAction.Moved) this.showCutButtons(cutEdgesEdited);
                // Handling the press keeps the canvas receiving the moves that follow in the same
                // gesture.
                e.Handled = true;
            }
            CanvasView.InvalidateSurface();
        }

        private void Cut_Pressed(object sender, EventArgs e)
        {
            viewModel.SetSelectedCutType(CutType.ct_cut1);
            CanvasView.InvalidateSurface();
        }

        private void CutEdge_Pressed(object sender, EventArgs e)
        {
            viewModel.SetSelectedCutType(CutType.ct_edgecut1);
            CanvasView.InvalidateSurface();
        }

        private void DontCut_Pressed(object sender, EventArgs e)
        {
            viewModel.SetSelectedCutType(CutType.ct_none);
            CanvasView.InvalidateSurface();
        }

        private void ActionPreView_Appearing(object sender, EventArgs e)
        {
            viewModel.SelectDefaultCut();
            CanvasView.ZoomFitMatWidth();
            CanvasView.InvalidateSurface();
            Appearing -= ActionPreView_Appearing;
            this.showCutButtons(true);
        }

        private void Tool1_Pressed(object sender, EventArgs e)
        {
            // Highlights tool 1 and greys out tool 2 before selecting it in the view model.
            tool1_boxView.BackgroundColor = Color.FromHex("1DC1DD");
            Tool_1_Label.TextColor = Color.White;
            tool2_boxView.BackgroundColor = Color.White;
            Tool_2_Label.TextColor = Color.Gray;
            viewModel.SetTool(CutJob.TOOL1);
        }

        private void Tool2_Pressed(object sender, EventArgs e)
        {
            tool2_boxView.BackgroundColor = Color.FromHex("1DC1DD");
            Tool_2_Label.TextColor = Color.White;
            tool1_boxView.BackgroundColor = Color.White;
            Tool_1_Label.TextColor = Color.Gray;
            viewModel.SetTool(CutJob.TOOL2);
        }
    }
}
