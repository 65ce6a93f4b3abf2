/*
 * Checks Translator lookups: the instance GetString through ITranslator and the static GetString
 * return the same text, TryToGetString returns text for known keys, and an unknown key gives back
 * the key itself from GetString but null from TryToGetString.
 */
using BRADETO.XamarinFormsUtils.Localization;
using DraveBex.Resources;
using Xunit;

namespace App.Tests
{
    public class TranslatorTests
    {
        [Fact]
        public void TranslatorReturnsLangTexts()
        {
            ITranslator translator = new Translator();
            Assert.Equal("Cut All Lines!", translator.GetString("action-cut"));
            Assert.Equal("Cut All Lines!", Translator.GetString("action-cut"));
            Assert.Equal("Accept", translator.TryToGetString("Accept"));
        }

        [Fact]
        public void UnknownKeysGiveTheKeyOrNull()
        {
            Assert.Equal("NoSuchKey", Translator.GetString("NoSuchKey"));
            Assert.Null(new Translator().TryToGetString("NoSuchKey"));
        }
    }
}
