using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;

using DraveBex.Resources;

using Xamarin.Forms;

namespace DraveBex.ViewModels.Login
{
    /// <summary>
    /// Define the view model for the HtmlPage.
    /// </summary>
    internal partial class HtmlViewModel : ViewModelBase
    {
        #region フィールド

        /// <summary>
        /// Page title.
        /// </summary>
        [ObservableProperty]
        private string? title;

        /// <summary>
        /// HTML data.
        /// </summary>
        [ObservableProperty]
        private WebViewSource? html;

        #endregion

        /// <summary>
        /// Opens another HtmlViewModel, with path becoming the parameter of its InitializeAsync.
        /// </summary>
        public async Task GoToAsync(string path) =>
            await this.NavigationService.NavigateToAsync<HtmlViewModel>(path, false);

        /// <summary>
        /// Execute the initialization process of the ViewModel.
        /// </summary>
        /// <param name="parameter">Explicit initial value.</param>
        /// <returns>Task item.</returns>
        public override Task InitializeAsync(object parameter)
        {
            // Only the exact string "privacy" selects the privacy policy; any other parameter,
            // including null, shows the terms.
            if ("privacy".Equals(parameter))
            {
                this.Title = Lang.PrivacyPolicyTitle;
                this.Html = new HtmlWebViewSource() { Html = Lang.PrivacyPolicyHtml };
            }
            else
            {
                this.Title = Lang.TermsTitle;
                this.Html = new HtmlWebViewSource() { Html = Lang.TermsHtml };
            }

            // Title and Html are set before the base initialization runs.
            return base.InitializeAsync(parameter);
        }
    }
}
