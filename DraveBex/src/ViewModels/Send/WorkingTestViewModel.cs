/*
 * Runs a test cut as soon as the screen initializes, using the active cut job and device, and
 * exposes in-progress and complete flags for the view. Make then moves on to the action preview.
 * The flags change only after the awaited test cut returns, and the test is then counted in
 * analytics.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Nito.AsyncEx;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Resources;
using SkiaSharp;
using Xamarin.Forms;
using CutJob = DraveBex.Cutting.CutJob;

namespace DraveBex.ViewModels.Send
{
    partial class WorkingTestViewModel : WorkingViewModelBase
    {
        private readonly ISRTBluetoothManager btManager;

        [ObservableProperty]
        bool isJobInProgress;

        [ObservableProperty]
        bool isJobComplete;

        [ObservableProperty]
        bool onlyTest;

        public WorkingTestViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager) : base(cutJobManager)
        {
            this.btManager = btManager;
        }

        public override async Task InitializeAsync(object onlyTest)
        {
            IsJobComplete = false;
            IsJobInProgress = true;
            await cutJobManager.ActiveCutJob.TestCutSettings(btManager.getActiveDevice(), 0, false);
            IsJobInProgress = false;
            IsJobComplete = true;
            // OnlyTest stays false when the parameter is null; any non-null parameter must be a
            // boxed bool for this cast.
            OnlyTest = onlyTest != null && (bool)onlyTest;
            cutJobManager.Analytics.AddTest();
        }

        [RelayCommand]
        Task Make()
        {
            return NavigationService.NavigateToAsync<ActionPreViewModel>();
        }
    }
}
