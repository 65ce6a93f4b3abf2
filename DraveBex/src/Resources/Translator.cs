using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;

[assembly: Dependency(typeof(DraveBex.Resources.Translator))]

namespace DraveBex.Resources
{
    /// <summary>
    /// Texts of Lang.resx in the culture Lang uses.
    /// </summary>
    public class Translator : ITranslator
    {
        /// <summary>The text of the key, or the key itself when Lang has none.</summary>
        public static string GetString(string key)
        {
            return Lang.ResourceManager.GetString(key, Lang.Culture) ?? key;
        }

        string ITranslator.GetString(string key) => GetString(key);

        /// <summary>The text of the key, or null when Lang has none.</summary>
        public string TryToGetString(string key)
        {
            return Lang.ResourceManager.GetString(key, Lang.Culture);
        }
    }
}
