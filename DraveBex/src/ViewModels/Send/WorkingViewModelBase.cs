using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;

namespace DraveBex.ViewModels.Send;

/// <summary>
/// Sending route view model (return to settings command, troubleshoot command).
/// </summary>
public abstract partial class WorkingViewModelBase(ICutJobManager cutJobManager) : ViewModelBase
{
	/// <summary>
	/// Cut job manager.
	/// </summary>
	protected readonly ICutJobManager cutJobManager = cutJobManager;
	
	/// <summary>
	/// Command to return to the settings view.
	/// </summary>
	[RelayCommand]
	protected Task ReturnToSettings()
		=> NavigationService.GoBackToAsync<SettingsViewModel>();

	/// <summary>
	/// Command to open the troubleshooting page.
	/// </summary>
	[RelayCommand]
	protected Task Troubleshoot()
	{
		// Only the action on the first tool holder (index 0) picks the help topic, so a sketch
		// there opens the pen sketching help even when the second holder cuts.
		if (cutJobManager.ActiveCutJob!.GetAction(CutJob.TOOL1).CutActionID == "action-sketch")
		{
			// Sketching is unique
			return OpenHelpAsync("sketching-with-pens");
		}
		else
		{
			// Cutting is standard
			return OpenHelpAsync("https://www.vendor.example/faq/solution/machine-cutting-issues");
		}
	}
}
