/*
 * Code-behind for a page that shows a running cut job and passes user actions to the
 * WorkingViewModel it reads from BindingContext. It listens on MessagingCenter for two messages
 * from that view model. "ShowGpgl" reveals a frame holding the view model's GpglCode. A message
 * named after ConfirmConfig shows an alert and sends the answer back through the config's
 * callback. The confirm subscription follows OnParentSet, while "ShowGpgl" is subscribed in the
 * constructor, dropped when the code window closes, and subscribed again before a repeated job.
 */
using DraveBex.Resources.Animations;
using DraveBex.ViewModels.Send;
using ValdaNex;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkingView : ContentPage
    {
        public WorkingView()
		{
            InitializeComponent ();
            // Subscribed here so the first job can show its code; CloseGpglWindow removes this
            // subscription.
            MessagingCenter.Subscribe<WorkingViewModel>(this, "ShowGpgl", ShowGpglCode);
        }

		private void Cancel_Pressed(object sender, EventArgs e)
		{
            ((WorkingViewModel)BindingContext).ShowCancelJobPopup();
		}

        private async void Repeat_Pressed(object sender, EventArgs e)
        {
            // Resubscribe to gpgl code popup just in case
            MessagingCenter.Subscribe<WorkingViewModel>(this, "ShowGpgl", ShowGpglCode);

            await ((WorkingViewModel)BindingContext).StartCutJob();
        }

        private async void HandleConfirmDialog(WorkingViewModel sender)
        {
            var confirmConfig = sender.ConfirmConfig;
            var title = confirmConfig.Title;
            var message = confirmConfig.Message;
            var okText = confirmConfig.OkText;
            var cancelText = confirmConfig.CancelText;
            var onAction = confirmConfig.OnAction;

            // DisplayAlert yields true for okText and false for cancelText, and that bool is what
            // OnAction receives.
            bool result = await DisplayAlert(
                title,
                message,
                okText,
                cancelText
            );

            // Invoke the callback action
            onAction.Invoke(result);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page has been removed, so it stops showing confirm dialogs;
            // a new parent subscribes again.
            if (Parent is null)
            {
                // Page is being destroyed
                MessagingCenter.Unsubscribe<WorkingViewModel>(this, nameof(WorkingViewModel.ConfirmConfig));
            }
            else
            {
                // Page is being created
                MessagingCenter.Subscribe<WorkingViewModel>(this, nameof(WorkingViewModel.ConfirmConfig), HandleConfirmDialog);
            }
        }

        /// <summary>
        /// Back press opens the same cancel-job popup as the Cancel button instead of leaving the
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
		{
            ((WorkingViewModel)BindingContext).ShowCancelJobPopup();
            base.OnBackButtonPressed();
            return true; // Tell Android to cancel the default event
        }

        /// <summary>
        /// Analytics are tracked every time the page disappears, not only when it is removed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((WorkingViewModel)BindingContext).TrackAnalytics();
        }

        private void ShowGpglCode(WorkingViewModel model)
        {
            // "this" is the WorkingView page
            // "model" is the View Model, which we could just access with BindingContext as well
            TextLabel.Text = ((WorkingViewModel)BindingContext).GpglCode;
            GpglFrame.IsVisible = true;
        }

        private async void CopyGpgl(object sender, EventArgs e)
        {
            // Copies the label text, which holds the code most recently shown by ShowGpglCode.
            await Clipboard.SetTextAsync(TextLabel.Text);
        }

        private void CloseGpglWindow(object sender, EventArgs e)
        {
            GpglFrame.IsVisible = false;
            // Later "ShowGpgl" messages are ignored until Repeat_Pressed subscribes again.
            MessagingCenter.Unsubscribe<WorkingViewModel>(this, "ShowGpgl");
        }

        private void OnTappedOutsidePopup(object sender, EventArgs e)
        {
            // A tap outside the cancel-job popup shakes CancelJobFrame rather than dismissing it.
            LayoutAnimations.ShakeAnimation(CancelJobFrame, e);
        }

        private void DoNothing(object sender, EventArgs e)
        {
        }
    }
}
