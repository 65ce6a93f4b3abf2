using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Models.MatActTool;
using DraveBex.Resources;

namespace DraveBex.ViewModels.MatActTool;

/// <summary>
/// ViewModel to manage the view for choosing tool action (cut or sketch).
/// </summary>
internal partial class ActViewModel : ViewModelBase
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public ActViewModel(ICutJobManager cutJobManager)
	{
		this.cutJobManager = cutJobManager;
	}

	/// <summary>
	/// Gets the cut job manager.
	/// </summary>
	private readonly ICutJobManager cutJobManager;

	/// <summary>
	/// Cut actions that can be displayed.
	/// </summary>
	public ObservableCollection<CutAction> CutActions { get; } = [];

	/// <summary>
	/// Title of the view (depends on which action tool is being used).
	/// </summary>
	[ObservableProperty]
	private string title = string.Empty;

	/// <summary>
	/// Action tool being used (0 for action tool 1, 1 for action tool 2).
	/// </summary>
	private int toolInUse;

	/// <summary>
	/// Gets the currently selected cut action.
	/// </summary>
	/// <returns>The cut action currently selected in the cut job.</returns>
	public CutAction? GetCutAction()
	{
		foreach (var action in CutActions)
		{
			// Matched by ID rather than by reference, so this finds the list entry equal to the
			// job's current action. It returns null when that action is not among the valid ones.
			if (action.CutActionID == cutJobManager.ActiveCutJob!.GetAction(toolInUse).CutActionID)
			{
				return action;
			}
		}

		return null;
	}

	public override Task InitializeAsync(object? parameter)
	{
		// The parameter must be a boxed int, or the cast throws. 0 selects tool 1 and any other
		// value is treated as tool 2 for the title.
		toolInUse = (int)parameter!;
		Title = toolInUse == 0 ? Lang.WhichActionTool1 : Lang.WhichActionTool2;

		// A null result leaves the list empty, so nothing can be selected and Continue stays
		// disabled.
		var addActions = cutJobManager.ActiveCutJob!.GetValidActions(toolInUse);
		if (addActions != null)
		{
			foreach (var action in addActions)
			{
				CutActions.Add(action);
			}
		}

		return base.InitializeAsync(parameter);
	}

	/// <summary>
	/// Sets the new action for the current tool.
	/// </summary>
	/// <param name="actionid">The identifier of the action to set.</param>
	public void SetNewAction(string actionid)
	{
		cutJobManager.ActiveCutJob!.SetAction(toolInUse, actionid);
	}

	/// <summary>
	/// Navigate to the tool view.
	/// </summary>
	[RelayCommand]
	private void Continue()
	{
		// The same holder index is passed on, so the tool view edits the same holder.
		NavigationService.NavigateToAsync<ToolViewModel>(toolInUse);
	}

	#region Properties

	/// <summary>
	/// Gets or sets the currently selected action.
	/// </summary>
	[ObservableProperty]
	private CutAction? selectedAction;

	/// <summary>
	/// Gets or sets a boolean value indicating whether the continue button should be enabled.
	/// </summary>
	[ObservableProperty]
	private bool continueEnabled;

	#endregion

	#region Commands

	/// <summary>
	/// Command to set an action when one is selected.
	/// </summary>
	[RelayCommand]
	private void ActionSelected()
	{
		if (SelectedAction != null)
		{
			// The job changes as soon as an action is picked, before Continue is pressed.
			cutJobManager.ActiveCutJob!.SetAction(toolInUse, SelectedAction.CutActionID);
			// Once enabled, this stays enabled, because clearing the selection does not reset it.
			ContinueEnabled = true;
		}
	}

	#endregion
}
