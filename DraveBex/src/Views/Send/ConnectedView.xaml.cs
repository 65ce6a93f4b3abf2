/*
 * Ties a connected view model's background tasks to page visibility: they resume on appearing and
 * stop on disappearing. Other binding contexts are ignored.
 */
using DraveBex.ViewModels.Send;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    public class ConnectedView : ContentPageView
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = BindingContext as ConnectedViewModel;
            viewModel?.ResumeTasks();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var viewModel = BindingContext as ConnectedViewModel;
            viewModel?.StopTasks();
        }

    }
}
