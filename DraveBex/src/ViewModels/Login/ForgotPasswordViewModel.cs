using System.Threading.Tasks;

using Acr.UserDialogs;

using CommunityToolkit.Mvvm.ComponentModel;

using DraveBex.Localization;

using ValdaNex;

namespace DraveBex.ViewModels.Login
{
    /// <summary>
    /// Define the view model for the ForgotPasswordPage.
    /// </summary>
    internal partial class ForgotPasswordViewModel : ViewModelBase
    {
        #region フィールド

        private readonly ICloud cloud;

        /// <summary>
        /// Busy flag.
        /// </summary>
        [ObservableProperty]
        private bool isBusy = false;

        /// <summary>
        /// E-mail address.
        /// </summary>
        [ObservableProperty]
        private string email = string.Empty;

        /// <summary>
        /// 有効フラグ.
        /// </summary>
        [ObservableProperty]
        private bool isValid = true;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Initializes a new instance of the ForgotPasswordViewModel class.
        /// </summary>
        /// <param name="cloud">Instance of the cloud service.</param>
        public ForgotPasswordViewModel(ICloud cloud) => this.cloud = cloud;

        #endregion

        #region メソッド

        /// <summary>
        /// Send an e-mail to the specified address.
        /// </summary>
        internal async Task SendEmailAsync()
        {
            // IsBusy and IsValid are both reset in the finally block, so a failed or thrown send
            // never leaves the form locked.
            try
            {
                this.IsBusy = true;
                this.IsValid = false;

                // パスワード再設定メール送信
                await this.cloud.SendForgotPasswordEmailAsync(this.Email);

                // Busy is cleared before the completion alert because the alert waits for the
                // user; the finally block repeats it for the failure path.
                this.IsBusy = false;

                await UserDialogs.Instance.AlertAsync(Translator.GetString("ForgotPasswordCompleted"));

                // Going back happens only after the alert is dismissed.
                await this.NavigationService.GoBackAsync();
            }
            catch (CloudLibraryException ex)
            {
                // Only CloudLibraryException is shown to the user; any other exception propagates
                // after the flags are reset.
                await UserDialogs.Instance.AlertAsync(CloudExceptions.Translate(ex));
            }
            finally
            {
                this.IsBusy = false;
                this.IsValid = true;
            }
        }

        #endregion
    }
}
