/*
 * A fixed-size, dark-themed window collects the server URL, a studio, the signal and the API URL,
 * then builds the output URL through Bridge. From there it sends it to vMix, copies it, or opens
 * it in a browser. Every handler calls Bridge synchronously on the UI thread, so the window stops
 * responding until a request finishes or times out (2.5 s or 5 s). One status label is the shared
 * output, and each action overwrites it. The studio can come from the discovered list or from text
 * typed or pasted into the editable combo box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace CastDeck.VMixBridge
{
    internal sealed class MainForm : Form
    {
        private readonly TextBox txtCastDeck;
        private readonly TextBox txtVMix;
        /// <summary>
        /// Holds StudioItem objects whose display text is "Name  (Id)". SelectedStudioId relies on
        /// that format when the text has been edited.
        /// </summary>
        private readonly ComboBox cmbStudio;
        private readonly ComboBox cmbSignal;
        private readonly Label lblStatus;
        private readonly Button btnDiscover;
        private readonly Button btnAdd;
        private readonly Button btnCopy;
        private readonly Button btnPreview;

        /// <summary>
        /// Controls are placed with absolute pixel coordinates. The minimum and maximum sizes equal
        /// the client size, so the layout never has to reflow.
        /// </summary>
        public MainForm()
        {
            txtCastDeck = new TextBox();
            txtVMix = new TextBox();
            cmbStudio = new ComboBox();
            cmbSignal = new ComboBox();
            lblStatus = new Label();
            btnDiscover = new Button();
            btnAdd = new Button();
            btnCopy = new Button();
            btnPreview = new Button();

            Text = "CastDeck vMix Bridge";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(660, 470);
            MinimumSize = new Size(660, 470);
            MaximumSize = new Size(660, 470);
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            BackColor = Color.FromArgb(11, 13, 20);
            ForeColor = Color.FromArgb(231, 233, 245);
            Font = new Font("Segoe UI", 9f);
            // If icon extraction fails, the form keeps its default icon instead of failing to
            // open.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var title = new Label();
            title.Text = "CastDeck  ×  vMix";
            title.Font = new Font("Segoe UI Semibold", 20f);
            title.ForeColor = Color.FromArgb(236, 231, 255);
            title.SetBounds(24, 18, 500, 42);
            Controls.Add(title);

            var subtitle = new Label();
            subtitle.Text = "Adiciona o Programa do CastDeck como Web Browser input no vMix.";
            subtitle.ForeColor = Color.FromArgb(156, 160, 181);
            subtitle.SetBounds(26, 62, 600, 24);
            Controls.Add(subtitle);

            AddLabel("Servidor CastDeck", 24, 102);
            txtCastDeck.SetBounds(24, 124, 390, 28);
            txtCastDeck.Text = "http://127.0.0.1:3000";
            StyleInput(txtCastDeck);
            Controls.Add(txtCastDeck);

            btnDiscover.Text = "Atualizar estúdios";
            btnDiscover.SetBounds(430, 122, 190, 30);
            StyleButton(btnDiscover, false);
            btnDiscover.Click += delegate { RefreshStudios(); };
            Controls.Add(btnDiscover);

            AddLabel("Estúdio", 24, 166);
            cmbStudio.SetBounds(24, 188, 400, 28);
            // DropDown (not DropDownList) lets the user type or paste a studio id that discovery
            // did not return.
            cmbStudio.DropDownStyle = ComboBoxStyle.DropDown;
            StyleInput(cmbStudio);
            Controls.Add(cmbStudio);

            AddLabel("Sinal", 444, 166);
            cmbSignal.SetBounds(444, 188, 176, 28);
            cmbSignal.DropDownStyle = ComboBoxStyle.DropDownList;
            // The item order matters: SelectedSignal maps index 1 to "vpgm" and every other index
            // to "pgm".
            cmbSignal.Items.Add("PGM 16:9");
            cmbSignal.Items.Add("PGM vertical 9:16");
            cmbSignal.SelectedIndex = 0;
            StyleInput(cmbSignal);
            Controls.Add(cmbSignal);

            AddLabel("API do vMix", 24, 230);
            txtVMix.SetBounds(24, 252, 390, 28);
            txtVMix.Text = "http://127.0.0.1:8088/api/";
            StyleInput(txtVMix);
            Controls.Add(txtVMix);

            var vhint = new Label();
            vhint.Text = "Ative Settings → Web Controller no vMix.";
            vhint.ForeColor = Color.FromArgb(139, 143, 165);
            vhint.SetBounds(430, 254, 210, 24);
            Controls.Add(vhint);

            btnAdd.Text = "Adicionar ao vMix";
            btnAdd.SetBounds(24, 306, 220, 42);
            StyleButton(btnAdd, true);
            btnAdd.Click += delegate { AddInput(); };
            Controls.Add(btnAdd);

            btnCopy.Text = "Copiar URL";
            btnCopy.SetBounds(258, 306, 120, 42);
            StyleButton(btnCopy, false);
            btnCopy.Click += delegate { CopyUrl(); };
            Controls.Add(btnCopy);

            btnPreview.Text = "Abrir prévia";
            btnPreview.SetBounds(392, 306, 120, 42);
            StyleButton(btnPreview, false);
            btnPreview.Click += delegate { Preview(); };
            Controls.Add(btnPreview);

            var panel = new Panel();
            panel.SetBounds(24, 368, 612, 76);
            panel.BackColor = Color.FromArgb(17, 20, 31);
            panel.BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(panel);

            lblStatus.Text = "Pronto.";
            lblStatus.ForeColor = Color.FromArgb(168, 174, 197);
            lblStatus.SetBounds(12, 8, 584, 58);
            lblStatus.AutoEllipsis = true;
            panel.Controls.Add(lblStatus);

            // Runs once after the window is first shown. RefreshVMix always writes a status, so
            // its message replaces the studio count from RefreshStudios.
            Shown += delegate { RefreshAll(); };
            // Pressing Enter triggers AddInput.
            AcceptButton = btnAdd;
        }

        private void AddLabel(string text, int x, int y)
        {
            var l = new Label();
            l.Text = text;
            l.ForeColor = Color.FromArgb(176, 180, 201);
            l.SetBounds(x, y, 250, 20);
            Controls.Add(l);
        }

        /// <summary>
        /// Only text boxes get the flat border. Combo boxes just take the colors.
        /// </summary>
        private static void StyleInput(Control control)
        {
            control.BackColor = Color.FromArgb(21, 24, 37);
            control.ForeColor = Color.FromArgb(235, 237, 247);
            var tb = control as TextBoxBase;
            if (tb != null) tb.BorderStyle = BorderStyle.FixedSingle;
        }

        private static void StyleButton(Button button, bool primary)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.BackColor = primary ? Color.FromArgb(124, 92, 255) : Color.FromArgb(29, 33, 49);
            button.ForeColor = Color.White;
            button.Font = new Font("Segoe UI Semibold", 9f);
            button.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Resolves the id in three steps. If the text still equals the selected item's display,
        /// its Id is used. Otherwise the text between the last '(' and the last ')' is used, so
        /// "Main (xyz)" gives "xyz". Failing both, the whole trimmed text is used, so a pasted
        /// "abc" gives "abc" and "foo(bar" stays "foo(bar". Blank input returns "", which callers
        /// treat as "no studio".
        /// </summary>
        private string SelectedStudioId()
        {
            var item = cmbStudio.SelectedItem as StudioItem;
            string text = (cmbStudio.Text ?? "").Trim();
            if (item != null && text == item.ToString()) return item.Id;
            int open = text.LastIndexOf('(');
            int close = text.LastIndexOf(')');
            if (open >= 0 && close > open) return text.Substring(open + 1, close - open - 1).Trim();
            return text;
        }

        private string SelectedSignal()
        {
            return cmbSignal.SelectedIndex == 1 ? "vpgm" : "pgm";
        }

        private void RefreshAll()
        {
            RefreshStudios();
            RefreshVMix();
        }

        /// <summary>
        /// The old items are cleared only after discovery succeeds, so on failure the previous list
        /// and selection stay. On success the first studio is selected automatically.
        /// </summary>
        private void RefreshStudios()
        {
            try
            {
                UseWaitCursor = true;
                var studios = Bridge.DiscoverStudios(txtCastDeck.Text);
                cmbStudio.Items.Clear();
                foreach (var studio in studios) cmbStudio.Items.Add(studio);
                if (cmbStudio.Items.Count > 0) cmbStudio.SelectedIndex = 0;
                SetStatus(studios.Count == 0
                    ? "Nenhum estúdio encontrado. Abra o CastDeck e clique em Atualizar estúdios."
                    : studios.Count + " estúdio(s) encontrado(s).");
            }
            catch (Exception ex)
            {
                SetStatus("CastDeck indisponível: " + ex.Message);
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// The exception details are discarded. Any failure, including non-XML replies, shows the
        /// same hint about enabling the web controller.
        /// </summary>
        private void RefreshVMix()
        {
            try
            {
                SetStatus(Bridge.VMixStatus(txtVMix.Text));
            }
            catch (Exception)
            {
                SetStatus("vMix não respondeu. Abra o vMix e ative Settings → Web Controller (porta 8088).");
            }
        }

        /// <summary>
        /// An empty studio id is rejected with a dialog before any network call. On success the
        /// status shows the sent URL on a second line, and the confirmation dialog appears only
        /// after AddBrowser returns without throwing.
        /// </summary>
        private void AddInput()
        {
            string studioId = SelectedStudioId();
            if (studioId.Length == 0)
            {
                MessageBox.Show(this, "Escolha um estúdio ou cole o ID.", "CastDeck", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                UseWaitCursor = true;
                string url = Bridge.CastDeckUrl(txtCastDeck.Text, studioId, SelectedSignal());
                Bridge.AddBrowser(txtVMix.Text, url);
                SetStatus("Web Browser input enviado ao vMix.\n" + url);
                MessageBox.Show(this, "Input adicionado ao vMix.\n\nO vMix pode levar alguns segundos para abrir o navegador.", "CastDeck vMix Bridge", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                SetStatus("Falha ao adicionar no vMix: " + ex.Message);
                MessageBox.Show(this, "Não foi possível adicionar o input.\n\n" + ex.Message + "\n\nConfirme Settings → Web Controller no vMix.", "CastDeck vMix Bridge", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        /// <summary>
        /// The URL is built before the try, so only clipboard errors are caught here. Clipboard
        /// access needs the STA thread set up in Main.
        /// </summary>
        private void CopyUrl()
        {
            string studioId = SelectedStudioId();
            if (studioId.Length == 0) { SetStatus("Escolha um estúdio primeiro."); return; }
            string url = Bridge.CastDeckUrl(txtCastDeck.Text, studioId, SelectedSignal());
            try
            {
                Clipboard.SetText(url);
                SetStatus("URL copiada:\n" + url);
            }
            catch (Exception ex)
            {
                SetStatus("Não foi possível copiar: " + ex.Message);
            }
        }

        private void Preview()
        {
            string studioId = SelectedStudioId();
            if (studioId.Length == 0) { SetStatus("Escolha um estúdio primeiro."); return; }
            string url = Bridge.CastDeckUrl(txtCastDeck.Text, studioId, SelectedSignal());
            try
            {
                // On .NET Framework, Process.Start with a URL goes through the shell, which opens
                // the default browser. Failures such as no associated handler are reported in the
                // status label.
                Process.Start(url);
                SetStatus("Prévia aberta:\n" + url);
            }
            catch (Exception ex)
            {
                SetStatus("Não foi possível abrir a prévia: " + ex.Message);
            }
        }

        /// <summary>
        /// The single status sink. AutoEllipsis truncates text longer than the label, which is two
        /// lines of about 584 pixels.
        /// </summary>
        private void SetStatus(string text)
        {
            lblStatus.Text = text;
        }
    }
}
