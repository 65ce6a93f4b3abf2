/*
 * Checks that texts in XAML, in bindings and in direct converter calls are all looked up through
 * the ITranslator registered with DependencyService, here a small German table. It also covers
 * building keys from a format parameter, and what is shown for a key the table lacks.
 */
using System;
using System.Collections.Generic;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace App.Tests
{
    [Collection("Forms")]
    public class LocalizationTests
    {
        // The app's translator, as the app registers it with DependencyService.
        public class Translator : ITranslator
        {
            private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
            {
                ["Continue"] = "Weiter",
                ["Intro_Cut_Title"] = "Schneiden",
                ["Make_Monday_Title"] = "Montag",
            };

            /// <summary>
            /// A miss gives back the key itself, so an untranslated key still shows readable text.
            /// </summary>
            public string GetString(string key) => TryToGetString(key) ?? key;
            public string TryToGetString(string key) => texts.TryGetValue(key, out var text) ? text : null;
        }

        public LocalizationTests()
        {
            FormsPlatform.Init();
            // The constructor runs before each test, so every test sees this translator.
            DependencyService.Register<ITranslator, Translator>();
        }

        [Fact]
        public void XamlTextsComeFromTheAppsTranslator()
        {
            var label = new Label().LoadFromXaml(
                "<Label xmlns=\"http://xamarin.com/schemas/2014/forms\" " +
                "xmlns:i18n=\"clr-namespace:BRADETO.XamarinFormsUtils.Localization;assembly=BRADETO.XamarinFormsUtils\" " +
                "Text=\"{i18n:Translate Continue}\" />");
            Assert.Equal("Weiter", label.Text);

            // The parameter is a format string: the BindingContext "Cut" gives the key
            // "Intro_Cut_Title", which the table maps to "Schneiden".
            label.SetBinding(Label.TextProperty, new Binding(".", converter: new TranslateConverter(), converterParameter: "Intro_{0}_Title"));
            label.BindingContext = "Cut";
            Assert.Equal("Schneiden", label.Text);
        }

        [Fact]
        public void KeysAreFormattedAndUnknownKeysShowThemselves()
        {
            var converter = new TranslateConverter();
            // "{0:G}" formats DayOfWeek.Monday as "Monday", giving "Make_Monday_Title" and so
            // "Montag".
            Assert.Equal("Montag", converter.Convert(DayOfWeek.Monday, typeof(string), "Make_{0:G}_Title", null));
            // With no parameter, the value itself is the key.
            Assert.Equal("Weiter", converter.Convert("Continue", typeof(string), null, null));
            // A key the table lacks comes back unchanged.
            Assert.Equal("NoSuchKey", ((IMarkupExtension)new TranslateExtension { Text = "NoSuchKey" }).ProvideValue(null));
        }
    }
}
