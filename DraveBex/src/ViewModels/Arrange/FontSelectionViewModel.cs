/*
 * Lets the user choose a font family for the text shape passed to InitializeAsync, or else keep
 * the last used one. InitializeAsync resolves the last used family and runs a first, unfiltered
 * search. PerformSearch snapshots the matching families from the FontManager cache into `matches`,
 * sorted by name. LoadNextBatch then pages that snapshot into AvailableFonts. Continue writes the
 * chosen name to the shape inside an undo group, rebuilds its text, saves the name in settings and
 * navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalnoZo.Path;
using TalnoZo.Text.FontManager;
using DraveBex.Settings;

namespace DraveBex.ViewModels.Arrange;

/// <summary>
/// Picks the font family of a text shape (the InitializeAsync parameter) from the families the
/// FontManager knows, searched by name and listed in batches.
/// </summary>
public partial class FontSelectionViewModel : ViewModelBase
{
    private const int BatchSize = 30;

    private readonly FontManager fontManager;
    private readonly ISettings settings;
    private SCShape textShape;
    private List<IFontFamily> matches = new List<IFontFamily>();

    [ObservableProperty] private string searchText;
    [ObservableProperty] private FontFamilyItem lastUsedFont;
    [ObservableProperty] private FontFamilyItem selectedFont;
    [ObservableProperty] private bool isLoadingEntries;
    /// <summary>
    /// Integer division: with BatchSize 30 this is 10.
    /// </summary>
    [ObservableProperty] private int remainingItemsThreshold = BatchSize / 3;

    public ObservableCollection<FontFamilyItem> AvailableFonts { get; } = new ObservableCollection<FontFamilyItem>();

    public FontSelectionViewModel(FontManager fontManager, ISettings settings)
    {
        this.fontManager = fontManager;
        this.settings = settings;
    }

    public override Task InitializeAsync(object parameter)
    {
        textShape = parameter as SCShape;
        // Fallback chain: the name saved in settings, then the default family's name looked up in
        // the cache, then the default family object itself, so LastUsedFont is never built from
        // null.
        var lastUsed = Find(settings.LastUsedFontName) ?? Find(IFontFamily.Default.Name) ?? IFontFamily.Default;
        LastUsedFont = new FontFamilyItem(lastUsed);
        PerformSearch();
        return base.InitializeAsync(parameter);
    }

    private IFontFamily Find(string name)
    {
        // Every read of the cache locks on the cache object. A null name returns null without a
        // lookup.
        lock (fontManager.Cache)
            return name != null && fontManager.Cache.TryGetValue(name, out var family) ? family : null;
    }

    [RelayCommand]
    private void PerformSearch()
    {
        // A blank search matches every family. Otherwise the trimmed text is matched anywhere in
        // the name, ignoring case. ToList takes the snapshot under the lock, so later batches page
        // this list and not the live cache.
        lock (fontManager.Cache)
            matches = fontManager.Cache.Values
                .Where(f => string.IsNullOrWhiteSpace(SearchText) || f.Name.Contains(SearchText.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        // Clearing first is required, because LoadNextBatch uses AvailableFonts.Count as its
        // offset into `matches`.
        AvailableFonts.Clear();
        LoadNextBatch();
    }

    [RelayCommand]
    private void LoadNextBatch()
    {
        IsLoadingEntries = true;
        // Example with 45 matches: the first call adds items 0–29, the second adds 30–44, and any
        // later call adds nothing.
        foreach (var family in matches.Skip(AvailableFonts.Count).Take(BatchSize))
            AvailableFonts.Add(new FontFamilyItem(family));
        IsLoadingEntries = false;
    }

    /// <summary>The chosen family (or the last used one) goes to the text shape and is remembered.</summary>
    [RelayCommand]
    private async Task Continue()
    {
        var family = (SelectedFont ?? LastUsedFont)?.FontFamily;
        if (family != null && textShape != null)
        {
            // The family change and the text rebuild form one undo step between UndoAddShapes and
            // UndoFinish.
            App.mainscene.UndoAddShapes();
            textShape.SetTextFamily(family.Name);
            await textShape.RecreateTextAsync(fontManager);
            App.mainscene.UndoFinish();
            settings.LastUsedFontName = family.Name;
        }
        // Navigation back happens even when no family or no shape was available.
        await NavigationService.GoBackAsync();
    }
}
