using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Models.MatActTool;
using DraveBex.Resources;
using DraveBex.ViewModels.Send;

namespace DraveBex.ViewModels.MatActTool;

/// <summary>
/// ViewModel to manage the view for selecting tools.
/// </summary>
internal partial class ToolViewModel : ViewModelBase
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public ToolViewModel(ICutJobManager cutJobManager)
	{
		this.cutJobManager = cutJobManager;
	}

	/// <summary>
	/// Gets the cut job manager.
	/// </summary>
	private readonly ICutJobManager cutJobManager;

	/// <summary>
	/// Tool types that can be displayed.
	/// </summary>
	public ObservableCollection<ToolType> ToolTypes { get; } = [];

	/// <summary>
	/// Action tool being used (0 for action tool 1, 1 for action tool 2).
	/// </summary>
	private int toolInUse;

	/// <summary>
	/// Gets or sets the currently selected tool type.
	/// </summary>
	[ObservableProperty]
	private ToolType? selectedTool;

	/// <summary>
	/// Title of the view (depends on which action tool is being used).
	/// </summary>
	[ObservableProperty]
	private string title = string.Empty;

	/// <summary>
	/// Gets or sets a boolean value indicating whether the continue button should be enabled.
	/// </summary>
	[ObservableProperty]
	private bool continueEnabled;

	/// <summary>
	/// Gets the currently selected tool type based on the active cut job.
	/// </summary>
	/// <returns>The currently selected tool type, or <see langword="null"/> if none was found.</returns>
	public ToolType? GetToolType()
	{
		foreach (var tool in ToolTypes)
		{
			// Matched by ID, so this finds the list entry equal to the job's current tool. It
			// returns null when that tool is not among the valid ones.
			if (tool.ToolTypeID == cutJobManager.ActiveCutJob!.GetTool(toolInUse).ToolTypeID)
			{
				return tool;
			}
		}
				
		return null;
	}

	/// <summary>
	/// Initializes the view model with the provided parameter.
	/// </summary>
	/// <param name="parameter">The parameter to pass to the view model (tool in use).</param>
	public override Task InitializeAsync(object? parameter)
	{
		// The parameter must be a boxed int, or the cast throws. 0 selects tool 1 and any other
		// value is treated as tool 2 for the title.
		toolInUse = (int)parameter!;
		Title = toolInUse == 0 ? Lang.WhichToolTool1 : Lang.WhichToolTool2;

		// GetValidTools must return a non-null sequence, because it is enumerated without a null
		// check.
		foreach (var tool in cutJobManager.ActiveCutJob!.GetValidTools(toolInUse))
		{
			// Tools are appended to whatever the collection already holds.
			ToolTypes.Add(tool);
		}

		return base.InitializeAsync(parameter);
	}

	#region Commands

	/// <summary>
	/// Command for handling tool selection in the view.
	/// </summary>
	[RelayCommand]
	private void ToolSelected()
	{
		if (SelectedTool != null)
		{
			// The job's tool for this holder changes as soon as a tool is picked. A null selection
			// leaves the job unchanged.
			cutJobManager.ActiveCutJob!.SetTool(toolInUse, SelectedTool.ToolTypeID);
			ContinueEnabled = true;
		}
	}

	/// <summary>
	/// Command for navigating back to the settings view when continuing.
	/// </summary>
	[RelayCommand]
	private void Continue()
		=> NavigationService.GoBackToAsync<SettingsViewModel>();

	#endregion
}
