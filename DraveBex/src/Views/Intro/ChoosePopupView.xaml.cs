/*
 * Sizes a popup listing the view model's cutters to fit the title plus one 60-unit row per cutter,
 * caps it at half the main page height, animates it in, and on selection passes the chosen
 * cutter's ID to the view model and dismisses.
 */
using System.Threading.Tasks;
using DraveBex.Cutting;
using DraveBex.ViewModels.Intro;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Intro {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePopupView : Popup {
        private ChoosePopupViewModel _viewModel;

        internal ChoosePopupView() {
            InitializeComponent();

            // This runs after InitializeComponent, and the cast throws unless the binding context
            // is a ChoosePopupViewModel by then.
            _viewModel = (ChoosePopupViewModel) BindingContext;
            chooseList.ItemsSource = _viewModel.CuttersList;
            SetPopupSize();
        }

        /// <summary>
        /// Makes an animation of the appearance of the popup.
        /// </summary>
        private async Task ApplyAnimation() {
            for (double i = 0.0; i <= 1.0; i += 0.2) {
                changeMachinePopupGrid.Opacity = i;
                changeMachinePopupGrid.Scale = i;
                await Task.Delay(1);
            }
        }

        /// <summary>
        /// Set the size of the popup based on content.
        /// </summary>
        private async Task SetPopupSize() {
            var mainPage = Application.Current.MainPage;
            double titleHeight = ChooseMachinePopupTitle.HeightRequest + 2;
            double cellHeight = 60;
            int itemCount = _viewModel.CuttersList.Count;

            // Phones use 80% of the main page width, and other idioms use a fixed 350.
            double popupWidth = DeviceInfo.Idiom == DeviceIdiom.Phone ? mainPage.Width * 0.8 : 350;
            double popupHeight = titleHeight + itemCount * cellHeight;
            double maxHeight = mainPage.Height * 0.5;

            // When the popup is too tall, it shrinks to a whole number of rows so that no row is
            // cut off.
            if (popupHeight > maxHeight) {
                popupHeight = SetPopupHeight(maxHeight, titleHeight, cellHeight);
            }

            Size = new Size(popupWidth, popupHeight);
            await ApplyAnimation();
        }

        private double SetPopupHeight(double maxHeight, double titleHeight, double rowHeight) {
            // For example, with maxHeight 300 and titleHeight 42, (300 - 42) / 60 = 4.3 truncates
            // to 4 rows, giving 42 + 240 = 282.
            int rowsToShow = (int) ((float) (maxHeight - titleHeight) / rowHeight);

            return titleHeight + rowsToShow * rowHeight;
        }

        private void CutterList_ItemSelected(object sender, SelectionChangedEventArgs e) {
            // Only the first selected item is used, and it must be a CutterSpec.
            var cutter = (CutterSpec) e.CurrentSelection[0];
            
            _viewModel.SetNewCutterSpec(cutter.CutterSpecID);
            Dismiss(null);
        }
    }
}
