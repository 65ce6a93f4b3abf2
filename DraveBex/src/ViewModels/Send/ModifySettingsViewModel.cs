/*
 * Lets the user adjust the cutting settings (force, speed, blade depth, pass count, path tracing)
 * of the active cut job for its first tool and, if the cutter has a second carriage, for its
 * second tool. The constructor copies the stored material settings into bindable properties and
 * sets speed and blade-depth limits by tool type. ConfirmSettings writes the edited values back
 * into the same settings objects; it runs before continuing, before saving a named material and
 * before connecting. Continue goes to the auto cross-cut step or the action preview, and it is
 * disabled while a connection is in progress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Models.MatActTool;
using DraveBex.Resources;
using DraveBex.Settings;
using BRADETO.XamarinFormsUtils;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Send
{
	internal partial class ModifySettingsViewModel : ConnectionViewModel
	{
		public ModifySettingsViewModel(ICutJobManager cutJobManager, ISettings settings, ISRTBluetoothManager btManager): base(cutJobManager, settings, btManager, "TestSettingsViewModel")
		{
			// The second carriage is only read and written back when the cutter supports it, so
			// its fields keep their defaults otherwise.
			IsCarriage2Visible = cutJobManager.ActiveCutJob.GetCutter.IsCarriage2Supported;
			var cutter = cutJobManager.ActiveCutJob.GetCutter;

			material1 = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL1);
			matSettings1 = cutJobManager.ActiveCutJob.GetMaterialSettings(CutJob.TOOL1);
			if (material1 != null)
			{
                string id = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL1).Name;
                // Heat pen and engrave tools use a 0.1 to 1 speed range with the custom stepper;
                // other tools run from 1 up to 30 on a Cameo or 10 on other cutters.
                if (id == "tooltype-heatpen" || id == "tooltype-engrave")
                {
                    MaximumSpeed1 = 1f;
                    MinimumSpeed1 = .1f;
                    IsCustomStepper1Visible = true;
                }
                else
                {
                    MaximumSpeed1 = cutJobManager.ActiveCutJob.GetCutter.IsCameo ? 30 : 10;
					MinimumSpeed1 = 1f;
					IsCustomStepper1Visible = false;
				}
				
				isIpt1Visible = matSettings1.IsIPTSupported && cutter.IsIPTSupported;

				MaterialName1 = material1.IsCustom ? material1.Name : Translator.GetString(material1.Name);

				Force1 = matSettings1.Force;
				// Blade depth is shown as a whole number of tenths and truncated by the cast: a
				// stored 0.35 becomes 3 here and goes back as 0.3 in ConfirmSettings.
				BladeDepth1 = (int)(matSettings1.BladeDepth * 10);
				NthPass1 = matSettings1.NthPass;

                // Only the cut, kraft-cut and score actions count as using blade depth.
                Action1UsesBladeDepth = new[] { "action-cut", "action-kraft-cut", "action-score" }.Any(a => cutJobManager.ActiveCutJob.GetAction(CutJob.TOOL1).CutActionID == a);

                Speed1 = matSettings1.Speed;

				// The limit is in tenths, so 20 allows a depth of 2.0 for the deep-cut tool and 10
				// allows 1.0 for other tools.
				MaximumBladeDepth1 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL1).Name == "tooltype-deepcut" ? 20 : 10;

                Ipt1 = matSettings1.IPT;
			}
			
			if (IsCarriage2Visible)
			{
				material2 = cutJobManager.ActiveCutJob.GetMaterial(CutJob.TOOL2);
				matSettings2 = cutJobManager.ActiveCutJob.GetMaterialSettings(CutJob.TOOL2);
				
				if (material2 != null)
				{
					string id = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL2).Name;
					if (id == "tooltype-heatpen" || id == "tooltype-engrave")
					{
						MaximumSpeed2 = 1f;
						MinimumSpeed2 = .1f;
						IsCustomStepper2Visible = true;
					}
					else
					{
						MaximumSpeed2 = cutJobManager.ActiveCutJob.GetCutter.IsCameo ? 30 : 10;
						MinimumSpeed2 = 1f;
						IsCustomStepper2Visible = false;
					}

					isIpt2Visible = matSettings2.IsIPTSupported && cutter.IsIPTSupported;

					MaterialName2 = material2.IsCustom ? material2.Name : Translator.GetString(material2.Name);
				
					Force2 = matSettings2.Force;
					BladeDepth2 = (int)(matSettings2.BladeDepth * 10);
					NthPass2 = matSettings2.NthPass;

                    Action2UsesBladeDepth = new[] { "action-cut", "action-kraft-cut", "action-score" }.Any(a => cutJobManager.ActiveCutJob.GetAction(CutJob.TOOL2).CutActionID == a);

                    Speed2 = matSettings2.Speed;

					MaximumBladeDepth2 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL2).Name == "tooltype-deepcut" ? 20 : 10;

                    Ipt2 = matSettings2.IPT;
				}
			}

			// The edited values are written into the material settings before navigating, so the
			// next step sees them.
			Continue = new AsyncCommand(async () => {
				ConfirmSettings();
                // The auto cross-cut step is used only when the job has it toggled on and
                // CheckAutoCrossCutSupported also accepts the job.
                if(cutJobManager.ActiveCutJob.IsAutoCrossCutToggled && CheckAutoCrossCutSupported(cutJobManager.ActiveCutJob))
                {
                    await NavigationService.NavigateToAsync<AutoCrossCutViewModel>();
                }
                else
                {
                    await NavigationService.NavigateToAsync<ActionPreViewModel>();
                }

            }, () => !IsConnecting);
			// Continue's can-execute depends on IsConnecting, so the button state is refreshed
			// each time that property changes.
			PropertyChanged += (s, e) => {
				if (e.PropertyName == "IsConnecting")
					((AsyncCommand)Continue).RaiseCanExecuteChanged();
			};
		}
		
		[ObservableProperty] private string materialName1;
		[ObservableProperty] private string materialName2;

		[ObservableProperty] private float force1;
		[ObservableProperty] private float force2;

		[ObservableProperty] private float speed1;
		[ObservableProperty] private float speed2;

		[ObservableProperty] private int bladeDepth1;
		[ObservableProperty] private int bladeDepth2;

		[ObservableProperty] private int nthPass1 = 1;
		[ObservableProperty] private int nthPass2 = 1;

		[ObservableProperty] private bool action1UsesBladeDepth;
		[ObservableProperty] private bool action2UsesBladeDepth;

		
		[ObservableProperty] private float maximumSpeed1 = 10f;
		[ObservableProperty] private float maximumSpeed2 = 10f;

		[ObservableProperty] private float minimumSpeed1 = 1f;
		[ObservableProperty] private float minimumSpeed2 = 1f;

		[ObservableProperty] private int maximumBladeDepth1 = 30;
		[ObservableProperty] private int maximumBladeDepth2 = 30;

		[ObservableProperty] private bool ipt1;
		[ObservableProperty] private bool ipt2;

		[ObservableProperty] private bool isIpt1Visible;
		[ObservableProperty] private bool isIpt2Visible;
		
		[ObservableProperty] private bool isBladeDepth1Visible;
		[ObservableProperty] private bool isBladeDepth2Visible;

		[ObservableProperty] private bool isCarriage2Visible;

		[ObservableProperty] private bool isCustomStepper1Visible;
		[ObservableProperty] private bool isCustomStepper2Visible;

		private Material material1;
		private Material material2;

		private MaterialSettings matSettings1;
		private MaterialSettings matSettings2;
		
		public ICommand Continue { get; }

		/// <summary>
		/// Writes the path-tracing flag straight into the cut job; the Ipt1 and Ipt2 properties are
		/// only copied over later by ConfirmSettings.
		/// </summary>
		public void ToggleIntelligentPathTracing(int toolId, bool val)
		{
            if(cutJobManager != null && cutJobManager.ActiveCutJob != null)
            {
                cutJobManager.ActiveCutJob.SetIPT(toolId, val);
            }
		}

        /// <summary>
        /// Opens a name prompt and saves the current settings as a material under the name the user
        /// confirms.
        /// </summary>
        public void ShowSaveSettingsDialogExec(int toolId)
        {
			var dialogConfig = new PromptConfig()
			{
				Message = Lang.SaveMaterialDialogMessage,
				OnAction = (r) => { if (r.Ok) SaveSettings(r.Text, toolId); },
				OkText = Lang.OK,
				CancelText = Lang.Cancel
			};
			// A custom material's name is offered unchanged; a built-in one gets a numbered copy
			// name so that it does not clash with an existing material.
			dialogConfig.Text = Translator.GetString(GetMaterial(toolId).Name);
			if(!GetMaterial(toolId).IsCustom)
			{
				// {1} numbers the copy: the first name no material has yet.
				int copy = 1;
				while (cutJobManager.ActiveCutJob.FindMaterialByName(string.Format(Lang.DuplicatedMaterialNameFormat, dialogConfig.Text, copy), Translator.GetString) != null)
					copy++;
				dialogConfig.Text = string.Format(Lang.DuplicatedMaterialNameFormat, dialogConfig.Text, copy);
			}
			UserDialogs.Instance.Prompt(dialogConfig);
		}

		/// <summary>
		/// Returns null when there is no cut job manager or no active job.
		/// </summary>
		Material GetMaterial(int toolId)
		{
            if(cutJobManager != null && cutJobManager.ActiveCutJob != null)
            {
                return cutJobManager.ActiveCutJob.GetMaterial(toolId);
            }
            else
            {
                return null;
            }
		}

		void SaveSettings(string name, int toolId)
		{
            // The settings are confirmed first so that the saved material holds the values being
            // edited, not the earlier stored ones.
            ConfirmSettings();
			// Tool id 0 updates the first slot; any other id updates the second, and the shown
			// name becomes the saved material's name.
			if (toolId == 0)
			{
				material1 = cutJobManager.ActiveCutJob.SaveMaterialSettingsWithName(name, toolId);
				MaterialName1 = material1.Name;
			}
			else
			{
				material2 = cutJobManager.ActiveCutJob.SaveMaterialSettingsWithName(name, toolId);
				MaterialName2 = material2.Name;
			}
            
		}

		/// <summary>
		/// Copies the bound values into the shared material settings objects; blade depth goes from
		/// tenths back to material units.
		/// </summary>
		private void ConfirmSettings()
		{
			// update material settings
			matSettings1.Force				= Force1;
			matSettings1.Speed				= Speed1;
			matSettings1.BladeDepth			= BladeDepth1 * 0.1f;
			matSettings1.NthPass			= NthPass1;
			// Force acceleration is not editable here and is set to 1 each time.
			matSettings1.ForceAcceleration	= 1;
			matSettings1.IPT				= Ipt1;

			if (IsCarriage2Visible)
			{
				matSettings2.Force				= Force2;
				matSettings2.Speed				= Speed2;
				matSettings2.BladeDepth			= BladeDepth2 * 0.1f;
				matSettings2.NthPass			= NthPass2;
				matSettings2.ForceAcceleration	= 1;
				matSettings2.IPT				= Ipt2;
			}
		}

		/// <summary>
		/// The settings are confirmed before connecting so that the values sent during the test
		/// match the screen.
		/// </summary>
		protected override Task OnConnection()
		{
			ConfirmSettings();
			return TryConnect();
		}

		/// <summary>
		/// A successful connection leads to the settings test screen.
		/// </summary>
		protected override void OnConnected()
		{
            NavigationService.NavigateToAsync<TestSettingsViewModel>();
		}

        /// <summary>
        /// Every condition must hold: a first-tool material exists, the cutter supports auto
        /// cross-cut, the material name contains "Vinyl" or "Heat" in any letter case, and the
        /// first tool is the auto-adjust tool. Only then does the cutting mat decide the result.
        /// </summary>
        private bool CheckAutoCrossCutSupported(CutJob cutJob)
        {
            var material = cutJob.GetMaterial(CutJob.TOOL1);
            if (material != null)
            {
                if (cutJob.GetCutter.IsAutoCrossCutSupported)
                {
                    // For example, a material named "Glitter vinyl" passes this test through the
                    // case-insensitive match, while "Cardstock" returns false.
                    if (material.Name.Contains("Vinyl", StringComparison.OrdinalIgnoreCase) || material.Name.Contains("Heat", StringComparison.OrdinalIgnoreCase))
                    {
                        if (cutJob.GetTool(CutJob.TOOL1).Name == "tooltype-autoadjust")
                        {
                            return cutJob.CuttingMat.IsNoneAndNotProtector;
					    }
                	}
				}

                return false;
            }
            else
            {
                return false;

            }

		}
	}
}
