using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DraveBex.Cloud;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels.Intro;

using ValdaNex;

namespace DraveBex.ViewModels.Login
{
    /// <summary>
    /// Define the view model for the LoginPage.
    /// </summary>
    internal partial class LoginViewModel : ViewModelBase
    {
        #region フィールド

        /// <summary>
        /// E-mail address.
        /// </summary>
        [ObservableProperty]
        private string email = string.Empty;

        /// <summary>
        /// Password.
        /// </summary>
        [ObservableProperty]
        private string password = string.Empty;

        /// <summary>
        /// Error message.
        /// </summary>
        [ObservableProperty]
        private string errorMessage = string.Empty;

        /// <summary>
        /// New user or additional user flag.
        /// </summary>
        [ObservableProperty]
        private bool isAddUser = false;

        /// <summary>
        /// Remember password: the next start signs in by itself.
        /// </summary>
        [ObservableProperty]
        private bool rememberPassword = false;

        /// <summary>
        /// 有効フラグ.
        /// </summary>
        [ObservableProperty]
        private bool isValid = true;

        /// <summary>
        /// Busy flag.
        /// </summary>
        [ObservableProperty]
        private bool isBusy = false;

        /// <summary>
        /// 登録時に自動でログインさせるか.
        /// </summary>
        /// <remarks>true: パスワードはローカルに保存される。</remarks>
        private bool autoLogin = false;

        /// <summary>
        /// Cloud に対するアクセスを定義します.
        /// </summary>
        private DraveBex.Cloud.Login cloudLogin;

        #endregion

        /// <summary>
        /// Initializes a new instance of the LoginViewModel class.
        /// </summary>
        public LoginViewModel(ICloud cloud) => this.cloudLogin = new DraveBex.Cloud.Login(cloud);

        /// <summary>
        /// イントロページに遷移.
        /// </summary>
        /// <returns>The async.</returns>
        internal Task IntroAsync()
        {
            // While a login is running, navigation requests are ignored instead of queued.
            return (this.IsBusy) ? Task.CompletedTask : this.NavigationService.NavigateToAsync<OverViewModel>();
        }

        /// <summary>
        /// Navigate to the [Forgot Password] page.
        /// </summary>
        /// <returns>The async.</returns>
        internal Task GoToForgotPasswordAsync()
        {
            return (this.IsBusy) ? Task.CompletedTask : this.NavigationService.NavigateToAsync<ForgotPasswordViewModel>();
        }

        /// <summary>
        /// Navigate to the [Sign UP] page.
        /// </summary>
        /// <returns>The async.</returns>
        [RelayCommand]
        private Task GoToSignUp()
        {
            return (this.IsBusy) ? Task.CompletedTask : this.NavigationService.NavigateToAsync<SignUpViewModel>();
        }

        /// <summary>
        /// Login to cloud.
        /// </summary>
        internal async Task LoginAsync()
        {
            // The flags are set before the try, so the finally block always restores them,
            // including on the early return after success.
            this.IsBusy = true;
            this.IsValid = false;

            try
            {
                // Stored with the library by the sync that follows a successful login.
                this.cloudLogin.Cloud.FindLibraryByName(this.Email).IsAutoLoggedIn = this.RememberPassword;
                // autoLogin is passed through; per its field remarks, true means the password is
                // kept locally.
                if (await this.cloudLogin.LoginAsync(this.Email, this.Password, this.autoLogin))
                {
                    await this.NavigationService.GoBackToAsync<FlyoutViewModel>();
                    return;
                }

                // A failed login is reported through ErrorMessage; exceptions are not caught here
                // and propagate after the flags are reset.
                this.ErrorMessage = this.cloudLogin.ErrorMessage;
            }
            finally
            {
                this.IsBusy = false;
                this.IsValid = true;
            }
        }

        /// <summary>
        /// Execute the initialization process of the ViewModel.
        /// </summary>
        /// <param name="parameter">Explicit initial value.</param>
        /// <returns>Task item.</returns>
        public override Task InitializeAsync(object parameter)
        {
            // Reset on every initialization so the previous page's choice does not carry over.
            this.autoLogin = false;

            // Captured before the parameter may replace cloudLogin, so the library lookups below
            // use the constructor's cloud.
            var cloud = this.cloudLogin.Cloud;
            ICloudLibrary? library;

            // A Login object passed in replaces the constructor's instance; its library and error
            // message are reused.
            if (parameter is DraveBex.Cloud.Login cloudLogin)
            {
                this.cloudLogin = cloudLogin;
                library = this.cloudLogin.Library;
                this.ErrorMessage = this.cloudLogin.ErrorMessage;
            }
            else if ("add".Equals(parameter))
            {
                // "add" returns early: the fields are left empty and no automatic login is
                // attempted.
                this.IsAddUser = true;
                return Task.FromResult(true);
            }
            else if ("new".Equals(parameter))
            {
                // "new" always attempts an automatic login with the most recently used library.
                library = cloud.MostRecentlyUsedLibrary;
                this.autoLogin = true;
            }
            else if (parameter is null)
            {
                // With no parameter, the automatic login happens only if the library is flagged
                // for it.
                library = cloud.MostRecentlyUsedLibrary;
                if (library is not null)
                {
                    this.autoLogin = library.IsAutoLoggedIn;
                }
            }
            else
            {
                // Any other parameter is treated as a library name.
                library = cloud.FindLibraryByName(parameter.ToString()!);
                this.autoLogin = true;
            }

            if (library is null)
            {
                this.IsAddUser = true;
            }
            else
            {
                // No stored e-mail means the screen is shown in add-user mode.
                this.IsAddUser = string.IsNullOrEmpty(library.Email);
                this.Email = library.Email;
                this.RememberPassword = library.IsAutoLoggedIn;
                // An automatic login needs a stored password; without one the user types it.
                if (this.autoLogin && !string.IsNullOrEmpty(library.Password))
                {
                    this.Password = library.Password;
                    // LoginAsync sets IsBusy before its first await, so the page is already busy
                    // when this method returns.
                    _ = this.LoginAsync();  // 自動ログインは別タスクで実行
                }
            }

            return Task.FromResult(true);
        }

        #region 状態保存関連
        /// <summary>
        /// Password is never saved. Add throws if a key is already in the bag.
        /// </summary>
        public void Save(IDictionary<string, string> bag)
        {
            bag.Add(nameof(this.Email), this.Email);
            bag.Add(nameof(this.IsAddUser), this.IsAddUser.ToString());
        }

        public Task RestoreAsync(IDictionary<string, string> bag)
        {
            // Throws if a key is missing. bool.ToString writes "True"/"False", which Boolean.Parse
            // reads back.
            this.Email = bag[nameof(this.Email)];
            this.IsAddUser = Boolean.Parse(bag[nameof(this.IsAddUser)]);

            return Task.FromResult(true);
        }
        #endregion
    }
}
