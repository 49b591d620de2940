/*
 * Checks the string rules under the jobs: falling back to default server and API addresses,
 * trimming slashes, building the feed address, and how the form picks the studio id and signal.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CastDeck.VMixBridge.Tests
{
    /// <summary>
    /// The rules the jobs rest on: address normalising, the feed address and the studio id.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void NormalizeFallsBackToDefaultsAndTrimsSlashes()
        {
            Assert.Equal("http://127.0.0.1:3000", Bridge.NormalizeServer("  "));
            Assert.Equal("http://127.0.0.1:3000", Bridge.NormalizeServer(null));
            Assert.Equal("http://host:3000", Bridge.NormalizeServer(" http://host:3000// "));
            Assert.Equal("http://127.0.0.1:8088/api/", Bridge.NormalizeApi(""));
            // "/api/" is added when missing, while an existing "/API//" keeps its case and ends in
            // one slash.
            Assert.Equal("http://host:8088/api/", Bridge.NormalizeApi("http://host:8088"));
            Assert.Equal("http://host:8088/API/", Bridge.NormalizeApi("http://host:8088/API//"));
        }

        [Fact]
        public void CastDeckUrlEscapesTheIdAndOnlyVpgmIsVertical()
        {
            Assert.Equal("http://h/out/b%20c%2F2?src=vpgm", Bridge.CastDeckUrl("http://h/", "b c/2", "vpgm"));
            // "VPGM" gives pgm, so only lowercase "vpgm" selects the vertical feed; the server's
            // trailing slash is dropped in both cases.
            Assert.Equal("http://h/out/a?src=pgm", Bridge.CastDeckUrl("http://h", "a", "VPGM"));
        }

        [Fact]
        public void SelectedStudioIdTakesTheItemTheParenthesesOrTheRawTextAndIndexOneIsVpgm()
        {
            using (var form = JobTests.Open(JobTests.ClosedUrl(), JobTests.ClosedUrl()))
            {
                var studio = JobTests.StudioCombo(form);
                // A selected item gives its Id as a whole, parentheses included.
                studio.Items.Add(new StudioItem { Id = "a(b)", Name = "Nome" });
                studio.SelectedIndex = 0;
                JobTests.Click(form, "Copiar URL");
                Assert.EndsWith("/out/" + Uri.EscapeDataString("a(b)") + "?src=pgm", JobTests.Status(form));

                // Typed text with a parenthesised part gives the trimmed text inside, here "y".
                studio.Text = "Outro  ( y ) ";
                JobTests.Click(form, "Copiar URL");
                Assert.EndsWith("/out/y?src=pgm", JobTests.Status(form));

                studio.Text = "z";
                // The second combo is the signal choice; index 1 turns the feed into vpgm, and the
                // plain text "z" is used as the id unchanged.
                JobTests.All(form).OfType<ComboBox>().Last().SelectedIndex = 1;
                JobTests.Click(form, "Copiar URL");
                Assert.EndsWith("/out/z?src=vpgm", JobTests.Status(form));
            }
        }
    }
}
