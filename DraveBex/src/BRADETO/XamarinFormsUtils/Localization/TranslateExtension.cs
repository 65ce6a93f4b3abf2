/*
 * Looks up a key's text through the ITranslator registered with DependencyService, both for XAML
 * markup and, through Translate, for TranslateConverter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADETO.XamarinFormsUtils.Localization
{
    /// <summary>
    /// The app's text for a key, e.g. {i18n:Translate Continue}.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Translate(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        internal static string Translate(string key)
        {
            if (key == null)
                return null;
            // With no translator registered, or one that returns null, the key itself is shown.
            return DependencyService.Get<ITranslator>()?.GetString(key) ?? key;
        }
    }
}
