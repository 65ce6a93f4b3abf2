/*
 * Exposes a single observable signing-in flag for the splash screen; the constructor does nothing
 * else.
 */
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdaNex;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveBex.ViewModels.Intro
{
    partial class SplashViewModel : ViewModelBase
    {
        [ObservableProperty]
        private bool signingIn;

        public SplashViewModel() { }
    }
}
