/*
 * Xamarin.Forms view that returns its carousel to the first item once detached from a parent, and
 * blocks the hardware back button.
 */
using DraveBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MakeItView : ConnectedView
    {
        public MakeItView()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            if (Parent == null)
            {
                // Reset on removal, so a later reattach starts at position 0.
                carousel.Position = 0;
            }

            base.OnParentSet();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so no back navigation occurs.
            return true;
        }
    }
}
