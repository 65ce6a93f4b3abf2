using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels.Controls;

namespace DraveBex.ViewModels.MatActTool;

/// <summary>
/// ViewModel to manage the Material Selection view.
/// </summary>
internal partial class MatViewModel : ViewModelBase
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public MatViewModel(ICutJobManager cutJobManager, ISettings settings)
	{
		this.cutJobManager = cutJobManager;
		this.settings = settings;
	}

	/// <summary>
	/// Gets the cut job manager.
	/// </summary>
	private readonly ICutJobManager cutJobManager;
	
	/// <summary>
	/// Gets the settings.
	/// </summary>
	private readonly ISettings settings;

	/// <summary>
	/// List of all materials.
	/// </summary>
	private readonly IList<MaterialViewModel> allMaterialList = [];

	/// <summary>
	/// Title of the view (which tool is being customised).
	/// </summary>
	[ObservableProperty]
	private string title = string.Empty;

	/// <summary>
	/// Currently selected filter.
	/// </summary>
	[ObservableProperty]
	private string? selectedFilter;

	/// <summary>
	/// Gets or sets the text currently being searched.
	/// </summary>
	[ObservableProperty]
	private string searchText = "";

	/// <summary>
	/// Gets or sets the materials currently displayed.
	/// </summary>
	[ObservableProperty]
	private IList<MaterialViewModel>? materialList;

	/// <summary>
	/// Gets or sets the material currently being selected.
	/// </summary>
	[ObservableProperty]
	private MaterialViewModel? selectedMaterial;

	/// <summary>
	/// Action tool being used (0 for action tool 1, 1 for action tool 2).
	/// </summary>
	private int toolInUse;

	#region Favorites

	/// <summary>
	/// Toggles whether a material belongs to the users favorites.
	/// </summary>
	/// <param name="material">The material for which to toggle favorite status.</param>
	public void ToggleFavoriteMaterial(MaterialViewModel material)
	{
		// The favourite flag is flipped and then persisted. The displayed list is not rebuilt, so
		// under the favorites filter an unmarked item stays visible until the filter is reapplied.
		material.IsFavorite = !material.IsFavorite;
		settings.SetMaterialFavorite(material.Id, material.IsFavorite);
	}
	#endregion

	#region Command
	/// <summary>
	/// Change the displayed materials according to the currently selected filter.
	/// </summary>
	[RelayCommand]
	private void SelectedFilterChanged()
	{
		// "favorites" is a reserved key, not a category. Any other value, including null, is
		// compared with Category.
		if (SelectedFilter == "favorites")
		{
			MaterialList = allMaterialList.Where(m => m.IsFavorite).ToList();
		}
		else
		{
			MaterialList = allMaterialList.Where(m => SelectedFilter == m.Category).ToList();
		}
		// Changing the filter drops any search, so the list always reflects the filter alone.
		SearchText = ""; // Clear the search text
	}

	/// <summary>
	/// Search for materials according to the entered text.
	/// </summary>
	[RelayCommand]
	private void SearchMaterials()
	{
		// This command is triggered any time the text is updated
		if (string.IsNullOrEmpty(SearchText))
		{
			// If the search text is empty, then apply the current filter
			if (SelectedMaterial != null)
			{
				// An emptied search returns to the selected material's category, not to the last
				// filter. For example, if the user searches "vin" and then clears it, the view
				// goes back to that material's category.
				ChangeFilterProg(SelectedMaterial.Category);
			}
			else
			{
				// With no selection, the full list is shown with no filter.
				MaterialList = allMaterialList;
			}
		}
		else
		{
			// If the search text is not empty, filter according to the materials that match the search text
			MaterialList = allMaterialList.Where(m => m.Name.IndexOf(SearchText, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
			// The filter is cleared so that a later ChangeFilterProg sees a difference and
			// reapplies the category.
			SelectedFilter = null; // Deselect the currently selected filter
		}
	}

	/// <summary>
	/// Command to move to the next view.
	/// </summary>
	[RelayCommand]
	private Task Continue()
		=> NavigationService.NavigateToAsync<ActViewModel>(toolInUse);

	/// <summary>
	/// Command to handle material selection.
	/// </summary>
	[RelayCommand]
	private void SelectedMaterialChanged()
	{
		if (SelectedMaterial != null)
		{
			// The job is updated on selection, before Continue.
			cutJobManager.ActiveCutJob!.SetMaterial(toolInUse, SelectedMaterial.Id);
		}
	}
	#endregion

	public override Task InitializeAsync(object? parameter)
	{
		// The parameter must be a boxed int. 0 selects tool 1 and any other value selects tool 2.
		toolInUse = (int)parameter!;
		Title = toolInUse == 0 ? Lang.WhatMatTool1 : Lang.WhatMatTool2;

		foreach (var mat in cutJobManager.ActiveCutJob!.GetValidMaterials(toolInUse))
		{
			// Custom materials keep their own name, while built-in ones are translated by ID.
			// Search matches against this display name.
			var goodMat = new MaterialViewModel(
				mat.IsCustom ? mat.Name : Translator.GetString(mat.Id),
				mat)
			{ IsFavorite = settings.IsMaterialFavorite(mat.Id) };
			
			allMaterialList.Add(goodMat);
		}

		// This shares the full list instance rather than copying it.
		MaterialList = allMaterialList;

		foreach (var mat in allMaterialList)
		{
			// This preselects the job's current material and opens its category, stopping at the
			// first ID match.
			if (mat.Id == cutJobManager.ActiveCutJob.GetMaterial(toolInUse).Id)
			{
				SelectedMaterial = mat;
				ChangeFilterProg(mat.Category);
				break;
			}
		}

		return base.InitializeAsync(parameter);
	}

	/// <summary>
	/// Programmatically select a filter only if it differs from the one currently selected.
	/// </summary>
	/// <param name="category">The category to select.</param>
	private void ChangeFilterProg(string category)
	{
		// This guard skips rebuilding the list and clearing the search when the category is
		// already selected.
		if (SelectedFilter != category)
		{
			SelectedFilter = category;
			SelectedFilterChanged();
		}
	}
}
