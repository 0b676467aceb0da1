/*
 * Checks that L10n.Traslate returns the English text for a known key and hands back any other
 * input unchanged, from "?" to the empty string and null. The last test scans the app's sources
 * for literal keys and allows only two that have no text.
 */
using System.Text.RegularExpressions;
using Xunit;
using ZaldaNex.com.utils;
using ZaldaNex.gq.localize;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// L10n.Traslate over the app's English resources.
    /// </summary>
    public class LocalizeTests
    {
        [Fact]
        public void Traslate_finds_a_key()
        {
            Assert.Equal("Sign up", L10n.Traslate("login.signupview.btnsignup"));
            // A number is stored as text and comes back as a string.
            Assert.Equal("12", L10n.Traslate("max_fragrance_item_count"));
            // 1 January 2024 is a Monday, so the key is built from whatever Utils.GetDay returns
            // for it.
            Assert.Equal("Monday", L10n.Traslate("dia_semana_" + Utils.GetDay(new DateTime(2024, 1, 1))));
        }

        [Fact]
        public void Traslate_passes_unknown_text_through()
        {
            Assert.Equal("Add new", L10n.Traslate("Add new"));
            Assert.Equal("?", L10n.Traslate("?"));
            Assert.Equal("", L10n.Traslate(""));
            Assert.Null(L10n.Traslate(null));
        }

        [Fact]
        public void Every_literal_key_in_the_app_has_a_text()
        {
            string raiz = AppContext.BaseDirectory;
            // Climbs up from the test binaries' folder until it reaches the folder that holds the
            // solution file.
            while (!File.Exists(Path.Combine(raiz, "ZaldaNex.sln")))
            {
                raiz = Path.GetDirectoryName(raiz);
            }
            // Only literal arguments written as Traslate("...") are found, and a key whose
            // translation equals the key itself counts as having no text.
            var sinTexto = Directory.GetFiles(Path.Combine(raiz, "src", "ZaldaNex"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "Traslate\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value))
                .Where(k => L10n.Traslate(k) == k)
                .Distinct();
            // In ordinal order, "?" (0x3F) comes before "A" (0x41).
            Assert.Equal(new[] { "?", "Add new" }, sinTexto.OrderBy(k => k, StringComparer.Ordinal));
        }
    }
}
