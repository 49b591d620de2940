using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using CastDeck.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CastDeck.VMixBridge.Tests
{
    /// <summary>
    /// Each job as the program joins it, against the stand-ins started in-process on free ports.
    /// The form needs a display, so these run under xvfb-run.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The test expects the third entry, which has no id, to be left out of the combo. The
        /// second has an empty name, so its expected text shows the id in both places, as "b c/2
        /// (b c/2)". Its space and slash exercise the escaping in feed addresses.
        /// </summary>
        private const string Studios = "[{\"id\":\"a\",\"name\":\"Principal\"},{\"id\":\"b c/2\",\"name\":\"\"},{\"name\":\"Sem id\"}]";

        [Fact]
        public void DiscoverStudiosFillsTheComboAndKeepsTheListWhenTheServerFails()
        {
            // The combo is checked right after Open with no click, so the form loads the studio
            // list while it opens. The vMix field points at a closed port here.
            using (var form = Open(StartCastDeck(Studios), ClosedUrl()))
            {
                var studio = StudioCombo(form);
                Assert.Equal(new[] { "Principal  (a)", "b c/2  (b c/2)" }, studio.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal(0, studio.SelectedIndex);
                Click(form, "Atualizar estúdios");
                Assert.Equal("2 estúdio(s) encontrado(s).", Status(form));

                // A server that does not answer changes only the status; the two studios already
                // loaded stay in the combo.
                TextBox(form, 0).Text = ClosedUrl();
                Click(form, "Atualizar estúdios");
                Assert.StartsWith("CastDeck indisponível: ", Status(form));
                Assert.Equal(2, studio.Items.Count);

                // An empty list, unlike a failure, clears the combo.
                TextBox(form, 0).Text = StartCastDeck("[]");
                Click(form, "Atualizar estúdios");
                Assert.StartsWith("Nenhum estúdio encontrado.", Status(form));
                Assert.Empty(studio.Items);
            }
        }

        [Fact]
        public void VMixStatusAtStartShowsTheVersionOrTheHint()
        {
            using (var form = Open(ClosedUrl(), StartVMix()))
            {
                Assert.Equal("vMix conectado — versão stand-in", Status(form));
            }
            using (var form = Open(ClosedUrl(), ClosedUrl()))
            {
                Assert.StartsWith("vMix não respondeu.", Status(form));
            }
        }

        [Fact]
        public void AddToVMixLeavesOneBrowserInputWithTheStudioAddress()
        {
            // Only the address is used; neither path calls the CastDeck server.
            string server = "http://127.0.0.1:3000";
            string api = StartVMix();
            Bridge.AddBrowser(api, Bridge.CastDeckUrl(server, "b c/2", "vpgm"));
            Assert.Equal(new[] { server + "/out/b%20c%2F2?src=vpgm" }, BrowserInputs(api));
            // With nothing listening on the API port, AddBrowser throws rather than returning an
            // error.
            Assert.Throws<WebException>(() => Bridge.AddBrowser(ClosedUrl(), server + "/out/a?src=pgm"));
        }

        [Fact]
        public void CopyUrlAndPreviewNeedAStudio()
        {
            string server = StartCastDeck(Studios);
            using (var form = Open(server, ClosedUrl()))
            {
                Click(form, "Copiar URL");
                // With the first studio selected and the default signal, the address is server +
                // "/out/a?src=pgm".
                Assert.Equal("URL copiada:\n" + server + "/out/a?src=pgm", Status(form));
                Assert.Equal(server + "/out/a?src=pgm", Clipboard.GetText());

                // Empty combo text counts as no studio for both buttons.
                StudioCombo(form).Text = "";
                Click(form, "Copiar URL");
                Assert.Equal("Escolha um estúdio primeiro.", Status(form));
                Click(form, "Abrir prévia");
                Assert.Equal("Escolha um estúdio primeiro.", Status(form));
            }
        }

        [Fact]
        public void HeadlessSendWritesOnlyItsOwnRunToTheLog()
        {
            // Only the address is used; neither path calls the CastDeck server.
            string server = "http://127.0.0.1:3000";
            string api = StartVMix();
            // A fresh folder under the system temp path, so the log read below comes only from
            // these runs.
            string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string log = Path.Combine(temp, "castdeck-vmix-bridge.log");

            // The id is quoted because it holds a space; the arguments are server, API, studio id
            // and signal.
            Send(temp, "--send " + server + " " + api + " \"b c/2\" vpgm");
            Assert.Equal(new[] { "URL=" + server + "/out/b%20c%2F2?src=vpgm", "OK" }, File.ReadAllLines(log));
            Assert.Equal(new[] { server + "/out/b%20c%2F2?src=vpgm" }, BrowserInputs(api));

            Send(temp, "--send");
            // The second run's single error line replaces the first run's two lines instead of
            // being added after them.
            Assert.Equal(new[] { "ERRO=studio-id ausente" }, File.ReadAllLines(log));
        }

        internal static MainForm Open(string server, string api)
        {
            var form = new MainForm();
            TextBox(form, 0).Text = server;
            TextBox(form, 1).Text = api;
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Walks the control tree depth first, each parent before its children, so the order
        /// matches how the form nests its controls.
        /// </summary>
        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var inner in All(child)) yield return inner;
            }
        }

        /// <summary>
        /// 0 is the CastDeck server field, 1 the vMix API field, in the order the form adds them.
        /// </summary>
        internal static TextBox TextBox(Form form, int index)
        {
            return All(form).OfType<TextBox>().ElementAt(index);
        }

        internal static ComboBox StudioCombo(Form form)
        {
            return All(form).OfType<ComboBox>().First();
        }

        internal static void Click(Form form, string text)
        {
            // Single throws if no button or more than one button carries the caption.
            All(form).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        internal static string Status(Form form)
        {
            // The status is the first child of the form's only Panel; a second Panel would make
            // Single throw.
            return All(form).OfType<Panel>().Single().Controls[0].Text;
        }

        internal static string ClosedUrl()
        {
            // The port was free a moment ago and nothing is started on it, so connections to it
            // are expected to fail.
            return "http://127.0.0.1:" + FreePort();
        }

        private static string StartCastDeck(string studiosJson)
        {
            int port = FreePort();
            new CastDeckStub(studiosJson, port).Start();
            return "http://127.0.0.1:" + port;
        }

        private static string StartVMix()
        {
            int port = FreePort();
            new VMixStub(port).Start();
            return "http://127.0.0.1:" + port + "/api/";
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; stopping the listener releases it for the
            // caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string[] BrowserInputs(string api)
        {
            var inputs = XDocument.Parse(Bridge.Get(api, 2500)).Root.Element("inputs").Elements("input");
            return inputs.Where(i => (string)i.Attribute("type") == "Browser").Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Runs the built program as a user does; TMPDIR points its temp folder at the test's own.
        /// </summary>
        private static void Send(string temp, string arguments)
        {
            // The assembly path is quoted so a path with spaces stays one argument to mono.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Bridge).Assembly.Location + "\" " + arguments);
            start.UseShellExecute = false;
            start.EnvironmentVariables["TMPDIR"] = temp;
            using (var process = Process.Start(start))
            {
                // Fails the test if the program is still running after 30 seconds.
                Assert.True(process.WaitForExit(30000));
            }
        }
    }
}
