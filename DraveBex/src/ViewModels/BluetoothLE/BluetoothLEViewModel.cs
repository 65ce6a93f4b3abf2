/*
 * Runs the Bluetooth LE cutter-selection screen. It lists the cutters the Bluetooth manager
 * reports, connects to the one the user picks, and checks that cutter's firmware before marking it
 * connected. The constructor subscribes to the manager's scan-status and device-found events.
 * InitializeAsync creates FoundCutters and starts a scan through ScanClicked, and those events
 * then fill the list. Picking a row goes through SelectedNewCutter, which may first ask to switch
 * the job's machine type; otherwise OnSelectedCutterChanged connects and Device_StateChanged
 * reacts to the outcome. The selectedDevice field is kept in step with the manager's active and
 * last connected device, and Dispose removes the event handlers.
 */
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Analytics;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels.Send;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveBex.ViewModels.BluetoothLE
{
    internal partial class BluetoothLEViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Supplies the active cut job whose cutter spec each device's name is compared against.
        /// </summary>
        private readonly ICutJobManager cutJobManager;
        private ISettings settings;
        private readonly ISRTBluetoothManager myBTManager;
        /// <summary>
        /// The device this screen is connected or connecting to. InitializeAsync restores it from
        /// the manager's last connected device, and every failure path sets it back to null.
        /// </summary>
        private ISRTBluetoothDevice selectedDevice;
        /// <summary>
        /// Read only by HasDeviceWarning; while it is null, no device is flagged.
        /// </summary>
        private IList<string> knownBTDevices;
        /// <summary>
        /// Set by Dispose and checked by the firmware-check continuation, which can finish after
        /// disposal.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Rows shown in the device list; the attribute generates a FoundCutters property that
        /// raises change notifications.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<BTCutter> foundCutters;

        /// <summary>
        /// Bound to the list's selection. A new non-null value runs the mismatch check and then the
        /// connection logic. Setting null through DeselectCutter only clears the selection, because
        /// OnSelectedNewCutterChanged ignores null.
        /// </summary>
        public object SelectedNewCutter
        {
            get
            {
                return selectedNewCutter;
            }
            set
            {
                if (SetProperty(ref selectedNewCutter, value, nameof(SelectedNewCutter)))
                {
                    OnSelectedNewCutterChanged(value);
                }
            }
        }

        /// <summary>
        /// Each change is written straight to settings. The constructor sets it to true, which
        /// differs from the false default, so settings.AutoConnect becomes true whenever this view
        /// model is built.
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                return autoConnect;
            }
            set
            {
                if (SetProperty(ref autoConnect, value, nameof(AutoConnect)))
                {
                    OnAutoConnectChanged(value);
                }
            }
        }

        private void OnSelectedNewCutterChanged(object value)
        {
            // Connecting starts only when CheckSelectedCutterIssues did not open a dialog; when it
            // did, the dialog's handler deselects the row instead.
            if (value != null && !CheckSelectedCutterIssues((BTCutter)value))
                OnSelectedCutterChanged((BTCutter)value);
        }

        private void OnAutoConnectChanged(bool value)
        {
            settings.AutoConnect = value;
        }

        [RelayCommand]
        private Task Help()
        {
            return OpenHelpAsync("silhouette-go-connect-to-machine");
        }

        /// <summary>
        /// Returns true when it has shown a confirm dialog, so the caller skips connecting. That
        /// happens when the row carries a warning or its name maps to a cutter spec other than the
        /// active job's, unless the screen was opened with the FlyoutViewModel path. From that path
        /// a mismatched cutter connects without asking.
        /// </summary>
        private bool CheckSelectedCutterIssues(BTCutter cutter)
        {
            if (cutter.Warning || CutterSpec.CreateFromDeviceName(cutter.Name).CutterSpecID != cutJobManager.ActiveCutJob.GetCutter.CutterSpecID)
            {
                if (continueButtonPath != "FlyoutViewModel")
                {
                    var cutteSpec = CutterSpec.CreateFromDeviceName(cutter.Name);
                    // Worked out before the cutter changes, so the dialog can add the
                    // unsupported-mat sentence and the handler knows whether the mat must be
                    // reset.
                    bool unsupportedMat = !cutteSpec.IsMatSupported(cutJobManager.ActiveCutJob.CuttingMat.MatType);
                    ConfirmConfig confirmConfig = new ConfirmConfig()
                    {
                        Message = string.Format(Lang.MachineTypeMismatchMessage, cutter.Name),
                        CancelText = Lang.Cancel,
                        OnAction = async (bool confirm) =>
                        {
                            // The row is deselected whatever the answer, so this selection never
                            // starts a connection.
                            DeselectCutter();
                            if (confirm)
                            {
                                // Confirming switches the job and the saved machine type to the
                                // selected device's spec, then announces the change; it does not
                                // connect.
                                cutJobManager.ActiveCutJob.SetCutter(cutteSpec.CutterSpecID);
                                // The cutterChanged message tells subscribers that the job's cutter changed.
                                settings.MachineType = cutteSpec.CutterSpecID;
                                MessagingCenter.Send(this, "cutterChanged");

                                // The warning no longer applies, because the device now matches
                                // the job's cutter.
                                if (cutter.Warning)
                                    SetDeviceWarning(cutter.Name, false);
                                if (unsupportedMat)
                                {
                                    // The new cutter cannot take the current mat, so the saved mat
                                    // and media sizes are cleared and the job gets that cutter's
                                    // default mat before returning to the arrange screen.
                                    settings.MatSize = null;
                                    settings.MediaSize = null;
                                    cutJobManager.ActiveCutJob.SetDefaultMatForCutter();
                                    await NavigationService.GoBackToAsync<Arrange.FlyoutViewModel>();
                                }
                                else
                                {
                                    await NavigationService.GoBackToAsync<Arrange.FlyoutViewModel>();
                                }
                            }
                        },
                    };
                    // Only the message differs between the two cases; the OK button returns to the
                    // arrange screen either way.
                    if (unsupportedMat)
                    {
                        confirmConfig.Message += $"\n{string.Format(Lang.MachineTypeMismatchUnsupportedMatMessage, cutter.Name)}";
                        confirmConfig.OkText = Lang.ReturnToArrange;
                    }
                    else
                    {
                        confirmConfig.OkText = Lang.ReturnToArrange;
                    }
                    // Confirm is not awaited; the answer arrives later through OnAction.
                    UserDialogs.Instance.Confirm(confirmConfig);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a device whose UID is in knownBTDevices and whose name maps to a cutter
        /// spec other than the active job's. InitializeAsync and ScanClicked use it to flag the
        /// active device's row.
        /// </summary>
        public bool HasDeviceWarning(ISRTBluetoothDevice device)
        {
            if (knownBTDevices != null)
            {
                return (knownBTDevices.Contains(device.UID) && CutterSpec.CreateFromDeviceName(device.Name).CutterSpecID != cutJobManager.ActiveCutJob.GetCutter.CutterSpecID);
            }
            return false;
        }

        public void DeselectCutter()
        {
            SelectedNewCutter = null;
        }

        private void OnSelectedCutterChanged(BTCutter cutter)
        {
            // If a new Bluetooth device is selected, disconnect from the previous one, if any
            if (selectedDevice != null && cutter.BluetoothId != selectedDevice.UID)
            {
                // Also forgets the saved last device and resets the row icons before the new
                // device is activated.
                selectedDevice.Disconnect();
                myBTManager.SaveLastConnectedDevice(null);
                selectedDevice = null;
                UpdatePairedIcon();
            }

            // The manager looks the device up by name. If getActiveDevice then returns null,
            // nothing more happens and the row stays selected.
            myBTManager.setActiveDevice(cutter.Name);
            ISRTBluetoothDevice newDevice = myBTManager.getActiveDevice();

            if (newDevice != null)
            {
                // enableAndRun reports through the callback whether Bluetooth is usable, and only
                // Ok starts a connection.
                myBTManager.enableAndRun((m, result) =>
                {
                    if (result == StateChangeResult.Ok)
                    {
                        // IsBusy stays true until Device_StateChanged handles a final state. The
                        // handler moves from the old device to the new one, so only one device
                        // reports here.
                        IsBusy = true;
                        IsConnected = false;
                        if (selectedDevice != null)
                        {
                            selectedDevice.StateChanged -= Device_StateChanged;
                        }
                        selectedDevice = newDevice;
                        myBTManager.SaveLastConnectedDevice(newDevice);
                        settings.LastConnectedCutter = newDevice.Name;
                        newDevice.StateChanged += Device_StateChanged;
                        m.connectToActiveDevice();
                    }
                    else if (result == StateChangeResult.UserActionRequired)
                    {
                        // When the user must turn Bluetooth on, they are told so, and the
                        // selection and any previous device are dropped, as in the other failure
                        // branch.
                        _ = UserDialogs.Instance.Alert(Lang.EnableBlueetoothManuallyPrompt);
                        DeselectCutter();
                        selectedDevice?.Disconnect();
                        myBTManager.SaveLastConnectedDevice();
                        selectedDevice = null;
                    }
                    else
                    {
                        DeselectCutter();
                        selectedDevice?.Disconnect();
                        myBTManager.SaveLastConnectedDevice();
                        selectedDevice = null;
                    }
                });
            }
        }

        /// <summary>
        /// Set from InitializeAsync's argument. "FlyoutViewModel" turns off mismatch checks and
        /// warnings and makes Continue go back. "TestSettingsViewModel" sends Continue to that
        /// screen, and any other value sends it to MakeItViewModel.
        /// </summary>
        private string continueButtonPath = "";

        private readonly ImageSource noSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal0.png");
        private readonly ImageSource veryWeakSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal1.png");
        private readonly ImageSource weakSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal2.png");
        private readonly ImageSource goodSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal3.png");
        private readonly ImageSource veryGoodSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal4.png");
        private readonly ImageSource excellentSignalImage = ImageSource.FromResource("DraveBex.Resources.Images.signal4.png");
        private readonly ImageSource pairedImage = ImageSource.FromResource("DraveBex.Resources.Images.paired.png");
        private readonly ImageSource notPairedImage = ImageSource.FromResource("DraveBex.Resources.Images.unpaired.png");

        /// <summary>
        /// Both manager events are subscribed here and removed only in Dispose.
        /// </summary>
        public BluetoothLEViewModel(ICutJobManager cutJobManager, ISettings settings, ISRTBluetoothManager btManager)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
            myBTManager = btManager;
            AutoConnect = true;
            btManager.StatusUpdated += BtManager_StatusUpdated;
            btManager.DeviceFound += BtManager_DeviceFound;
        }

        private void BtManager_StatusUpdated(object sender, ManagerStatusUpdatedEventArgs e)
        {
            // IsScanning follows the manager's scan start and stop reports.
            if (e.Status == ManagerStatusUpdate.ScanStarted)
            {
                IsScanning = true;
            }
            else if (e.Status == ManagerStatusUpdate.ScanStopped)
            {
                IsScanning = false;
                // After a scan, the no-devices alert shows only when the manager reports no
                // devices and the list is empty as well.
                if (!myBTManager.foundDevices() && FoundCutters.Count() == 0)
                {
                    _ = UserDialogs.Instance.Alert(Lang.NoBTdevicesMessage, Lang.NoBTdevicesTitle);
                }
            }
        }

        /// <summary>
        /// The paired icon is chosen by comparing the device with the manager's active device at
        /// the moment the row is built.
        /// </summary>
        private BTCutter MakeFoundCutter(ISRTBluetoothDevice device, int rssi)
        {
            var signalImage = GetSignalStrengthImage(rssi);
            var isPairedImage = GetIsPairedImage(device);
            return new BTCutter
            {
                Name = device.Name,
                BluetoothId = device.UID,
                SignalStrengthImage = signalImage,
                BluetoothConnectionImage = isPairedImage,
            };
        }

        /// <summary>
        /// Buckets the RSSI in dBm: above -50 is excellent, above -60 very good, above -80 good,
        /// above -100 weak, anything lower very weak. For example, -72 gives good, and exactly -80
        /// gives weak because the test is strict. The RSSI of 0 that ScanClicked uses for
        /// selectedDevice gives excellent.
        /// </summary>
        private ImageSource GetSignalStrengthImage(int rssi)
        {
            ImageSource retVal;
            if (rssi > -80)
            {
                if (rssi > -50)
                {
                    retVal = excellentSignalImage;
                }
                else if (rssi > -60)
                {
                    retVal = veryGoodSignalImage;
                }
                else
                {
                    retVal = goodSignalImage;
                }
            }
            else
            {
                if (rssi > -100)
                {
                    retVal = weakSignalImage;
                }
                else
                {
                    retVal = veryWeakSignalImage;
                }
            }
            return retVal;
        }

        private ImageSource GetIsPairedImage(ISRTBluetoothDevice device)
        {
            // Compares references, so a row shows as paired only when it is built from the same
            // object the manager holds as active.
            if (myBTManager.getActiveDevice() == device)
            {
                return pairedImage;
            }
            else
            {
                return notPairedImage;
            }
        }

        /// <summary>
        /// Rows added here keep the RSSI from this report; later reports for the same UID do not
        /// refresh the row.
        /// </summary>
        private void BtManager_DeviceFound(object sender, DeviceFoundEventArgs e)
        {
            if (e.Device != null && FoundCutters?.Any(cutter => cutter.BluetoothId == e.Device.UID) == false)
            {
                // FoundCutters is null until InitializeAsync creates it, so devices reported
                // before then are dropped. A cutter listed already (the last selected one, which
                // ScanClicked lists) is not listed again.
                FoundCutters.Add(MakeFoundCutter(e.Device, e.Rssi));
            }
        }

        private void Device_StateChanged(object sender, BluetoothState state)
        {
            // Events from any device other than the manager's active one unsubscribe that device
            // and are ignored.
            if (sender != myBTManager.getActiveDevice())
            {
                ((ISRTBluetoothDevice)sender).StateChanged -= Device_StateChanged;
                return;
            }
            switch (state)
            {
                // These intermediate states leave the subscription in place; any other state
                // reaches the unsubscribe after the switch.
                case BluetoothState.New:
                case BluetoothState.Connecting:
                case BluetoothState.Bonding:
                    return;
                case BluetoothState.ConnectionFailed:
                case BluetoothState.Error:
                case BluetoothState.Disconnected:
                case BluetoothState.Disconnecting:
                case BluetoothState.UnknownError:
                case BluetoothState.DeviceDisconnected:
                case BluetoothState.DeviceDisconnectedOutOfRange:
                    {
                        // A failure or disconnect clears busy and connected, alerts with the
                        // device's name, and forgets the selection and the last connected device.
                        IsBusy = false;
                        IsConnected = false;
                        _ = UserDialogs.Instance.Alert(Lang.BluetoothLEError, myBTManager.getActiveDevice().Name);
                        DeselectCutter();
                        selectedDevice?.Disconnect();
                        myBTManager.SaveLastConnectedDevice();
                        selectedDevice = null;
                        UpdatePairedIcon();
                        break;
                    }
                case BluetoothState.Connected:
                    {
                        // The firmware check decides the outcome. IsConnected becomes true only
                        // through Connect, either after an up-to-date result or after the user
                        // declines an update.
                        Firmware cutterFW = new Firmware(myBTManager.getActiveDevice(), this.settings);
                        cutterFW.CheckFirmwareVersion().ContinueWith(completed =>
                        {
                            // Runs synchronously on the thread that completes the check, and does
                            // nothing if the view model was disposed meanwhile.
                            if (isDisposed)
                            {
                                return;
                            }
                            IsBusy = false;
                            if (completed.Status == TaskStatus.Faulted)
                            {
                                DeselectCutter();
                                selectedDevice?.Disconnect();
                                myBTManager.SaveLastConnectedDevice();
                                selectedDevice = null;
                                UpdatePairedIcon();
                                _ = UserDialogs.Instance.Alert(Lang.BluetoothLEError, myBTManager.getActiveDevice().Name);
                            }
                            else if (completed.Status == TaskStatus.RanToCompletion
                                && completed.Result.HasFlag(FirmwareVersionCheckResult.Updated))
                            {
                                cutterFW.SaveFirmwareSettings();
                                Connect();
                                UpdatePairedIcon();
                            }
                            else
                            {
                                // Otherwise the user is asked to update, with wording chosen by
                                // UpdateIsCritical.
                                ConfirmConfig confirmConfig = new ConfirmConfig()
                                {
                                    Message = $"{Lang.UpdateFirmwarePrompt}\n{(cutterFW.UpdateIsCritical ? Lang.UpdateFirmwarePromptCritical : Lang.UpdateFirmwarePromptUncritical)}",
                                    OnAction = (ok) =>
                                    {
                                        if (ok)
                                        {
                                            // With the Fast flag, the active device's maximum
                                            // write length is raised to 480 before the update
                                            // screen opens.
                                            if (completed.Result.HasFlag(FirmwareVersionCheckResult.Fast))
                                            {
                                                myBTManager.getActiveDevice().MaximumWriteValueLength = 480;
                                            }
                                            _ = NavigationService.NavigateToAsync<FirmwareUpdateViewModel>();
                                        }
                                        else
                                        {
                                            // Declining keeps the current firmware and still
                                            // connects.
                                            Connect();
                                            UpdatePairedIcon();
                                        }
                                    },
                                };
                                UserDialogs.Instance.Confirm(confirmConfig);
                            }

                        }, TaskContinuationOptions.ExecuteSynchronously);
                        break;
                    }
            }
            // Ends this subscription after a final state, so later state changes reach this
            // handler only after a new selection subscribes again.
            myBTManager.getActiveDevice().StateChanged -= Device_StateChanged;
        }
        private void Connect()
        {
            IsConnected = true;
        }

        /// <summary>
        /// Marks as paired only the row whose id matches selectedDevice; with no selected device,
        /// every row shows unpaired.
        /// </summary>
        public void UpdatePairedIcon()
        {
            foreach (BTCutter c in FoundCutters)
            {
                if (selectedDevice != null)
                {
                    c.BluetoothConnectionImage = c.BluetoothId == selectedDevice.UID ? pairedImage : notPairedImage;
                }
                else
                {
                    c.BluetoothConnectionImage = notPairedImage;
                }
            }
        }

        public override async Task InitializeAsync(object continuePath)
        {
            // The argument is cast directly, so it must be a string or null.
            continueButtonPath = (string)continuePath;

            // If the Android 12 permission check fails, the method stops here and FoundCutters
            // stays null.
            if (!await VerifyBluetoothPermsAndroid12().ConfigureAwait(false))
            {
                return;
            }

            // Before Scan is clicked, set variables if applicable
            if (myBTManager.GetLastConnectedDevice() != null)
            {
                // Restoring selectedDevice before scanning lets ScanClicked add it to the list and
                // lets the loop below report it as connected.
                selectedDevice = myBTManager.GetLastConnectedDevice();
            }

            myBTManager.enableAndRun((m, result) =>
            {
                // The list is created inside the callback whatever result is reported, so
                // DeviceFound events are kept only from this point on.
                FoundCutters = new ObservableCollection<BTCutter>();
                ScanClicked();

                if (m.getActiveDevice() != null)
                {
                    if (continueButtonPath != "FlyoutViewModel")
                    {
                        if (HasDeviceWarning(m.getActiveDevice()))
                        {
                            SetDeviceWarning(m.getActiveDevice().Name, true);
                        }
                    }
                }

                // IsConnected ends true only when the restored device has a row; the early return
                // stops later rows from resetting it. With an empty list, IsConnected keeps its
                // previous value.
                foreach (BTCutter c in FoundCutters)
                {
                    if (selectedDevice != null && c.BluetoothId == selectedDevice.UID)
                    {
                        IsConnected = true;
                        return;
                    }
                    IsConnected = false;
                }
            });

            await base.InitializeAsync(continuePath);
        }

        /// <summary>
        /// Finds the first row by name rather than by id; if no row matches, nothing changes.
        /// </summary>
        private void SetDeviceWarning(string name, bool value)
        {
            int index = FoundCutters.IndexOf(c => c.Name == name);

            if (index != -1)
            {
                // The replacement keeps the row's Bluetooth id and images, with Warning changed.
                // Assigning by index raises a Replace notification so the list redraws that row.
                BTCutter updatedCutter = new BTCutter()
                {
                    Name = name,
                    Warning = value,
                    BluetoothId = FoundCutters[index].BluetoothId,
                    SignalStrengthImage = FoundCutters[index].SignalStrengthImage,
                    BluetoothConnectionImage = FoundCutters[index].BluetoothConnectionImage
                };
                FoundCutters[index] = updatedCutter;
            }
        }

        public void ScanClicked()
        {
            myBTManager.enableAndRun((m, result) =>
            {
                if (result == StateChangeResult.Ok)
                {
                    // Each successful scan starts from an empty list, an empty KnownBTDevices
                    // setting and a cleared manager device list.
                    FoundCutters.Clear();
                    settings.KnownBTDevices = new List<string>();
                    m.ClearDevices();
                    if (m.tryToStartScan())
                    {
                        // Devices the manager already holds are listed at once. selectedDevice is
                        // added with RSSI 0 so the current cutter stays visible even if it is not
                        // found. Rows are deduplicated by Bluetooth id.
                        var devices = m.getDevices().ToList();
                        if (selectedDevice != null)
                        {
                            devices.Add((selectedDevice, 0));
                        }
                        foreach (var c in devices.Select(tuple => MakeFoundCutter(tuple.Item1, tuple.Item2)))
                        {
                            if (!FoundCutters.Any(cutter => cutter.BluetoothId == c.BluetoothId))
                            {
                                FoundCutters.Add(c);
                            }
                        }

                        if (m.getActiveDevice() != null)
                        {
                            if (continueButtonPath != "FlyoutViewModel")
                            {
                                if (HasDeviceWarning(m.getActiveDevice()))
                                {
                                    SetDeviceWarning(m.getActiveDevice().Name, true);
                                }
                            }
                        }
                        // Only the start of the scan is tracked; further devices arrive later
                        // through DeviceFound.
                        Analytics.TrackEvent("BluetoothLEScanStartedSucessful");
                    }
                    else
                    {
                        Analytics.TrackEvent("BluetoothLEScanStartedFailed");
                    }
                }
                else if (result == StateChangeResult.UserActionRequired)
                {
                    // Results other than Ok and UserActionRequired leave the list untouched.
                    _ = UserDialogs.Instance.Alert(Lang.EnableBlueetoothManuallyPrompt);
                }
            });
        }

        public string ActiveDeviceRSSI()
        {
            // Joins the active device's raw signal strength and its text form with " - ".
            return myBTManager.getActiveDevice().GetSignalStrengthRaw() + " - " + myBTManager.getActiveDevice().GetSignalStrengthString();
        }
        public string ActiveDeviceStatus()
        {
            return myBTManager.getActiveDevice().GetState().ToString();
        }
        public void SendTestDataToBTDevice(string Data)
        {

            // Sends the string to the active device as ASCII bytes.
            myBTManager.getActiveDevice().SendData(Encoding.ASCII.GetBytes(Data), true);
        }

        public string LastErrorText()
        {
            return myBTManager.getActiveDevice().LastErrorText();
        }

        public async void ContinueClicked()
        {
            // The destination of Continue depends on the path InitializeAsync stored.
            if (continueButtonPath == "FlyoutViewModel")
                await NavigationService.GoBackAsync();
            else if (continueButtonPath == "TestSettingsViewModel")
            {
                await NavigationService.NavigateToAsync<TestSettingsViewModel>();
            }
            else
            {
                await NavigationService.NavigateToAsync<MakeItViewModel>();
            }
        }

        public override void OnComeBack()
        {
            // Clearing the selection on return lets the same row be picked again, since
            // SetProperty ignores a value that has not changed.
            DeselectCutter();
        }

        // Method to stop Bluetooth Scan when navigating away from the View
        public void StopBluetoothScan()
        {
            myBTManager.StopScan();
        }

        // From https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call unhooks the handlers from selectedDevice and the manager; the
            // flag it sets also stops the firmware continuation.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (selectedDevice != null)
                    {
                        selectedDevice.StateChanged -= Device_StateChanged;
                    }
                    myBTManager.DeviceFound -= BtManager_DeviceFound;
                    myBTManager.StatusUpdated -= BtManager_StatusUpdated;
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Generated IsBusy, IsScanning and IsConnected properties raise change notifications for
        /// the view.
        /// </summary>
        [ObservableProperty]
        private bool isBusy;
        [ObservableProperty]
        private bool isScanning;
        [ObservableProperty]
        private bool isConnected;

        /// <summary>
        /// Backing fields for the hand-written SelectedNewCutter and AutoConnect properties.
        /// </summary>
        private object selectedNewCutter;
        private bool autoConnect;
    }
}
