namespace BRADETO.XamarinFormsUtils.Localization
{
    /// <summary>
    /// The app's texts by key. The app registers its translator with DependencyService, where
    /// TranslateExtension and TranslateConverter find it.
    /// </summary>
    public interface ITranslator
    {
        /// <summary>The text of the key, or the key itself when there is none.</summary>
        string GetString(string key);

        /// <summary>The text of the key, or null when there is none.</summary>
        string TryToGetString(string key);
    }
}
