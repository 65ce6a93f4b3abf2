/*
 * The contract for stored preferences: view flags, the chosen cutter, mat, media and tray ids,
 * known Bluetooth devices, fonts, favourite materials and counters. ArrangeViewModel treats a null
 * or empty MediaSize as automatic media.
 */
using System.Collections.Generic;

namespace DraveBex.Settings
{
    /// <summary>
    /// Settings related to the UI and user information (see Settings).
    /// </summary>
    public interface ISettings
    {
        bool FilterView { get; set; }
        bool IsDropboxVisible { get; set; }
        bool IsFreeDesignsView { get; set; }
        bool IsFiltersLibrary_ButtonsVisible { get; set; }
        bool RememberFontsConsent { get; set; }
        string MachineType { get; set; }
        string MediaSize { get; set; }
        string MatSize { get; set; }
        string TrayType { get; set; }
        bool ShowFavoriteTip { get; set; }
        bool ShowOpenFileFromDeviceMessage { get; set; }
        IList<string> KnownBTDevices { get; set; }
        string LastFirmwareVersions { get; set; }
        bool IsMaterialFavorite(string materialId);
        void SetMaterialFavorite(string materialId, bool favorite);
        bool AutoConnect { get; set; }
        /// <summary>
        /// ArrangeViewModel writes this as invariant-culture "width,height" in millimetres, e.g.
        /// "210,297", and parses it back in its constructor, so both numbers and the comma must be
        /// present.
        /// </summary>
        string CustomMediaSize { get; set; }
        int Successes { get; set; }
        bool UseGoogleFonts { get; set; }
        string LastUsedFontName { get; set; }
        string LastConnectedCutter { get; set; }
    }
}
