/*
 * Runs the final "make it" step of the send slideshow for a connected cutter. The constructor
 * reads the active job's cutter spec ID and picks three things from it: the slide template, the
 * final slide, and whether Send must wait for a heat pen to preheat. As the carousel moves,
 * SlideChanged compares the previous and current slides and broadcasts start or stop polling
 * messages for the tools and electrostatic slides. SendToCutter broadcasts an unsubscribe message,
 * switches the active job to binary and navigates to WorkingViewModel, passing a developer flag
 * that a hidden, email-restricted button toggles.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.ViewModels.Controls;
using ValdaNex;
using Xamarin.Forms;
using DraveBex.Views.Controls;
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace DraveBex.ViewModels.Send
{
    internal partial class MakeItViewModel : ConnectedViewModel
    {
        /// <summary>
        /// Kept so SendToCutter can set UseBinary on the active cut job.
        /// </summary>
        private readonly ICutJobManager cutJobManager;
        /// <summary>
        /// Index of the slide shown before the latest SlideChanged call; it starts at 0, so the
        /// first change is compared against slide 0.
        /// </summary>
        private int previousPosition;
        /// <summary>
        /// Passed as the navigation parameter to WorkingViewModel; only DevModeOnOff changes it.
        /// </summary>
        private bool isDevModeActive = false;
        private ICloud cloud;

        /// <summary>
        /// Recomputed on every Position change by comparing Position with LastPosition.
        /// </summary>
        [ObservableProperty]
        private bool isPositionLast;

        [ObservableProperty]
        private object itemTemplate;

        /// <summary>
        /// Stays false only while the constructor has subscribed to preheat updates; every other
        /// cutter and tool setup enables it at once.
        /// </summary>
        [ObservableProperty]
        private bool isSendEnabled;

        private int position;
        /// <summary>
        /// Counts presses where each one comes within timeWindow of the one before.
        /// </summary>
        private int buttonPressCount;
        private DateTime lastButtonPressTime = DateTime.MinValue;
        private readonly TimeSpan timeWindow = TimeSpan.FromSeconds(5);

        public int LastPosition { get; set; }

        /// <summary>
        /// Carousel index; OnPositionChanged runs only when SetProperty reports a real change, so
        /// setting the same index again does nothing.
        /// </summary>
        public int Position
        {
            get => position;
            set
            {
                if (SetProperty(ref position, value))
                {
                    OnPositionChanged(value);
                }
            }
        }

        /// <summary>
        /// Cleared while the media thickness view reports an arrow pressed, and set again when it
        /// reports release.
        /// </summary>
        public bool IsSwipeEnabled
        {
            get => isSwipeEnabled;
            set
            {
                if (isSwipeEnabled != value)
                {
                    isSwipeEnabled = value;
                    OnPropertyChanged(nameof(IsSwipeEnabled));
                }
            }
        }
        private bool isSwipeEnabled = true;

        public MakeItViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager, ICloud cloud) : base(cutJobManager, btManager)
        {
            this.cutJobManager = cutJobManager;
            // Read before the final slide is appended below, so it equals that slide's index: with
            // slides 0 to 3 already present, LastPosition is 4 and the appended slide lands at
            // index 4.
            LastPosition = Slides.Count;
            this.cloud = cloud;

            // This cutter spec ID string selects the send gating, the template and the final slide
            // below.
            var cutter = cutJobManager.ActiveCutJob.GetCutter.CutterSpecID;
            MessagingCenter.Subscribe<DetectMediaThicknessView, bool>(this, "ArrowPressed", OnArrowPressed);

            // For these four cutters the heat pen check looks at tool 2; Send waits for preheat
            // only if that tool is a heat pen and has cut data.
            if (cutter == "cutter-curio2" || cutter == "cutter-cameo5" || cutter == "cutter-cameo5plus" || cutter == "cutter-cameoProMk2")
            {
                if (Tool2Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL2))
                {
                    MessagingCenter.Subscribe<LoadToolsViewModel, PreheatButtonStates>(this, "PreheatStateChanged", OnPreheatStateChanged);
                }
                else
                {
                    IsSendEnabled = true;
                }
            }
            else if (cutter == "cutter-portrait4")
            {
                // The Portrait4 checks tool 1 instead of tool 2.
                if (Tool1Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL1))
                {
                    MessagingCenter.Subscribe<LoadToolsViewModel, PreheatButtonStates>(this, "PreheatStateChanged", OnPreheatStateChanged);
                }
                else
                {
                    IsSendEnabled = true;
                }
            }
            else
            {
                IsSendEnabled = true;
            }

            var resources = new SendSlideshowResorces();
            // Cameo3 through Cameo4 Pro share one template, and any cutter not listed uses the
            // generic one.
            switch (cutter)
            {
                case "cutter-curio2":
                    resources.TryGetValue("slideTemplateCurio2", out object curioTemplate);
                    ItemTemplate = curioTemplate;
                    break;
                case "cutter-cameo3":
                case "cutter-cameo4":
                case "cutter-cameo4plus":
                case "cutter-cameo4pro":
                    resources.TryGetValue("slideTemplateCameo", out object cameoTemplate);
                    ItemTemplate = cameoTemplate;
                    break;
                case "cutter-cameo5":
                case "cutter-cameo5plus":
                    resources.TryGetValue("slideTemplateCameo5", out object cameo5Template);
                    ItemTemplate = cameo5Template;
                    break;
                case "cutter-cameoProMk2":
                    resources.TryGetValue("slideTemplateCameoProMk2", out object camProMk2Template);
                    ItemTemplate = camProMk2Template;
                    break;
                case "cutter-portrait4":
                    resources.TryGetValue("slideTemplatePortrait4", out object portrait4Template);
                    ItemTemplate = portrait4Template;
                    break;
                default:
                    resources.TryGetValue("slideTemplate", out object template);
                    ItemTemplate = template;
                    break;
            }
                
            // Repeats the same heat pen test per cutter, so the appended slide shows the heat pen
            // variant exactly when Send is gated on preheat.
            if (cutter == "cutter-curio2")
            {
                if (Tool2Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL2))
                {
                    Slides.Add(SendSlide.Curio2MakeWithHeatpen);
                }
                else
                {
                    Slides.Add(SendSlide.Curio2Make);
                }
            }
            else if (cutter == "cutter-portrait4")
            {
                 if (Tool1Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL1))
                {
                    Slides.Add(SendSlide.Portrait4MakeWithHeatpen);
                }
                else
                {
                    Slides.Add(SendSlide.Portrait4Make);
                }
            }
            else if (cutter == "cutter-cameo5" || cutter == "cutter-cameo5plus")
            {
                if (Tool2Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL2))
                {
                    Slides.Add(SendSlide.Cameo5MakeWithHeatpen);
                }
                else
                {
                    Slides.Add(SendSlide.Cameo5Make);
                }
            }
            else if (cutter == "cutter-cameoProMk2")
            {
                if (Tool2Name == "tooltype-heatpen" && App.mainscene.HasAnyCutData((int)ToolNumber.TOOL2))
                {
                    Slides.Add(SendSlide.CameoProMK2MakeItWithHeatPen);
                }
                else
                {
                    Slides.Add(SendSlide.CameoProMK2MakeIt);
                }
            }
            else
            {
                Slides.Add(SendSlide.Make);
            }
        }
        public override Task InitializeAsync(object parameter)
        {
            return base.InitializeAsync(parameter);
        }

        private void OnPreheatStateChanged(LoadToolsViewModel sender, PreheatButtonStates HeatpenStatus)
        {
            // Any state other than Heated disables Send, so Send is disabled again whenever a
            // later update reports a state other than Heated.
            IsSendEnabled = HeatpenStatus == PreheatButtonStates.Heated;
        }

        private void OnArrowPressed(DetectMediaThicknessView sender, bool isArrowPressed)
        {
            IsSwipeEnabled = !isArrowPressed;
        }

        private void OnPositionChanged(int value)
        {
            // With LastPosition 4, moving to index 4 sets true and moving back to 3 sets false.
            IsPositionLast = Position == LastPosition;
        }

        [RelayCommand]
        private Task Help() => OpenHelpAsync("silhouette-go-help");

        /// <summary>
        /// Next advances one slide, and Skip jumps straight to the final slide at LastPosition.
        /// </summary>
        [RelayCommand]
        private void Next() => Position++;

        [RelayCommand]
        private void Skip() => Position = LastPosition;

        [RelayCommand]
        private Task SendToCutter()
        {
            // Order: broadcast Unsubscribe, mark the job as binary, then navigate with the
            // developer flag as parameter.
            MessagingCenter.Send(this, "Unsubscribe");
            cutJobManager.ActiveCutJob.UseBinary = true;
            return NavigationService.NavigateToAsync<WorkingViewModel>(isDevModeActive);
        }

        [RelayCommand]
        private void SlideChanged()
        {
            // A slide's kind is found by a lowercase substring test on its string form; anything
            // containing "loadtools", "preheat" or "heatpen" counts as a tools slide, including a
            // final slide whose name contains "heatpen".
            var previousIsLoadTools = Slides[previousPosition].ToString().ToLower().Contains("loadtools") || Slides[previousPosition].ToString().ToLower().Contains("preheat") || Slides[previousPosition].ToString().ToLower().Contains("heatpen");
            var currentIsLoadTools = Slides[Position].ToString().ToLower().Contains("loadtools") || Slides[Position].ToString().ToLower().Contains("preheat") ||  Slides[Position].ToString().ToLower().Contains("heatpen");
            var previousIsConnectElectrostatic = Slides[previousPosition].ToString().ToLower().Contains("connectelectrostatic");
            var currentIsConnectElectrostatic = Slides[Position].ToString().ToLower().Contains("connectelectrostatic");
            
            // Only transitions send messages: moving between two tools slides sends nothing,
            // leaving one sends stop, and entering one sends start; the electrostatic pair works
            // the same way.
            if (previousIsLoadTools && !currentIsLoadTools)
                MessagingCenter.Send(this, "LoadToolsStopPoll");
            if (!previousIsLoadTools && currentIsLoadTools)
                MessagingCenter.Send(this, "LoadToolsStartPoll");

            if (previousIsConnectElectrostatic && !currentIsConnectElectrostatic)
                MessagingCenter.Send(this, "ElectrostaticStopPoll");
            if (!previousIsConnectElectrostatic && currentIsConnectElectrostatic)
                MessagingCenter.Send(this, "ElectrostaticStartPoll");
            

            // Updated after the messages so the next call compares against the slide now showing.
            previousPosition = Position;
        }


        [RelayCommand]
        private async void DevModeOnOff()
        {
            // Accounts outside the staff domain return before any press is counted.
            if (!cloud.CurrentLibrary.Email.ToLower().EndsWith("@vendor.example")) // Check the email domain
            {
                return; // Exit if it's not the staff domain
            }

            // Example: presses at 0, 2, 4, 6 and 8 seconds each fall within 5 seconds of the
            // previous one and reach a count of 5; a press 6 seconds after the last one restarts
            // the count at 1.
            if (DateTime.Now - lastButtonPressTime > timeWindow)
            {
                buttonPressCount = 1;
            }
            else
            {
                buttonPressCount++;
            }
            lastButtonPressTime = DateTime.Now;

            // After the toggle the count resets to 0, so a further quick press only reaches 1 and
            // a new run of five is needed to toggle back.
            if (buttonPressCount >= 5)
            {
                isDevModeActive = !isDevModeActive; // Toggle the state
                buttonPressCount = 0; // Reset the button press count
                var toggleState = isDevModeActive ? "Enabled" : "Disabled";
                var toastConfig = new ToastConfig($"Developer Mode {toggleState}")
                {
                    Duration = TimeSpan.MaxValue
                };
                // The toast's own duration is unbounded; disposing the returned handle when the
                // using block ends, one second later, closes it.
                using (var toast = UserDialogs.Instance.Toast(toastConfig)) 
                {
                    await Task.Delay(1000); // Display the Toast for 1 second
                }
            }
        }
    }
}
