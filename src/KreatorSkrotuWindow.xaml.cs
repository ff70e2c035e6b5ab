/*
 * Builds a desktop shortcut that starts this program again in batch mode. The window lists the
 * given profiles. The click handler checks that a profile and an action are chosen, then writes a
 * .lnk through the WScript.Shell COM object. The shortcut's arguments come from the static
 * DanePolaczeniaZeStartu values and the saved nip and klucz settings, so it repeats this session's
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Creates a desktop shortcut that starts the program in batch mode for a saved profile and an
    /// action, with the connection of this session and the saved licence.
    /// </summary>
    public partial class KreatorSkrotuWindow : Window
    {
        public KreatorSkrotuWindow(IEnumerable<ProfilUstawien> profile)
        {
            InitializeComponent();
            listBoxProfile.ItemsSource = profile;
        }

        private void btnUtworzSkrot_Click(object sender, RoutedEventArgs e)
        {
            ProfilUstawien profil = listBoxProfile.SelectedItem as ProfilUstawien;
            if (profil == null)
            {
                MessageBox.Show("Wybierz profil, dla którego ma powstać skrót.", "Kreator skrótu", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ComboBoxItem akcja = comboAkcja.SelectedItem as ComboBoxItem;
            if (akcja == null)
            {
                MessageBox.Show("Wybierz akcję, którą ma wykonać skrót.", "Kreator skrótu", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                string nazwa = "Importer kontrahentów - " + profil.NazwaProfilu + " - " + akcja.Content + ".lnk";
                // Characters that Windows forbids in file names are dropped, so a profile named
                // "A/B" gives a name ending "A B" without the slash, "AB", and the desktop path
                // stays valid.
                nazwa = new string(nazwa.Where(z => !Path.GetInvalidFileNameChars().Contains(z)).ToArray());
                string sciezka = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), nazwa);

                // When the ProgID is not registered the type is null; the exception raised then
                // ends in the catch below as a message box.
                Type typPowloki = Type.GetTypeFromProgID("WScript.Shell");
                if (typPowloki == null)
                    throw new Exception("Brak obiektu WScript.Shell (Windows Script Host).");
                // The COM object is late bound through dynamic, so a wrong member name fails only
                // at run time.
                dynamic powloka = Activator.CreateInstance(typPowloki);
                dynamic skrot = powloka.CreateShortcut(sciezka);
                // The target is the running executable, so the shortcut starts this same program.
                skrot.TargetPath = Environment.ProcessPath;
                skrot.Arguments = ArgumentyWsadowe(profil.NazwaProfilu, (string)akcja.Tag);
                skrot.WorkingDirectory = AppContext.BaseDirectory;
                skrot.Save();

                MessageBox.Show("Utworzono skrót na pulpicie:\n" + sciezka, "Kreator skrótu", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się utworzyć skrótu: " + ex.Message, "Kreator skrótu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command line that App and StartWindow.HandleBatchStartup read. Every value is quoted,
        /// so an empty one still takes its place; passwords are Base64 of UTF-8 (-enc).
        /// </summary>
        private static string ArgumentyWsadowe(string profil, string akcja)
        {
            StringBuilder argumenty = new StringBuilder();
            // The action tag is appended unquoted, so it must hold no spaces or quotes to stay one
            // argument.
            argumenty.Append("-profil " + Cytuj(profil) + " -akcja " + akcja);
            argumenty.Append(" -serwer " + Cytuj(DanePolaczeniaZeStartu.Serwer) + " -baza " + Cytuj(DanePolaczeniaZeStartu.Baza));
            argumenty.Append(" -login " + Cytuj(DanePolaczeniaZeStartu.LoginNexo) + " -haslo " + Cytuj(Base64(DanePolaczeniaZeStartu.HasloNexo)));
            // Windows authentication sends only the -autentykacja flag, which App lists as taking
            // no value; otherwise the SQL login and its encoded password are sent.
            if (DanePolaczeniaZeStartu.Autentykacja)
                argumenty.Append(" -autentykacja");
            else
                argumenty.Append(" -sqluser " + Cytuj(DanePolaczeniaZeStartu.BazaUser) + " -sqlpass " + Cytuj(Base64(DanePolaczeniaZeStartu.BazaPassword)));
            argumenty.Append(" -nip " + Cytuj(Properties.Settings.Default.nip) + " -klucz " + Cytuj(Properties.Settings.Default.klucz));
            // -enc is also in App's list of flags without a value, so nothing may follow it.
            argumenty.Append(" -enc");
            return argumenty.ToString();
        }

        private static string Base64(string wartosc)
        {
            // A null password becomes an empty string, giving the argument "".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(wartosc ?? ""));
        }

        /// <summary>
        /// Quotes a value by the Windows command-line rules: a quote becomes \" and backslashes
        /// before a quote or at the end are doubled.
        /// </summary>
        private static string Cytuj(string wartosc)
        {
            // A quote and the backslashes before it are escaped: a"b becomes a\"b, and a\"b
            // becomes a\\\"b.
            string tekst = Regex.Replace(wartosc ?? "", "(\\\\*)\"", "$1$1\\\"");
            // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\ is
            // written as "C:\dir\\".
            tekst = Regex.Replace(tekst, "(\\\\+)$", "$1$1");
            return "\"" + tekst + "\"";
        }
    }
}
