/*
 * Lets the user nudge the cutter through the active cut job on the active Bluetooth device, then
 * continues to the working-test screen.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;

namespace DraveBex.ViewModels.Send
{
    partial class TestSettingsArrowsViewModel : ViewModelBase
    {
        private readonly ISRTBluetoothManager btManager;
        private readonly ICutJobManager cutJobManager;

        public TestSettingsArrowsViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.btManager = btManager;
            this.cutJobManager = cutJobManager;
        }

        [RelayCommand]
        Task Continue()
        {
            return NavigationService.NavigateToAsync<WorkingTestViewModel>();
        }

        /// <summary>
        /// Passes the command string through unchanged, together with whatever device the Bluetooth
        /// manager reports as active at the moment of the call.
        /// </summary>
        public async void Nudge(string command)
        {
            await cutJobManager.ActiveCutJob.Nudge(command, btManager.getActiveDevice());
        }
    }
}
