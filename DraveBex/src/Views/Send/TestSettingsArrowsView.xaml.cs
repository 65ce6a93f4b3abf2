/*
 * Forwards arrow presses to the page's view model: a press passes the pressed element's ClassId to
 * Nudge, and a release passes "stop".
 */
using DraveBex.ViewModels.Send;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSettingsArrowsView : ContentPage
    {
        public TestSettingsArrowsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be a TestSettingsArrowsViewModel, or this cast throws
        /// InvalidCastException.
        /// </summary>
        private void ArrowPressed(object sender, EventArgs e)
        {
            ((TestSettingsArrowsViewModel)BindingContext).Nudge(((Element)sender).ClassId);
        }

        /// <summary>
        /// Ignores which arrow was released and sends the same "stop" for every one.
        /// </summary>
        private void ArrowReleased(object sender, EventArgs e)
        {
            ((TestSettingsArrowsViewModel)BindingContext).Nudge("stop");
        }
    }
}
