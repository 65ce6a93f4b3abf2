/*
 * Backs the intro screen. Two fonts-consent flags read and write settings directly, and a consent
 * popup flag is raised at construction when consent has not been remembered. Skip tries automatic
 * login and Next opens the overview pages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Navigation;
using DraveBex.Settings;
using System.Threading.Tasks;

namespace DraveBex.ViewModels.Intro
{
    partial class IntroViewModel : ViewModelBase
    {
        private readonly ISettings settings;

        public bool UseGoogleFonts
        {
            get { return settings.UseGoogleFonts; }
            // Writes straight through to settings without change notification, so a bound view
            // sees the new value only on its next read.
            set
            {
                settings.UseGoogleFonts = value;
            }
        }

        public bool RememberFontsConsent
        {
            get { return settings.RememberFontsConsent; }
            set
            {
                settings.RememberFontsConsent = value;

            }
        }

        [ObservableProperty]
        private bool showGoogleFontsConsentPopup;

        public IntroViewModel(ISettings settings)
        {
            this.settings = settings;
            if (!settings.RememberFontsConsent)
            {
                // Sets the field directly, so no change notification is raised during
                // construction.
                showGoogleFontsConsentPopup = true;
            }
        }

        [RelayCommand]
        private Task Skip()
        {
            return NavigationService.TryAutoLogin();
        }

        [RelayCommand]
        private Task Next()
        {
            return NavigationService.NavigateToAsync<OverViewModel>();
        }


    }
}
