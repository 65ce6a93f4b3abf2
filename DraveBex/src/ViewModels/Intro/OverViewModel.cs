/*
 * Drives the paged overview. A null navigation parameter marks a startup visit, which decides
 * whether Skip tries automatic login or goes back. Next advances the bound page Position by one,
 * with no upper bound checked here.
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
    partial class OverViewModel : ViewModelBase
    {
        private readonly ISettings settings;

        [ObservableProperty]
        private bool isStartup;

        [ObservableProperty]
        private int position;

        public OverViewModel(ISettings settings)
        {
            this.settings = settings;
        }

        public override Task InitializeAsync(object parameter)
        {
            // Any non-null parameter, whatever its value, counts as a visit from inside the app.
            IsStartup = parameter == null;
            return base.InitializeAsync(parameter);
        }

        [RelayCommand]
        private async Task Skip()
        {
            if (IsStartup)
                await NavigationService.TryAutoLogin();
            else
                await NavigationService.GoBackAsync();
        }

        [RelayCommand]
        private void Next()
        {
            // Goes through the generated property so the bound view is notified of the new page.
            Position++;
        }
    }
}
