/*
 * Tracks which tools sit in the cutter's one or two carriages and runs a heat pen preheat
 * countdown, exposing both as observable properties for a view. The constructor reads the expected
 * tools and the cutter spec from the active cut job and starts polling. It also subscribes to
 * three MakeItViewModel messages that start polling, stop polling, or remove those subscriptions.
 * Polling runs only while the device is Connected and the cutter ID is in a fixed list. Each pass
 * sends a TK command, splits the comma-separated reply and compares each carriage's code with the
 * tool name the job expects. Disconnect-like state changes, StopPolling and Dispose cancel the
 * shared token source, which ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Text;
using DraveBex.Cutting;
using Xamarin.Forms;
using DraveBex.BluetoothLE;
using DraveBex.Models.MatActTool;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using DraveBex.Models;
using DraveBex.ViewModels.Send;

namespace DraveBex.ViewModels.Controls
{
    public partial class LoadToolsViewModel : ViewModelBase, IDisposable
    {
        #region Backing fields

        private readonly ISRTBluetoothManager btManager;

        /// <summary>
        /// StartPolling sets this true only when the device is connected and the cutter ID is in
        /// its carriage-1 list. DeviceStateChanged clears it.
        /// </summary>
        [ObservableProperty]
        private bool isToolDetectionSupported;

        /// <summary>
        /// Works like the flag above for carriage 2, using a shorter list of cutter IDs.
        /// </summary>
        [ObservableProperty]
        private bool isTool2DetectionSupported;

        /// <summary>
        /// The toolkit generates a public property with change notification from this field.
        /// PollToolType sets it from the carriage-1 code, and DeviceStateChanged resets it to
        /// DetectingTool.
        /// </summary>
        [ObservableProperty]
        private ToolDetectionStatus currentTool1DetectionStatus;

        [ObservableProperty]
        private ToolDetectionStatus currentTool2DetectionStatus;
   
        /// <summary>
        /// Summarizes both carriages. With no second tool expected it mirrors carriage 1. Otherwise
        /// it is ToolDetected only when both carriages are, and IncorrectToolDetected in every
        /// other case.
        /// </summary>
        [ObservableProperty]
        private ToolDetectionStatus areBothToolsDetected;
        #endregion

        #region Public data

        /// <summary>
        /// Returns an empty string when no tool is set for carriage 1. PollToolType compares this
        /// name against the expected tool type strings.
        /// </summary>
        public string Tool1Name
        {
            get
            {
                if (tool1 != null)
                {
                    return tool1.Name;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// PollToolType checks carriage 2 only when this is not empty. It is empty when the cutter
        /// has no second carriage, because tool2 is then never assigned, and when the job returns
        /// no tool.
        /// </summary>
        public string Tool2Name
        {
            get
            {
                if (tool2 != null)
                {
                    return tool2.Name;
                }
                return string.Empty;
            }
        }

        public CutterSpec Cutter { get; private set; }

        public bool IsTool1Adjustable
        {
            get
            {
                return tool1.Adjustable;
            }
        }

        /// <summary>
        /// False when there is no second tool, so a cutter without a second carriage reports not
        /// adjustable.
        /// </summary>
        public bool IsTool2Adjustable
        {
            get
            { 
                return tool2 != null && tool2.Adjustable; 
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// Both are fixed at construction from the active cut job. tool2 stays null unless the
        /// cutter supports a second carriage.
        /// </summary>
        private readonly ToolType tool1, tool2;
        private readonly ICutJobManager cutjob;

        #endregion

        #region Backing fields
        private bool disposedValue;
        /// <summary>
        /// True while a poll loop should run. PollLoop also stops once tokenSource no longer
        /// matches the source it started with, so an old loop never keeps running beside a new one.
        /// </summary>
        private bool poll;
        /// <summary>
        /// Shared by StartPolling, PollLoop, PollToolType and StopPolling. Each start creates a new
        /// one, and StopPolling cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// True while PerformCountdown runs. It blocks a second preheat and keeps the code-8
        /// branches in PollToolType from overwriting the button state.
        /// </summary>
        private bool isCountdownInProgress = false;
        private DateTime countdownStartTime;

        /// <summary>
        /// Starts at Ready. PollToolType moves it between Ready and Insert from heat pen detection,
        /// and StartPreheat moves it to Heating and then Heated. A missing or wrong heat pen still
        /// forces Insert from any state.
        /// </summary>
        [ObservableProperty]
        private PreheatButtonStates preheatButtonState = PreheatButtonStates.Ready;

        /// <summary>
        /// Holds the remaining preheat time as minutes and two-digit seconds, updated once a second
        /// by PerformCountdown. It stays empty until a countdown starts.
        /// </summary>
        [ObservableProperty]
        private string countdown = string.Empty;

        #endregion

        #region Constructors
        public LoadToolsViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.btManager = btManager;
            cutjob = cutJobManager;

            // tool1 is read for every cutter. tool2 is read only when the cutter supports a second
            // carriage.
            tool1 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL1);

            Cutter = cutJobManager.ActiveCutJob.GetCutter;
            bool cutter2Support = cutJobManager.ActiveCutJob.GetCutter.IsCarriage2Supported;
            bool hasTray = cutJobManager.ActiveCutJob.GetCutter.IsTraySupported;

            if (cutter2Support)
            {
                tool2 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL2);
            }

            // Polling starts before the message subscriptions exist, so constructing this on a
            // connected, supported cutter polls at once.
            StartPolling();

            // MessagingCenter keeps these subscriptions keyed on this instance. They are removed
            // only by the Unsubscribe message, since Dispose just stops polling.
            Xamarin.Forms.MessagingCenter.Subscribe<MakeItViewModel>(this, "LoadToolsStartPoll", OnStartPoll);
            Xamarin.Forms.MessagingCenter.Subscribe<MakeItViewModel>(this, "LoadToolsStopPoll", OnStopPoll);
            Xamarin.Forms.MessagingCenter.Subscribe<MakeItViewModel>(this, "Unsubscribe", OnUnsubscribe);
        }
        #endregion

        #region Messaging handlers

        private void OnStartPoll(MakeItViewModel model)
        {
            StartPolling();
        }

        private void OnStopPoll(MakeItViewModel model)
        {
            StopPolling();
        }

        /// <summary>
        /// Removes all three subscriptions, including this one. After this message the view model
        /// no longer reacts to start or stop requests.
        /// </summary>
        private void OnUnsubscribe(MakeItViewModel model)
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<MakeItViewModel>(this, "LoadToolsStartPoll");
            Xamarin.Forms.MessagingCenter.Unsubscribe<MakeItViewModel>(this, "LoadToolsStopPoll");
            Xamarin.Forms.MessagingCenter.Unsubscribe<MakeItViewModel>(this, "Unsubscribe");
        }
        #endregion

        #region Public methods

        public void StartPolling()
        {
            // Check to see if we need to poll
            ISRTBluetoothDevice activeDevice = btManager.getActiveDevice();
            // Recomputed on every start, so a call after reconnecting turns detection back on.
            // Supporting another cutter means adding its ID to this list.
            IsToolDetectionSupported = 
                (activeDevice.GetState() == BluetoothState.Connected &&
                    (Cutter.CutterSpecID == "cutter-portrait3" ||
                     Cutter.CutterSpecID == "cutter-portrait4" ||
                     Cutter.CutterSpecID == "cutter-cameo4" ||
                     Cutter.CutterSpecID == "cutter-cameo4plus" ||
                     Cutter.CutterSpecID == "cutter-cameo4pro" || 
                     Cutter.CutterSpecID == "cutter-cameo5" ||
                     Cutter.CutterSpecID == "cutter-cameo5plus" ||
                     Cutter.CutterSpecID == "cutter-cameoProMk2" ||
                     Cutter.CutterSpecID == "cutter-curio2"));
            // Needs the same connection and an ID from the list above, minus its first two
            // entries.
            IsTool2DetectionSupported =
                (activeDevice.GetState() == BluetoothState.Connected &&
                    (Cutter.CutterSpecID == "cutter-cameo4" ||
                     Cutter.CutterSpecID == "cutter-cameo4plus" ||
                     Cutter.CutterSpecID == "cutter-cameo4pro" ||
                     Cutter.CutterSpecID == "cutter-cameo5" ||
                     Cutter.CutterSpecID == "cutter-cameo5plus" ||
                     Cutter.CutterSpecID == "cutter-cameoProMk2" ||
                     Cutter.CutterSpecID == "cutter-curio2"));
            // Only carriage-1 support gates polling. PollToolType then parses carriage 2 whenever
            // a second tool name is set, without checking IsTool2DetectionSupported.
            if (!poll && IsToolDetectionSupported)
            {
                poll = true;

                activeDevice.StateChanged += DeviceStateChanged;
                activeDevice.Sync();

                // A loop still holding the old source sees that it no longer matches the field and
                // exits after its current pass.
                tokenSource?.Dispose();
                tokenSource = new CancellationTokenSource();
                // PollLoop is passed as a Func<Task>, so StartNew returns a Task<Task> that is not
                // awaited. Failures are handled inside the loop itself.
                Task.Factory.StartNew(PollLoop, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        async Task PollLoop()
        {
            // Captures this loop's own source. Comparing it with the field tells the loop whether
            // StopPolling or a restart has replaced it, so an old loop exits without changing the
            // state of a newer one.
            var source = tokenSource;
            var token = source.Token;
            do
            {
                try
                {
                    await PollToolType();

                    // Cancellation cuts the one-second wait short with OperationCanceledException.
                    await Task.Delay(1000, token);//poll at 1Hz to limit blue tooth traffic
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Suppress so the runtime will not report the task as faulted.
                    // This cancellation indicates the loop is ended and no longer needs to run.
                    if (source == tokenSource)
                        poll = false;
                }
                catch (Exception)
                {
                    // For any other failure, such as a send or read error, polling is stopped only
                    // if this loop still owns the current source. A stale loop just leaves through
                    // the while condition.
                    if (source == tokenSource)
                        StopPolling();
                }
            } while (poll && source == tokenSource);
        }

        /// <summary>
        /// Retrieves the tool type
        /// </summary>        
        public async Task PollToolType()
        {
            // Call TK to tell cutter that we're getting tool types.
            byte[] sentBytes = Encoding.ASCII.GetBytes("TK" + (char)3);
            // Read from the field on each call, so it follows the current source rather than the
            // one PollLoop captured.
            CancellationToken token = tokenSource.Token;
            bool success = await btManager.getActiveDevice().SendData(sentBytes, true, token);

            if (success) //Don't block polling with exception handline, ssuccess determines if we sync.
            {
                // The reply must be exactly two comma-separated codes, carriage 1 first; any other
                // count leaves every status unchanged. For example, "1,5" gives code 1 for
                // carriage 1 and, after cleaning, 5 for carriage 2.
                string[] args = (await btManager.getActiveDevice().ReadAsync(token)).Split(',');

                if (args != null && args.Length == 2)
                {
                    // Holds each carriage's parsed code in turn.
                    int msbHex = 0;

                    // args[0] is not passed through CleanResponse. Any non-whitespace extra
                    // characters make TryParse fail and leave carriage 1's status as it was.
                    if (int.TryParse(args[0], out var result))
                    {
                        msbHex = result;
                        switch (msbHex)
                        {
                            // Codes 0 and 255 both mean the carriage is empty. Each tool code
                            // gives ToolDetected only when the expected tool name matches,
                            // otherwise IncorrectToolDetected. For example, code 3 gives
                            // ToolDetected when tool 1 is tooltype-deepcut and
                            // IncorrectToolDetected for any other name.
                            case 0:
                                CurrentTool1DetectionStatus = ToolDetectionStatus.NoToolDetected;
                                break;
                            case 1:
                                if (Tool1Name == "tooltype-adjustable")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                break;
                            case 2:
                                if (Tool1Name == "tooltype-autoadjust")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                break;
                            case 3:
                                if (Tool1Name == "tooltype-deepcut")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                break;
                            case 4:
                                if (Tool1Name == "tooltype-kraft2")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                break;
                            case 255:
                                CurrentTool1DetectionStatus = ToolDetectionStatus.NoToolDetected;
                                break;
                            case 7:
                                if (Tool1Name == "tooltype-pen2")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                break;
                            case 8:
                                if (Tool1Name == "tooltype-heatpen")
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.ToolDetected;
                                }
                                else
                                {
                                    CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                }
                                // The preheat button follows detection, Ready when the right tool
                                // is present and Insert otherwise. It is left alone once Heated or
                                // while a countdown runs, so polling cannot undo Heating here.
                                if (PreheatButtonState != PreheatButtonStates.Heated && !isCountdownInProgress)
                                    PreheatButtonState = CurrentTool1DetectionStatus == ToolDetectionStatus.ToolDetected ? PreheatButtonStates.Ready : PreheatButtonStates.Insert;

                                break;
                            // Unknown codes on this carriage, such as 5 or 6, count as the wrong
                            // tool.
                            default:
                                CurrentTool1DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                break;
                        }
                    }

                    // Runs even when parsing failed or the code was not 8. If the job expects a
                    // heat pen here and the carriage is empty or holds the wrong tool, the button
                    // becomes Insert whatever its current state.
                    if ((CurrentTool1DetectionStatus == ToolDetectionStatus.IncorrectToolDetected || CurrentTool1DetectionStatus == ToolDetectionStatus.NoToolDetected) && Tool1Name == "tooltype-heatpen")
                        PreheatButtonState = PreheatButtonStates.Insert;

                    // With no second tool expected, the combined status is carriage 1's alone. The
                    // block below replaces it when a second tool is set.
                    AreBothToolsDetected = CurrentTool1DetectionStatus;

                    // Carriage 2 is read only when the job names a second tool; otherwise its
                    // status keeps its previous value.
                    if (Tool2Name != string.Empty) //0x04-0x0F primarily deal with cameo 4 last two are for cameo5.
                    {
                        // args[1] is reduced to letters, digits, spaces and hyphens before
                        // parsing, so a trailing control character does not break it. For example,
                        // "5" followed by 0x03 becomes "5".
                        if (int.TryParse(CleanResponse(args[1]), out result))
                        {
                            msbHex = result; // Most significant byte in the hex reply indicates the tool in carriage #2.
                            // Carriage 2 has its own code table. 0 and 255 mean empty, and 4 to 15
                            // each map to one expected tool name. Codes 1 to 3 and any other value
                            // count as the wrong tool.
                            switch (msbHex)
                            {
                                case 0:
                                    CurrentTool2DetectionStatus = ToolDetectionStatus.NoToolDetected;
                                    break;
                                case 4:
                                    if (Tool2Name == "tooltype-kraft3")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 5:
                                    if (Tool2Name == "tooltype-rotary-blade")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 6:
                                    if (Tool2Name == "tooltype-punch")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 7:
                                    if (Tool2Name == "tooltype-pen-holder")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 255:
                                    CurrentTool2DetectionStatus = ToolDetectionStatus.NoToolDetected;
                                    break;
                                case 8:
                                    if (Tool2Name == "tooltype-heatpen")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    // Uses the same preheat rule as carriage 1, driven by carriage
                                    // 2's status. If both carriages report code 8, this later
                                    // carriage-2 result decides between Ready and Insert.
                                    if (PreheatButtonState != PreheatButtonStates.Heated && !isCountdownInProgress)
                                        PreheatButtonState = CurrentTool2DetectionStatus == ToolDetectionStatus.ToolDetected ? PreheatButtonStates.Ready : PreheatButtonStates.Insert;
                                    break;
                                case 9:
                                    if (Tool2Name == "tooltype-punch-leather")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 10:
                                    if (Tool2Name == "tooltype-engrave")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 11:
                                    if (Tool2Name == "tooltype-emboss")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 12:
                                    if (Tool2Name == "tooltype-carve-leather")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 13:
                                    if (Tool2Name == "tooltype-rhinestone-small")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 14:
                                    if (Tool2Name == "tooltype-rhinestone-medium")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                case 15:
                                    if (Tool2Name == "tooltype-rhinestone-large")
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.ToolDetected;
                                    }
                                    else
                                    {
                                        CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    }
                                    break;
                                default:
                                    CurrentTool2DetectionStatus = ToolDetectionStatus.IncorrectToolDetected;
                                    break;
                            }
                        }

                        // Applies the carriage-1 Insert rule to a heat pen expected in carriage 2.
                        if ((CurrentTool2DetectionStatus == ToolDetectionStatus.IncorrectToolDetected || CurrentTool2DetectionStatus == ToolDetectionStatus.NoToolDetected) && Tool2Name == "tooltype-heatpen")
                            PreheatButtonState = PreheatButtonStates.Insert;

                        // Both carriages must be ToolDetected. NoToolDetected or DetectingTool on
                        // either side also yields IncorrectToolDetected.
                        if (CurrentTool1DetectionStatus == ToolDetectionStatus.ToolDetected && CurrentTool2DetectionStatus == ToolDetectionStatus.ToolDetected)
                        {
                            AreBothToolsDetected = ToolDetectionStatus.ToolDetected;
                        }
                        else
                        {
                            AreBothToolsDetected = ToolDetectionStatus.IncorrectToolDetected;
                        }
                    }
                }
            }
        }

        #endregion
        #region  Model Changed events

        /// <summary>
        /// Called to stop polling for tool type
        /// </summary>
        public void StopPolling()
        {
            // Clearing the flag first lets a loop between passes exit at its next while check.
            poll = false;
            // The try keeps a failing getActiveDevice or unsubscribe from skipping the
            // cancellation below.
            try
            {
                btManager.getActiveDevice().StateChanged -= DeviceStateChanged;
            }
            catch { }
            // The field is null after a previous stop, so repeated calls are harmless. Cancelling
            // ends PollLoop's delay, and nulling the field shows that loop it no longer owns the
            // current source.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }

        }

        protected void DeviceStateChanged(object sender, BluetoothState state)
        {

            // When the sender is not the active device, the handler simply unhooks itself from it.
            if (sender == btManager.getActiveDevice())
            {
                switch (state)
                {
                    // Any state other than an established connection clears both support flags,
                    // resets both statuses to DetectingTool and stops polling. Connected is not
                    // handled, so polling resumes only through a later StartPolling, for example
                    // after the LoadToolsStartPoll message.
                    case BluetoothState.Disconnecting:
                    case BluetoothState.Disconnected:
                    case BluetoothState.PairingFailure:
                    case BluetoothState.IncompatibleDevice:
                    case BluetoothState.DetectingSoftwareFeatures:
                    case BluetoothState.Connecting:
                        IsToolDetectionSupported = false;
                        IsTool2DetectionSupported = false;
                        CurrentTool1DetectionStatus = ToolDetectionStatus.DetectingTool;
                        CurrentTool2DetectionStatus = ToolDetectionStatus.DetectingTool;
                        StopPolling();
                        break;
                }
            }
            else
            {
                ((ISRTBluetoothDevice)sender).StateChanged -= DeviceStateChanged;
            }
        }
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls stop polling only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    StopPolling();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// The toolkit generates a StartPreheatCommand from this method. While a countdown runs it
        /// returns at once. Otherwise it powers the tool on through the cut job, shows Heating,
        /// waits out a 180-second countdown and then shows Heated, sending PreheatStateChanged with
        /// the state at each change.
        /// </summary>
        [RelayCommand]
        private async void StartPreheat()
        {
            if (isCountdownInProgress)
                return;
            cutjob.ActiveCutJob.SetPoweredToolOnOff(true, btManager.getActiveDevice());
            PreheatButtonState = PreheatButtonStates.Heating;
            MessagingCenter.Send(this, "PreheatStateChanged", preheatButtonState);

            // Heating lasts about three minutes. During that time isCountdownInProgress keeps the
            // code-8 branches of PollToolType from changing the button.
            await PerformCountdown(TimeSpan.FromSeconds(180));

            PreheatButtonState = PreheatButtonStates.Heated;
            MessagingCenter.Send(this, "PreheatStateChanged", preheatButtonState);
        }

        private async Task DisableButtonForDuration(TimeSpan duration)
        {
        }

        /// <summary>
        /// Shows the remaining whole seconds, recomputed from the clock each pass so a late wake-up
        /// skips a value instead of drifting. For example, 180 s total and 45.7 s elapsed gives 180
        /// - 45 = 135, shown as "2 : 15", and 8 s left shows "0 : 08". The last value shown is
        /// usually "0 : 01", and the text stays there after the loop ends.
        /// </summary>
        private async Task PerformCountdown(TimeSpan duration)
        {
         
            // A second call while a countdown runs returns at once without waiting for it.
            if (!isCountdownInProgress)
            {
                isCountdownInProgress = true;
                countdownStartTime = DateTime.Now;

                while ((DateTime.Now - countdownStartTime).TotalSeconds <= duration.TotalSeconds)
                {
                    var countdownTime = (int)duration.TotalSeconds - (int)(DateTime.Now - countdownStartTime).TotalSeconds;
                    int minutes = countdownTime / 60;
                    int seconds = countdownTime % 60;
                    if (seconds < 10)
                    {
                        Countdown = $"{minutes} : 0{seconds}";
                    }
                    else
                    {
                        Countdown = $"{minutes} : {seconds}";
                    }
                   
                    await Task.Delay(1000); // Delay for 1 second
                }
                
                isCountdownInProgress = false;
            }
        }

        /// <summary>
        /// Keeps only ASCII letters, digits, spaces and hyphens. For example, "12" followed by a
        /// carriage return and line feed becomes "12", and "-1" stays "-1".
        /// </summary>
        private string CleanResponse(string response)
        {
            // Define a regex pattern to match invisible and special characters
            Regex regex = new Regex(@"[^a-zA-Z0-9 -]");

            // Replace matched characters with an empty string
            string cleanedResponse = regex.Replace(response, "");

            return cleanedResponse;
        }


    }
}
