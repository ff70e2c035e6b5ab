using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// The settings dialog shown before a CSV/TXT file is read (MainWindow.wczytajCSV): the
    /// encoding, the column delimiter and the text qualifier, with the file's first lines as read
    /// in the chosen encoding. After ShowDialog() == OK the choice is in encode, column and text.
    /// </summary>
    public class CsvSettingsForm : Form
    {
        private const int LiczbaWierszyPodgladu = 10;
        private static readonly string[] Kodowania = { "UTF-8", "Windows-1250", "ISO-8859-2" };
        private static readonly string[] NazwySeparatorow = { "; (średnik)", ", (przecinek)", "Tab", "| (kreska)" };
        private static readonly char[] Separatory = { ';', ',', '\t', '|' };
        private static readonly string[] NazwyOgranicznikow = { "\" (cudzysłów)", "' (apostrof)" };
        private static readonly char[] Ograniczniki = { '"', '\'' };

        /// <summary>Nazwa kodowania w postaci, którą przyjmuje Encoding.GetEncoding.</summary>
        public string encode = Kodowania[0];
        /// <summary>Separator kolumn.</summary>
        public char column = Separatory[0];
        /// <summary>Znak ograniczający tekst.</summary>
        public char text = Ograniczniki[0];

        private readonly string sciezka;
        private readonly ComboBox comboKodowanie;
        private readonly ComboBox comboSeparator;
        private readonly ComboBox comboOgranicznik;
        private readonly TextBox podgladTextBox;

        /// <summary>
        /// The WPF owner cannot own a Windows Forms dialog, so the dialog is centred on the screen.
        /// The preview is read once here and again on each change of the encoding.
        /// </summary>
        public CsvSettingsForm(MainWindow owner, string path)
        {
            sciezka = path;

            SuspendLayout();
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Text = "Ustawienia pliku CSV - " + Path.GetFileName(path);
            ClientSize = new Size(640, 420);
            MinimumSize = new Size(480, 360);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            comboKodowanie = DodajWybor("Kodowanie:", Kodowania, 12);
            comboSeparator = DodajWybor("Separator kolumn:", NazwySeparatorow, 44);
            comboOgranicznik = DodajWybor("Ogranicznik tekstu:", NazwyOgranicznikow, 76);

            Controls.Add(new Label { Text = "Podgląd pierwszych wierszy pliku:", Location = new Point(12, 114), AutoSize = true });
            podgladTextBox = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Font = new Font(FontFamily.GenericMonospace, 9F),
                Location = new Point(12, 136),
                Size = new Size(616, 236),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(podgladTextBox);

            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(460, 382), Size = new Size(80, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Button anulujButton = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Location = new Point(548, 382), Size = new Size(80, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.Click += (s, e) => ZapiszWybor();
            Controls.Add(okButton);
            Controls.Add(anulujButton);
            AcceptButton = okButton;
            CancelButton = anulujButton;
            ResumeLayout(false);
            PerformLayout();

            OdswiezPodglad();
            comboKodowanie.SelectedIndexChanged += (s, e) => OdswiezPodglad();
        }

        /// <summary>
        /// A label and a drop-down list at height y, with the first item chosen.
        /// </summary>
        private ComboBox DodajWybor(string etykieta, string[] pozycje, int y)
        {
            Controls.Add(new Label { Text = etykieta, Location = new Point(12, y + 3), AutoSize = true });
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(150, y), Width = 200 };
            combo.Items.AddRange(pozycje);
            combo.SelectedIndex = 0;
            Controls.Add(combo);
            return combo;
        }

        private void ZapiszWybor()
        {
            encode = Kodowania[comboKodowanie.SelectedIndex];
            column = Separatory[comboSeparator.SelectedIndex];
            text = Ograniczniki[comboOgranicznik.SelectedIndex];
        }

        /// <summary>
        /// Shows the file's first lines in the chosen encoding; a read error shows its message.
        /// </summary>
        private void OdswiezPodglad()
        {
            try
            {
                Encoding kodowanie = Encoding.GetEncoding(Kodowania[comboKodowanie.SelectedIndex]);
                podgladTextBox.Text = string.Join(Environment.NewLine, File.ReadLines(sciezka, kodowanie).Take(LiczbaWierszyPodgladu));
            }
            catch (Exception ex)
            {
                podgladTextBox.Text = ex.Message;
            }
        }
    }
}
