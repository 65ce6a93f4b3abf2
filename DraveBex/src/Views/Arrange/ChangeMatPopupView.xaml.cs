/*
 * Shows a list of cutting mats in a popup that sizes itself to the screen and animates in. When a
 * mat is picked, it passes the mat to the arrange view model, hides the mat tray, sends a
 * "MatChanged" message and closes. The constructor fills the list before sizing because the height
 * depends on the item count.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraveBex.Models;
using DraveBex.ViewModels.Arrange;
using System.Linq;
using System.Threading.Tasks;
using DraveBex.ViewModels;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeMatPopupView : Popup
    {
        readonly ChangeMatPopupViewModel viewModel;
        readonly ArrangeViewModel arrangeViewModel;

        internal ChangeMatPopupView (ArrangeViewModel arrangeViewModel)
		{
			InitializeComponent ();
            this.arrangeViewModel = arrangeViewModel;
            // The view model is the BindingContext created by the XAML, so this must come after
            // InitializeComponent.
            viewModel = (ChangeMatPopupViewModel)BindingContext;
            chooseMat.ItemsSource = viewModel.GetCuttingMats();
            // Not awaited, so sizing and the entry animation run without blocking construction.
            _ = SetPopupSize();
		}

        async Task ApplyAnimation()
        {
            // Raises opacity and scale together in 0.2 steps, pausing briefly between each.
            for (var i = 0.0; i <= 1; i+=0.2)
            {
                matPopupGrid.Opacity = i;
                matPopupGrid.Scale = i;
                await Task.Delay(1);
            }
        }

        async Task SetPopupSize()
        {
            double screenWidth = Application.Current.MainPage.Width;
            double screenHeigth = Application.Current.MainPage.Height;
            double titleHeight = MatPopupTitle.HeightRequest + 2;
            double rowHeight = 46;
            // Assumes every list item is a string.
            var numberOfMats = chooseMat.ItemsSource.Cast<string>().ToList().Count();

            // Phones get 80% of the page width; other idioms get a fixed 350.
            var popupWidth  = DeviceInfo.Idiom == DeviceIdiom.Phone ? screenWidth * 0.8 : 350;
            var popupHeight = (titleHeight + numberOfMats * rowHeight) ;
            var maxHeight   = screenHeigth * 0.5;

            if(popupHeight > maxHeight)
            {
                popupHeight = SetPopupHeight(maxHeight, titleHeight, rowHeight);
            }

            base.Size = new Size(popupWidth, popupHeight);
            await ApplyAnimation();
        }

        double SetPopupHeight(double maxHeight, double titleHeight, double rowHeight)
        {
            // Truncates to whole rows, e.g. max 400, title 42, row 46: 358/46 = 7.78, giving 7
            // rows = 322, so the height is 364.
            var numeric = (int)((float)(maxHeight - titleHeight)/ rowHeight) * rowHeight;
            return titleHeight + numeric ;
        }


        void MatSelectionChanged(object sender, System.EventArgs e)
        {
            string selection = chooseMat.SelectedItem.ToString();
            // For a Curio2 cutter with the debris tray, choosing "None" maps to the "Protector"
            // mat instead.
            if (selection.Contains("None") && viewModel.Cutter.IsCurio2 && viewModel.Tray == TrayType.Debris)
            {
                arrangeViewModel.SetMatFromPopup(viewModel.GetMatTypeFromString("Protector"));
            }
            else
            {
                arrangeViewModel.SetMatFromPopup(viewModel.GetMatTypeFromString(selection));
            }
            
            arrangeViewModel.IsMatMediaTrayVisible = false;
            arrangeViewModel.ShowMediaMatSelectorButton = true;
            MessagingCenter.Send(this, "MatChanged");
            Dismiss(null);
        }
    }
}
