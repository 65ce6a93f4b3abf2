/*
 * Shows a popup listing the media types for the current machine and cutting mat, sizes it to the
 * screen, fades it in, and passes the chosen medium back to the arrange view model. The
 * constructor fills the list and then sizes the popup. SetPopupSize caps the height at half the
 * window, trimmed to whole rows, before running the opacity and scale animation. Picking the
 * custom entry switches to a custom media popup; otherwise the tray is hidden and a "MediaChanged"
 * message is sent before closing.
 */
using DraveBex.Models;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using System.Linq;
using System.Threading.Tasks;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeMediaPopupView : Popup
    {
        readonly ChangeMediaPopupViewModel viewModel;
        readonly ArrangeViewModel arrangeViewModel;

        internal ChangeMediaPopupView(ArrangeViewModel arrangeViewModel)
        {
            InitializeComponent();
            this.arrangeViewModel = arrangeViewModel;
            // The view model comes from the BindingContext that the XAML sets, so this must follow
            // InitializeComponent.
            viewModel = (ChangeMediaPopupViewModel)BindingContext;
            chooseMedia.ItemsSource = MediaSpec.GetMediaTypes(arrangeViewModel.MachineType, arrangeViewModel.CuttingMat.Name);
            // Not awaited, so the constructor returns before the animation finishes.
            SetPopupSize();
        }

        async Task ApplyAnimation()
        {
            // Opacity and scale rise together from zero in steps of 0.2, yielding briefly between
            // steps.
            for (double i = 0.0; i<=1; i += 0.2)
            {
                mediaPopupGrid.Opacity = i;
                mediaPopupGrid.Scale = i;
                await Task.Delay(1);
            }
        }
        async Task SetPopupSize()
        {
            var windowWidth = Application.Current.MainPage.Width;
            var windowHeight = Application.Current.MainPage.Height;

            double titleHeight = MediaPopupTitle.HeightRequest + 2;
            double rowHeight = 46.0;
            var mediaList = ((System.Collections.IEnumerable)chooseMedia.ItemsSource)
               .Cast<string>()
               .ToList();
            int totalItems = mediaList.Count();
            // Phones use 80% of the window width; other idioms use a fixed 350.
            double calculatedWidth = DeviceInfo.Idiom == DeviceIdiom.Phone ? windowWidth * 0.8 : 350;
            double calculatedHeight = titleHeight + totalItems * rowHeight;
            double maxHeight = windowHeight * 0.5;
            if (calculatedHeight > maxHeight)
            {
                calculatedHeight = SetPopupHeight(maxHeight, titleHeight, rowHeight);
            }
            Size = new Size(calculatedWidth, calculatedHeight);
            await ApplyAnimation();
        }

        double SetPopupHeight(double maxHeight, double titleHeight, double rowHeight)
        {
            // Keeps only whole rows. With maxHeight 400, title 42 and rows of 46, 358/46 is 7.78,
            // truncated to 7 rows, giving 42+322=364.
            var possibleRows = (int)((float)(maxHeight - titleHeight) / rowHeight);
            double height = possibleRows * rowHeight;
            return titleHeight + height;
        }

        void MediaSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selItem = chooseMedia.SelectedItem;

            // The custom entry opens another popup instead of applying a medium, and the return
            // skips the tray update and message.
            if (selItem?.ToString() == "media_custom")
            {
                Dismiss(null);
                Navigation.ShowPopup(new CustomMediaPopupView(arrangeViewModel));
                return;
            }
            else if (selItem != null)
            {
                arrangeViewModel.SetMediaFromPopup(selItem.ToString());
            }

            arrangeViewModel.IsMatMediaTrayVisible = false;
            arrangeViewModel.ShowMediaMatSelectorButton = true;
            MessagingCenter.Send(this, "MediaChanged");
            Dismiss(null);
        }
    }
}
