/*
 * Checks the shipped localization table against the program's sources and against itself. The
 * first test scans the .cs and .xaml files under the listed project folders for key literals and
 * asserts the table has every one. The second asserts English and Finnish have the same keys and
 * that no Finnish text is empty. The last checks that DeviceDescriptionExt takes its country list
 * from the language entries.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalvaTix;
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using Xunit;

namespace Jalmebex.Tests
{
    public class LocalizationTableTests
    {
        private static string SourceRoot()
        {
            // The search starts at the test output folder and walks up to the first folder that
            // holds Jalmebex.csproj.
            var folder = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Jalmebex.csproj")))
                folder = folder.Parent;
            return folder.FullName;
        }

        [Fact]
        public void ShippedTableHoldsEveryKeyTheCodeAsksFor()
        {
            // The patterns find indexer keys on variables named localizer, loc or accessor,
            // message keys of ApplicationException, and any literal starting "export" followed by
            // a capital letter. Group 1 captures the key each time.
            var patterns = new[]
            {
                new Regex(@"(?:localizer|loc|accessor)\[""(\w+)""\]"),
                new Regex(@"ApplicationException\(""(\w+)""\)"),
                new Regex(@"""(export[A-Z]\w+)""")
            };
            // The folder names are taken relative to the source root. Matches from every file and
            // pattern are merged and duplicates removed.
            var keys = new[] { "Jalmebex", "WinUSBDevice", "DalvaTix", "ZenneLix", "Kinet" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(SourceRoot(), d), "*.*", SearchOption.AllDirectories))
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
                .SelectMany(f => patterns.SelectMany(p => p.Matches(File.ReadAllText(f)).Cast<Match>()))
                .Select(m => m.Groups[1].Value)
                .Distinct().ToList();
            // The no-argument accessor, unlike the assembly overload the other tests use for their
            // own tables.
            var table = new LocalizationAccessor();

            // Each pattern kind found at least one key, so the scan itself worked.
            Assert.Contains("autosaveFeedback", keys);
            Assert.Contains("externalBadParameters", keys);
            Assert.Contains("exportCCTLeft", keys);
            // The indexer gives null for a key the table lacks, so any null here is a missing
            // entry.
            Assert.Empty(keys.Where(k => table[k] == null));
            Assert.Equal("English", table["en"]);
            // The defaultCountry value must be a culture name that CultureInfo accepts.
            Assert.NotNull(new CultureInfo(table["defaultCountry"]));
        }

        [Fact]
        public void EveryEntryHasItsFinnishText()
        {
            var table = new LocalizationAccessor();
            // An empty substring matches every id, so these are the full tables for both
            // languages.
            var english = table.GetAllStringsIdContaining("", "en");
            var finnish = table.GetAllStringsIdContaining("", "fi");

            Assert.Equal(english.Keys.OrderBy(k => k), finnish.Keys.OrderBy(k => k));
            Assert.DoesNotContain(finnish, entry => string.IsNullOrEmpty(entry.Value));
            Assert.Equal(new[] { "en", "fi" }, table.SupportedLocales.OrderBy(l => l));
            // Changing Locale changes what the indexer returns from then on.
            table.Locale = "fi";
            Assert.Equal("Tuntematon", table["unknown"]);
            Assert.Equal(",", table["decimalDot"]);
            Assert.Equal("fi-FI", table["defaultCountry"]);
        }

        [Fact]
        public void CountriesComeFromTheLanguageEntries()
        {
            // One description has a country from the list and one has a name that is not on it.
            var known = new DeviceDescriptionExt(new DeviceDescription { Country = "Finland" });
            var unknown = new DeviceDescriptionExt(new DeviceDescription { Country = "Atlantis" });

            Assert.Contains("Finland", known.CountryNames.Keys);
            // CountryNames maps the display name to a two-letter code.
            Assert.Equal("FI", known.CountryNames["Finland"]);
            Assert.Equal("Finland", known.Country);
            Assert.True(known.IsValidCountry);
            Assert.False(unknown.IsValidCountry);
            // Choosing a listed country makes the description valid.
            unknown.Country = "Sweden";
            Assert.True(unknown.IsValidCountry);
        }
    }
}
