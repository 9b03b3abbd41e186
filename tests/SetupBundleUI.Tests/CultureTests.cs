/*
 * Checks that GetCultures offers the translated languages, de and en, with names shown in the
 * current UI language, both before and after switching to German.
 */
using RALDAVIK.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace SetupBundleUI.Tests
{
    public class CultureTests
    {
        [Fact]
        public void GetCulturesOffersTheTranslatedLanguagesNamedInTheUILanguage()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
            // Thread and default cultures are all restored, since SetCulture changes at least the
            // default UI culture, which later tests would otherwise inherit.
            CultureInfo defaultCulture = CultureInfo.DefaultThreadCurrentCulture, defaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                SystemHelper.SetCulture(new CultureInfo("en-US"));
                var cultures = MainViewModel.GetCultures(typeof(Properties.Resources));
                // Sorted so the check does not depend on the order GetCultures returns.
                Assert.Equal(new[] { "de", "en" }, cultures.Select(c => c.Name).OrderBy(n => n));
                Assert.Equal("German", cultures.Single(c => c.Name == "de").DisplayName);

                SystemHelper.SetCulture(cultures.Single(c => c.Name == "de"));
                Assert.Equal("de", CultureInfo.DefaultThreadCurrentUICulture.Name);
                cultures = MainViewModel.GetCultures(typeof(Properties.Resources));
                // After the switch, the language names come out in German.
                Assert.Equal("Deutsch", cultures.Single(c => c.Name == "de").DisplayName);
                Assert.Equal("Englisch", cultures.Single(c => c.Name == "en").DisplayName);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
                CultureInfo.DefaultThreadCurrentUICulture = defaultUICulture;
            }
        }
    }
}
