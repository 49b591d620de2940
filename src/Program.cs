/*
 * Chooses between the window and a headless mode that sends one AddInput call and exits. Headless
 * mode is selected only when the first argument is exactly "--send". It takes positional arguments
 * for the server, API, studio id and signal, and writes its outcome to a log file in the temp
 * folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CastDeck.VMixBridge
{
    internal static class Program
    {
        /// <summary>
        /// The STA apartment is required by Windows Forms and by the clipboard call in MainForm.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--send")
            {
                HeadlessSend(args);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        private static void HeadlessSend(string[] args)
        {
            string log = Path.Combine(Path.GetTempPath(), "castdeck-vmix-bridge.log");
            try
            {
                File.Delete(log);
                string server = args.Length > 1 ? args[1] : "http://127.0.0.1:3000";
                string api = args.Length > 2 ? args[2] : "http://127.0.0.1:8088/api/";
                string studio = args.Length > 3 ? args[3] : "";
                string signal = args.Length > 4 ? args[4] : "pgm";
                if (studio.Length == 0) throw new ArgumentException("studio-id ausente");
                string url = Bridge.CastDeckUrl(server, studio, signal);
                File.WriteAllText(log, "URL=" + url + Environment.NewLine);
                Bridge.AddBrowser(api, url);
                File.AppendAllText(log, "OK" + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // A failure to write the log is swallowed, so the process ends silently without
                // signalling the error.
                try { File.AppendAllText(log, "ERRO=" + ex.Message + Environment.NewLine); } catch { }
            }
        }
    }
}
