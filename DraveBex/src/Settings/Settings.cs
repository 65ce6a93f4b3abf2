/*
 * Persists UI preferences, device choices and user details as named values through SettingsBase,
 * each property reading its value with a fallback default and writing it back under its key. Most
 * properties use their own name as the key, while the favourite tip, favourite materials and
 * custom media size use the private constants below. Favourite materials are held in memory as a
 * lazily loaded set, built from a comma-joined stored string on first use and written back in full
 * after every change.
 */
using BRADETO.XamarinFormsUtils.Settings;
using System;
using System.Collections.Generic;
using DraveBexFontItem = DraveBex.ViewModels.Arrange.FontFamilyItem;
namespace DraveBex.Settings
{
    /// <summary>
    /// Settings related to the UI and user information.
    /// </summary>
    public class Settings : SettingsBase, ISettings
    {
        public Settings()
        {
            // The set is only read from storage on first access to favouriteMaterials.Value; for
            // example, a stored "m1,m2" becomes the set {m1, m2}.
            favouriteMaterials = new Lazy<HashSet<string>>(() => new HashSet<string>(GetValueOrDefault(idFavouriteMaterials, string.Empty).Split(',', StringSplitOptions.None)));
        }

        public bool FilterView
        {
            get => GetValueOrDefault(nameof(FilterView), false);
            set => SetValue(value, nameof(FilterView));
        }
        public bool IsDropboxVisible { get => GetValueOrDefault(nameof(IsDropboxVisible), false); set => SetValue(value, nameof(IsDropboxVisible)); }
        public bool IsFreeDesignsView { get => GetValueOrDefault(nameof(IsFreeDesignsView), false); set => SetValue(value, nameof(IsFreeDesignsView)); }
        public bool IsFiltersLibrary_ButtonsVisible { get => GetValueOrDefault(nameof(IsFiltersLibrary_ButtonsVisible), false); set => SetValue(value, nameof(IsFiltersLibrary_ButtonsVisible)); }
        public bool RememberFontsConsent { get => GetValueOrDefault(nameof(RememberFontsConsent), false); set => SetValue(value, nameof(RememberFontsConsent)); }

        public string MachineType { get => GetValueOrDefault(nameof(MachineType), default(string)); set => SetValue(value, nameof(MachineType)); }
        public string MediaSize { get => GetValueOrDefault(nameof(MediaSize), default(string)); set => SetValue(value, nameof(MediaSize)); }
        public string MatSize { get => GetValueOrDefault(nameof(MatSize), default(string)); set => SetValue(value, nameof(MatSize)); }
        public string TrayType { get => GetValueOrDefault(nameof(TrayType), default(string)); set => SetValue(value, nameof(TrayType)); }

        public bool ShowFavoriteTip
        {
            get => GetValueOrDefault(idShowFavouriteTip, true);
            // Writes through AddOrUpdateValue under idShowFavouriteTip rather than SetValue, so
            // the key comes from the constant, not from the property name.
            set => AddOrUpdateValue(idShowFavouriteTip, value);
        }

        public bool ShowOpenFileFromDeviceMessage { get => GetValueOrDefault(nameof(ShowOpenFileFromDeviceMessage), true); set => SetValue(value, nameof(ShowOpenFileFromDeviceMessage)); }

        public IList<string> KnownBTDevices
        {
            // The list is kept as one comma-joined string, and empty entries are dropped, so the
            // empty default gives an empty list and a stored "A,,B" gives [A, B].
            get => GetValueOrDefault(nameof(KnownBTDevices), string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
            set => SetValue(string.Join(',', value), nameof(KnownBTDevices));
        }
        public string LastFirmwareVersions { get => GetValueOrDefault(nameof(LastFirmwareVersions), default(string)); set => SetValue(value, nameof(LastFirmwareVersions)); }

        private const string idShowFavouriteTip = "ShowFavoriteTip";

        private const string idFavouriteMaterials = "FavoriteMaterials";

        private const string idCustomMediaSize = "CustomMediaSize";

        private readonly Lazy<HashSet<string>> favouriteMaterials;

        /// <summary>
        /// The first call here loads the set from storage.
        /// </summary>
        public bool IsMaterialFavorite(string materialId) => favouriteMaterials.Value.Contains(materialId);

        public void SetMaterialFavorite(string materialId, bool favorite)
        {
            // Edits the cached set and then stores all of it again, so later reads through
            // IsMaterialFavorite see the change without reloading.
            var favMaterials = favouriteMaterials.Value;
            if (favorite)
                favMaterials.Add(materialId);
            else
                favMaterials.Remove(materialId);
            // Adding an id already present or removing one that is absent leaves the set
            // unchanged, but the joined string is still written.
            AddOrUpdateValue(idFavouriteMaterials, string.Join(',', favMaterials));
        }

        public bool AutoConnect { get => GetValueOrDefault(nameof(AutoConnect), true); set => SetValue(value, nameof(AutoConnect)); }

        public string CustomMediaSize
        {
            // The default is returned as the raw comma-separated string; nothing here parses or
            // checks the pair.
            get => GetValueOrDefault(idCustomMediaSize, "210,297");
            set => AddOrUpdateValue(idCustomMediaSize, value);
        }
        public int Successes { get => GetValueOrDefault(nameof(Successes), 0); set => SetValue(value, nameof(Successes)); }
        public bool UseGoogleFonts { get => GetValueOrDefault(nameof(UseGoogleFonts), false); set => SetValue(value, nameof(UseGoogleFonts)); }
        /// <summary>
        /// The fallback name is computed on every read by wrapping the default font family in a
        /// FontFamilyItem.
        /// </summary>
        public string LastUsedFontName { get => GetValueOrDefault(nameof(LastUsedFontName), new DraveBexFontItem(TalnoZo.Text.FontManager.IFontFamily.Default).FontFamily.Name); set => SetValue(value, nameof(LastUsedFontName)); }
        public string LastConnectedCutter { get => GetValueOrDefault(nameof(LastConnectedCutter), default(string)); set => SetValue(value, nameof(LastConnectedCutter)); }
    }
}
