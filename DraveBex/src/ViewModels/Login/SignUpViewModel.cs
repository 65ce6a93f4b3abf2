/*
 * Collects the sign-up form, refuses to continue until both agreements are checked, creates the
 * user through the cloud service and then hands off to automatic login. IsBusy and IsValid bracket
 * the cloud call so the page stays locked while it runs. Save and RestoreAsync round-trip the form
 * as strings, leaving out both passwords.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Acr.UserDialogs;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DraveBex.Localization;
using DraveBex.Resources;

using ValdaNex;

namespace DraveBex.ViewModels.Login
{
    /// <summary>
    /// Define the view model for the SignUpPage.
    /// </summary>
    internal partial class SignUpViewModel : ViewModelBase
    {
        #region フィールド

        private readonly ICloud cloud;

        /// <summary>
        /// User name.
        /// </summary>
        [ObservableProperty]
        private string userName = "";

        /// <summary>
        /// Sign-in e-mail address.
        /// </summary>
        [ObservableProperty]
        private string email = "";

        /// <summary>
        /// Login password.
        /// </summary>
        [ObservableProperty]
        private string password = "";

        /// <summary>
        /// Confirm password.
        /// </summary>
        [ObservableProperty]
        private string? confirmPassword;

        /// <summary>
        /// プライバシー条件に同意.
        /// </summary>
        [ObservableProperty]
        private bool privacyPolicyAgreed = false;

        /// <summary>
        /// 利用規約に同意.
        /// </summary>
        [ObservableProperty]
        private bool termsAndConditionsAgreed = false;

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
        /// Error message.
        /// </summary>
        [ObservableProperty]
        private string errorMessage = "";

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Initializes a new instance of the SignUpViewModel class.
        /// </summary>
        public SignUpViewModel(ICloud cloud) => this.cloud = cloud;

        #endregion

        /// <summary>
        /// Sign Up
        /// </summary>
        [RelayCommand]
        private async Task SignUp()
        {
            // Both flags must be true before any cloud call is made.
            if (!this.PrivacyPolicyAgreed || !this.TermsAndConditionsAgreed)
            {
                // Only one message is shown: with privacy unchecked and terms checked it names the
                // privacy policy; with terms unchecked, including when both are unchecked, it
                // names the terms.
                _ = await UserDialogs.Instance.AlertAsync(Translator.GetString(this.TermsAndConditionsAgreed ?
                    "ValidationErrorPrivacyPolicy" : "ValidationErrorTerms"));
                return;
            }
            else
            {
                // The finally block resets these flags on every exit from the try, including after
                // an exception.
                this.IsBusy = true;
                this.IsValid = false;

                try
                {
                    var user = await this.cloud.CreateUserAsync(this.UserName, this.Email, this.Password, false);

                    // A null user is reported as an unexpected response rather than thrown.
                    if (user is not null)
                    {
                        // "new" matches the case in LoginViewModel.InitializeAsync that picks the
                        // most recently used library and turns automatic login on.
                        await this.NavigationService.TryAutoLogin("new");
                    }
                    else
                    {
                        this.ErrorMessage = Lang.CloudUnexpectedResponseError;
                    }
                }
                catch (CloudLibraryException e)
                {
                    // Cloud errors go to ErrorMessage on the page, not to a dialog.
                    this.ErrorMessage = CloudExceptions.Translate(e);
                }
                finally
                {
                    this.IsBusy = false;
                    this.IsValid = true;
                }
            }
        }

        [RelayCommand]
        private Task ShowTerms(string parameter)
        {
            // HtmlViewModel shows the privacy policy only for "privacy"; any other parameter shows
            // the terms.
            return this.NavigationService.NavigateToAsync<HtmlViewModel>(parameter, false);
        }

        #region 状態保存関連
        /// <summary>
        /// IDictionary.Add throws if a key is already present, so the bag must not already hold
        /// these keys.
        /// </summary>
        public void Save(IDictionary<string, string> bag)
        {
            bag.Add(nameof(this.UserName), this.UserName);
            bag.Add(nameof(this.Email), this.Email);
            bag.Add(nameof(this.PrivacyPolicyAgreed), this.PrivacyPolicyAgreed.ToString());
            bag.Add(nameof(this.TermsAndConditionsAgreed), this.TermsAndConditionsAgreed.ToString());
        }

        /// <summary>
        /// Expects all four keys written by Save; a missing key throws, and Boolean.Parse reads the
        /// "True"/"False" text produced by ToString.
        /// </summary>
        public Task RestoreAsync(IDictionary<string, string> bag)
        {
            this.UserName = bag[nameof(this.UserName)];
            this.Email = bag[nameof(this.Email)];
            this.PrivacyPolicyAgreed = Boolean.Parse(bag[nameof(this.PrivacyPolicyAgreed)]);
            this.TermsAndConditionsAgreed = Boolean.Parse(bag[nameof(this.TermsAndConditionsAgreed)]);

            return Task.FromResult(true);
        }
        #endregion
    }
}
