/*
 * Shows a popup listing the tray types for the view model's machine type and applies the user's
 * pick to that view model. The constructor fills the list and then sizes the popup, which fades
 * and scales in afterwards. A selection updates the view model, sends the "TrayChanged" message
 * and closes the popup.
 */
using DraveBex.Models;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Arrange;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeBedPopupView : Popup
    {
        private readonly ArrangeViewModel arrangeViewModel;
        internal ChangeBedPopupView(ArrangeViewModel arrangeViewModel)
		{
            this.InitializeComponent();
            this.arrangeViewModel = arrangeViewModel;
            chooseBed.ItemsSource = TraySpec.GetTrayTypes(arrangeViewModel.MachineType);
            SetPopupSize();
        }

        private async Task ApplyAnimation()
        {
            for (double i = 0; i <= 1; i += 0.2)
            {
                bedPopupGrid.Opacity = i;
                bedPopupGrid.Scale = i;
                await Task.Delay(1);
            }
        }
        private async Task SetPopupSize()
        {
            double baseWidth = Application.Current.MainPage.Width;
            double baseHeight = Application.Current.MainPage.Height;

            // The list is sized at a fixed 46 per row, plus the title height.
            double titleHeight = BedPopupTitle.HeightRequest + 2;
            double rowHeight = 46;
            // Items are cast to string, so the tray list must hold strings.
            int rowCount = chooseBed.ItemsSource.Cast<string>().ToList().Count();

            // Phones get 80% of the page width; other devices get a fixed 350.
            double width = DeviceInfo.Idiom == DeviceIdiom.Phone ? baseWidth * 0.8 : 350;
            double height = titleHeight + (rowCount * rowHeight);

            if (height > baseHeight * 0.5)
            {
                height = SetPopupHeight(baseHeight * 0.5, titleHeight, rowHeight);
            }
            this.Size = new Size(width, height);

            await ApplyAnimation();
        }
        /// <summary>
        /// Drops partial rows so the list ends on a whole row; e.g. max 400, title 42: (358/46)
        /// truncates to 7 rows, giving 42 + 322 = 364.
        /// </summary>
        private double SetPopupHeight(double maxHeight, double titleHeight, double rowHeight)
        {
            double trimmedHeight = ((int)((maxHeight - titleHeight) / rowHeight)) * rowHeight;
            return titleHeight + trimmedHeight;
        }
        void TraySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var trayType = chooseBed.SelectedItem;
            // The tray is set only when an item is selected, but the flags, message and dismiss
            // below happen either way.
            if (trayType != null)
            {
                arrangeViewModel.SetTrayFromPopup(trayType.ToString());
            }
            arrangeViewModel.IsMatMediaTrayVisible = false;
            arrangeViewModel.ShowMediaMatSelectorButton = true;
            MessagingCenter.Send(this, "TrayChanged");

            Dismiss(null);
        }
    }
}
