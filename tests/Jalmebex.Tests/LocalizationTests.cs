/*
 * Reads the test assembly's localization tables from CSV and XML and checks the order of locales,
 * quoting, missing keys and locale fallback.
 */
using DalvaTix;
using Xunit;

namespace Jalmebex.Tests
{
    public class LocalizationTests
    {
        private static LocalizationAccessor TestTables()
        {
            // Data/table.csv (UTF-16 CSV: fi default, pt-BR) and Data/table.xml (de).
            return new LocalizationAccessor(typeof(LocalizationTests).Assembly);
        }

        [Fact]
        public void ReadsCsvAndXmlTables()
        {
            var accessor = TestTables();

            // CSV columns come first in file order, then the XML locale.
            Assert.Equal(new[] { "fi", "pt-BR", "de" }, accessor.SupportedLocales.ToArray());
            accessor.Locale = "pt-BR";
            Assert.Equal("Olá", accessor["greeting"]);
            accessor.Locale = "fi";
            // A quoted CSV value keeps its semicolon, and doubled quotes become single ones.
            Assert.Equal("a;b \"c\"", accessor["quoted"]);
            // A key that no table has gives null.
            Assert.Null(accessor["missing"]);
            accessor.Locale = "de";
            Assert.Equal("Hallo", accessor["greeting"]);
        }

        [Fact]
        public void FallsBackToLanguageThenDefault()
        {
            var accessor = TestTables();

            // de-AT has no column of its own, so it falls back to its language de.
            accessor.Locale = "de-AT";
            Assert.Equal("Hallo", accessor["greeting"]);
            accessor.Locale = "sv-SE";
            // sv-SE matches neither a locale nor a language, so the default fi text is used.
            // Locale still reports the requested name.
            Assert.Equal("Hei", accessor["greeting"]);
            Assert.Equal("sv-SE", accessor.Locale);
        }
    }
}
