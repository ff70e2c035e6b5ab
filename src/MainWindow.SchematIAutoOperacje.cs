/*
 * Maps the columns of a loaded spreadsheet to contractor fields through an editable schema, saves
 * and loads that schema as one line of quoted, semicolon-separated field names, and runs a timer
 * that periodically reloads the file and repeats an import or update. Checkbox states are copied
 * into the static WyszukiwaczUstawienia before processing, and usunStareWedlugCheckBoxow reads
 * them to clear a contractor's old data. Schema choices live in wiersze, one DGVRow per
 * spreadsheet column, and the grid is refreshed by resetting its ItemsSource. The timer runs off
 * the UI thread, so every control access goes through the Dispatcher. Before each timed run the
 * schema is written to a temp file, reloaded and reapplied.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using MessageBox = System.Windows.MessageBox;


namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Clears each kind of existing contractor data whose option is set in
        /// WyszukiwaczUstawienia, so the following import writes into empty collections instead of
        /// adding to old entries. PobierzUstawieniaZGUI must run first, or the flags keep whatever
        /// values they held before.
        /// </summary>
        private void usunStareWedlugCheckBoxow(IPodmiot podmiot)
        {
            if (WyszukiwaczUstawienia.usunBranzeCheckBox) // Jeśli zaznaczono usuwanie starych branży to je usuń
            {
                podmiot.Dane.Branze.Clear();
            }


            if (WyszukiwaczUstawienia.usunCechyCheckBox)
            {
                podmiot.Dane.Cechy.Clear();
            }


            if (WyszukiwaczUstawienia.usunRachunkiCheckBox)
            {
                podmiot.Dane.Rachunki.Clear();
            }



            if (WyszukiwaczUstawienia.usunZdjeciaCheckBox)
            {
                podmiot.Dane.MediaDokumenty.Clear();
            }

            if (WyszukiwaczUstawienia.usunKontaktyCheckBox)
            {
                podmiot.Dane.Kontakty.Clear();
            }

            if (WyszukiwaczUstawienia.usunNotatkiCheckBox)
            {
                podmiot.Dane.Notatki.Clear();
            }

            if (WyszukiwaczUstawienia.usunOpiekunowCheckBox)
            {
                podmiot.Dane.Opiekunowie.Clear();
            }

            if (WyszukiwaczUstawienia.usunAdresyDodatkoweCheckBox)
            {
                // Addresses are removed one at a time through UsunAdres rather than with Clear.
                // The loop ends only because each call takes the first address out of Dane.Adresy.
                while (podmiot.Dane.Adresy.Count > 0)
                {
                    podmiot.UsunAdres(podmiot.Dane.Adresy.ElementAt(0));
                }
            }

            if (WyszukiwaczUstawienia.usunOddzialyCheckBox)
            {
                // The branch contractors are copied into a list first, so the loop does not
                // enumerate the relation collection while UsunOdbiorce removes entries from it.
                foreach (Podmiot oddzial in podmiot.Dane.PodmiotyPodrzedne.Select(r => r.PodmiotPodrzedny).ToList())
                {
                    podmiot.UsunOdbiorce(oddzial);
                }
            }
        }


        #region Pobieranie danych z UI

        /// <summary>
        /// Pobiera dane CheckBoxow z UI
        /// </summary>
        private void PobierzUstawieniaZGUI()
        {
            // IsChecked.Value throws if a checkbox is in the indeterminate state. Each value is
            // copied into static settings, so processing code can read the choices without
            // touching the controls.
            WyszukiwaczUstawienia.skrocNazwyCheckBox = skrocNazwyCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunBranzeCheckBox = usunBranzeCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunCechyCheckBox = usunCechyCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunRachunkiCheckBox = usunRachunkiCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunZdjeciaCheckBox = usunZdjeciaCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunKontaktyCheckBox = usunKontaktyCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunOpiekunowCheckBox = usunOpiekunowCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunNotatkiCheckBox = usunNotatkiCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunAdresyDodatkoweCheckBox = usunAdresyDodatkoweCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.usunOddzialyCheckBox = usunOddzialyCheckBox.IsChecked.Value;
            WyszukiwaczUstawienia.aktualizujDaneZGus = aktualizujZGusCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Pobiera schemat importu zdefiniowany przez użytkownika i zwraca
        /// jako List<DGVRow>
        /// </summary>
        /// <returns>List<DGVRow> z danymi schematu importu</returns>
        private List<DGVRow> PobierzSchematImportu()
        {
            SchematImportu = new List<DGVRow>();
            // Assumes the grid holds one row per table column, in column order. An item that is
            // not a DGVRow is added as null.
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                SchematImportu.Add(dataGridView1.Items[i] as DGVRow);
            }
            return SchematImportu;
        }
        #endregion

        #region Walidacja

        /// <summary>
        /// Sprawdza schemat importu wybrany przez użytkownika pod względem
        /// ewentualnych błędów logicznych i niepotrzebnych danych
        /// </summary>
        /// <returns>Prawda jeżeli użytkownik chce kontynuować lub nie znaleziono problemów</returns>
        private bool SprawdzPolaSchematu()
        {
            //Sprawdza czy wybrano kilkukrotnie to samo pole ale nie dla tych z wieloma wartościami
            var powtorzeniaPol = wiersze.GroupBy(x => x.schemat.WybranePole)
                .Select(x => new { pole = x.Key, ile = x.Count() })
            .OrderByDescending(x => x.ile);

            // Groups are sorted by count, largest first, so the message names the field chosen
            // most often. Only the first offending field is reported before returning false. A
            // field listed in JestPolemMulti may repeat, for example three columns mapped to
            // "Telefon".
            foreach (var s in powtorzeniaPol)
            {
                if (s.ile > 1 && !JestPolemMulti(s.pole))
                {
                    MessageBox.Show($"Pole \"{s.pole}\" wybrano kilkukrotnie na schemacie.\n\nPopraw schemat i przypisz to pole tylko do jednej kolumny.",
                        "Błędny schemat", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            //Sprawdź czy wybrano do oddziału jakąś encji
            if (wiersze.Any(x => x.schemat.WybranePole.StartsWith("Oddział-") && x.schemat.WybranePole != PoleOddzialUsun))
            {
                // Any branch field other than the delete marker needs a column that names which
                // contractor is the branch. Without it, the branch data has no target.
                if (!wiersze.Any(x => x.schemat.WybranePole == PoleOddzialPodmiot))
                {
                    PokazKomunikatLubZaloguj("Na schemacie wskazano pola Oddział-*, ale nie wskazano pola \"Oddział-Podmiot\" (symbol lub NIP podmiotu, który ma być oddziałem).", "Błędny schemat", MessageBoxImage.Warning, false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sprawdza czy podane pole może mieć wiele wybranych w schemacie
        /// </summary>
        /// <param name="nazwa">Nazwa pola z comboboxa</param>
        /// <returns>Prawda jeżeli pole może mieć wiele wybranych</returns>
        private bool JestPolemMulti(string nazwa)
        {
            // "---" is the value the reset button writes to clear a row, so any number of
            // unassigned columns never counts as a duplicate. Any other name counts as multi only
            // when it equals PoleOddzialUsun.
            return nazwa switch
            {
                "---" => true,
                "Cecha" => true,
                "Telefon" => true,
                "E-mail" => true,
                "Faks" => true,
                "Cecha-Usuń" => true,
                "Zdjęcie" => true,
                "Zamiennik" => true,
                "Dział Sprzedaży" => true,
                "Asortyment Powiązany" => true,
                _ => nazwa == PoleOddzialUsun
            };
        }
        #endregion


        /// <summary>
        /// Włączają i wyłączają pewne elementy UI na czas importu, aktualizacji itp
        /// </summary>
        /// <param name="stan">Prawda to włączenie, fałsz to wyłączenie</param>
        private void ZmienStanUI(bool stan)
        {
            importButton.IsEnabled = stan;
            updateButton.IsEnabled = stan;
            updImpButton.IsEnabled = stan;
            przegladajButton.IsEnabled = stan;
            wczytajButton.IsEnabled = stan;
            pokazButton.IsEnabled = stan;

            // The stop button is not disabled here: it is the one control left active during an
            // operation, and it is shown in bold while the others are disabled.
            if (!stan)
                zatrzymajButton.FontWeight = FontWeights.Bold;
            else
                zatrzymajButton.FontWeight = FontWeights.Normal;

            dataGridView1.IsEnabled = stan;
            expanderUstawienia.IsEnabled = stan;

            skrocNazwyCheckBox.IsEnabled = stan;
            usunCechyCheckBox.IsEnabled = stan;
            usunBranzeCheckBox.IsEnabled = stan;
            usunRachunkiCheckBox.IsEnabled = stan;
            usunZdjeciaCheckBox.IsEnabled = stan;
            usunKontaktyCheckBox.IsEnabled = stan;
            usunOpiekunowCheckBox.IsEnabled = stan;
            usunNotatkiCheckBox.IsEnabled = stan;
            usunAdresyDodatkoweCheckBox.IsEnabled = stan;
            usunOddzialyCheckBox.IsEnabled = stan;
            aktualizujZGusCheckBox.IsEnabled = stan;
            rozpoznajCombo.IsEnabled = stan;
            arkuszeCombo.IsEnabled = stan;
        }

        /// <summary>
        /// Zapisuje aktualnie wybrany przez użytkownika schemat importu do
        /// pliku .impsch
        /// </summary>
        private void zapiszSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze == null || wiersze.Count == 0)
            {
                MessageBox.Show("Musisz wczytać plik, który chcesz importować");
                return;
            }

            // Builds one line with every chosen field in quotes, in grid order, each followed by
            // ';'. For example, fields A and B give "A";"B"; after the last ';' is removed. The
            // guard above ensures there is at least one entry, so a trailing separator is always
            // there to remove.
            string schematDoZapisania = "";
            for (int i = 0; i < wiersze.Count(); i++)
            {
                schematDoZapisania += "\"" + wiersze.ElementAt(i).schemat.WybranePole + "\";";
            }
            schematDoZapisania = schematDoZapisania.Remove(schematDoZapisania.Length - 1);

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Pliki schematów|*.impsch",
                Title = "Zapisz schemat importu",
                FileName = "Schemat importu " + nazwaWczytanegoPliku + ".impsch"
            };

            bool? sfSave = saveFileDialog.ShowDialog();

            if (sfSave == true)
            {
                try
                {
                    File.WriteAllText(saveFileDialog.FileName, schematDoZapisania);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the current schema to a temp file in the same format as the save button, then
        /// parses it back into wczytanySchematDT so WczytajSchematNaDGV can reapply it after the
        /// file is reloaded. Any exception is ignored. ZapisanoSchematLokalnie is false while this
        /// runs and is set back to true in finally whether or not the write succeeded, and the
        /// timer waits on that flag.
        /// </summary>
        private void ZapiszSchematLokalnie()
        {
            try
            {
                ZapisanoSchematLokalnie = false;
                string schematDoZapisania = "";

                if (wiersze != null)
                {
                    for (int i = 0; i < wiersze.Count(); i++)
                    {
                        schematDoZapisania += "\"" + wiersze.ElementAt(i).schemat.WybranePole + "\";";
                    }
                    // If wiersze is empty, no ';' was appended, so the Remove call is skipped and
                    // an empty line is written.
                    if (schematDoZapisania.Length > 0)
                        schematDoZapisania = schematDoZapisania.Remove(schematDoZapisania.Length - 1);
                }

                File.WriteAllText(Path.GetTempPath() + "//schematTEMP.txt", schematDoZapisania);

                // With firstRowHeader false, the single line becomes row 0, and each field name is
                // a column of that row.
                wczytanySchematDT = GetDataTableFromCsv(Path.GetTempPath() + "//schematTEMP.txt", ';', '\"', "utf-8", firstRowHeader: false);
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                ZapisanoSchematLokalnie = true;
            }
        }

        /// <summary>
        /// Otwiera zapisany plik z schematem importu .impsch
        /// </summary>
        private void otworzSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null) // Jeśli UI_Kolumny zostały załadowane (plik został wczytany z importu)
            {
                // Pokaż okno do wczytania pliku .impsch
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Plik schematu importu |*.impsch", // Dostępne pliki tylko .impsch
                    FilterIndex = 1,
                    RestoreDirectory = true
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        var fileName = openFileDialog.FileName;

                        if (fileName != null)
                        {
                            // The file is parsed into wczytanySchematDT and then applied. A parse
                            // failure is shown to the user, and the grid is left unchanged.
                            wczytanySchematDT = GetDataTableFromCsv(openFileDialog.FileName, ';', '\"', "utf-8", false);
                            WczytajSchematNaDGV(wyswietlajBledy: true);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else
                MessageBox.Show("Musisz wczytać plik, który chcesz importować");
        }

        /// <summary>
        /// Copies field names from row 0 of wczytanySchematDT into wiersze by position. Column i
        /// sets row i, so the schema only fits a file whose columns are in the same order. When
        /// wyswietlajBledy is false, as on the timer path, a column count mismatch is applied
        /// without asking.
        /// </summary>
        private void WczytajSchematNaDGV(bool wyswietlajBledy = true)
        {
            if (wczytanySchematDT != null)
            {
                int ilPol = wczytanySchematDT.Columns.Count;
                var zastosuj = true;

                // Jeśli jest inna ilość kolumn zapytaj czy otworzyć schemat wczytany z tym, co jest w oknie z obecnie wczytanym plikiem
                if (wyswietlajBledy)
                {
                    // When the column counts differ, the user decides. Answering No clears zastosuj,
                    // so nothing is applied.
                    if (ilPol != wiersze.Count)
                    {
                        if (MessageBox.Show("Ilość kolumn w pliku importu i w pliku schematu się nie zgadza. Czy chcesz otworzyć ten schemat mimo to?", "Czy na pewno chcesz otworzyć?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            zastosuj = false;
                    }
                }

                if (zastosuj)
                {
                    for (int i = 0; i < ilPol; i++)
                    {
                        // Positions beyond either side are skipped. For example, a schema with 5
                        // columns over a file with 3 columns sets rows 0 to 2 and ignores the
                        // rest. A shorter schema leaves the remaining rows with their current
                        // choice.
                        if (i < wiersze.Count && i < wczytanySchematDT.Columns.Count && wczytanySchematDT.Rows.Count > 0)
                        {
                            wiersze[i].schemat.WybranePole = wczytanySchematDT.Rows[0][i].ToString(); // Zapisz schemat do Data Grid View
                        }
                    }

                    // Setting ItemsSource to null and back makes the grid re-read the changed
                    // rows.
                    dataGridView1.ItemsSource = null;
                    dataGridView1.ItemsSource = wiersze;
                }
            }

        }

        /// <summary>
        /// Wczytuje do UI ustawienia zapisane wcześniej (np. skróć nazwy kontrahentów,
        /// rozpoznawaj kolumny wedle, itp)
        /// </summary>
        private void UI_WczytajUstawienia()
        {
            try
            {
                skrocNazwyCheckBox.IsChecked = Properties.Settings.Default.UI_AutomatycznieSkracaj;

                string tmpRozp = Properties.Settings.Default.UI_RozpoznajWg;

                // The saved text is matched against each combo item's ToString. If nothing
                // matches, the current selection stays.
                foreach (var item in rozpoznajCombo.Items)
                {
                    if (item.ToString() == tmpRozp)
                        rozpoznajCombo.SelectedItem = item;
                }

                var tmpTimer_RodzajOperIdx = Properties.Settings.Default.timer_RodzajOperIdx;

                // Stored values 1, 2 and 3 correspond to combo indexes 0, 1 and 2. Any other
                // stored value leaves the selection unchanged. Failures are ignored, so a bad
                // setting only leaves a control at its default.
                if (tmpTimer_RodzajOperIdx == 1)
                    comboBoxRodzajAutoOperacji.SelectedIndex = 0;
                else if (tmpTimer_RodzajOperIdx == 2)
                    comboBoxRodzajAutoOperacji.SelectedIndex = 1;
                else if (tmpTimer_RodzajOperIdx == 3)
                    comboBoxRodzajAutoOperacji.SelectedIndex = 2;

                textBoxPowtarzajAutoCo.Text = Properties.Settings.Default.timer_Czas;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Zapisuje do pliku ustawienia takie jak (np. skróć nazwy kontrahentów,
        /// rozpoznawaj kolumny wedle, itp)
        /// </summary>
        private void UI_ZapiszUstawienia()
        {
            // Nothing is written while UI_Zaladowano is false, so handlers that fire while
            // controls are being filled do not overwrite the stored settings.
            if (UI_Zaladowano)
            {
                try
                {
                    Properties.Settings.Default.UI_AutomatycznieSkracaj = skrocNazwyCheckBox.IsChecked.Value;
                    // If no item is selected, this throws. The outer catch then skips Save, and
                    // none of the values set before it are persisted.
                    Properties.Settings.Default.UI_RozpoznajWg = rozpoznajCombo.SelectedItem.ToString();

                    if (comboBoxRodzajAutoOperacji.SelectedIndex == 0)
                        Properties.Settings.Default.timer_RodzajOperIdx = 1;
                    else if (comboBoxRodzajAutoOperacji.SelectedIndex == 1)
                        Properties.Settings.Default.timer_RodzajOperIdx = 2;
                    else if (comboBoxRodzajAutoOperacji.SelectedIndex == 2)
                        Properties.Settings.Default.timer_RodzajOperIdx = 3;

                    try
                    {
                        Properties.Settings.Default.timer_Czas = textBoxPowtarzajAutoCo.Text;
                    }
                    catch
                    {
                    }

                    Properties.Settings.Default.Save();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link's own URI is the default. The two named links replace it with an
                // address from UstawieniaGlobalne, and the buy link picks one of two addresses
                // depending on the current text of runKupText.
                var tmpUrl = e.Uri?.AbsoluteUri;
                if (sender is System.Windows.Documents.Hyperlink link)
                {
                    if (link.Name == "hyperlinkPobierz")
                    {
                        tmpUrl = UstawieniaGlobalne.LinkPobierz;
                    }
                    else if (link.Name == "hyperlinkKup")
                    {
                        if (runKupText != null && runKupText.Text == "Sprawdź All Inclusive")
                            tmpUrl = UstawieniaGlobalne.LinkAllInclusive;
                        else
                            tmpUrl = UstawieniaGlobalne.LinkKup;
                    }
                }

                // With no address, the event is left unhandled and nothing is opened.
                if (string.IsNullOrEmpty(tmpUrl))
                    return;

                // UseShellExecute hands the address to the system's default handler, such as the
                // browser.
                Process.Start(new ProcessStartInfo(tmpUrl) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a modal suggestion window and passes it the nip and the data returned by
            // UstawieniaGlobalne.Pobierz_DaneDodatku.
            new ApiNexoDodatki.ZglosSugestieWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "").ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Bug reports are blocked while czyJestNowszaWersja is set, and the user is asked to
            // update first.
            if (czyJestNowszaWersja)
            {
                MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                new ApiNexoDodatki.ZglosBladWindow(nip, UstawieniaGlobalne.Pobierz_DaneDodatku(), "").ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Czyści aktualnie załadowany schemat importu
        /// </summary>
        private void wyczyscSchematButton_Click(object sender, RoutedEventArgs e)
        {
            if (wiersze != null)
            {
                // Every row is reset to the first entry of ComboboxLista. If the list is empty,
                // each row gets null.
                for (int i = 0; i < wiersze.Count; i++)
                    wiersze[i].schemat.WybranePole = ComboboxLista.FirstOrDefault();

                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = wiersze;
            }
        }

        /// <summary>
        /// Event służący do otwierania w przeglądarce systemowej URLi z okienka 
        /// </summary>
        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Windows.Forms.WebBrowser webBrowser = sender as System.Windows.Forms.WebBrowser;
            if (webBrowser != null)
            {
                // Cancelling stops the control from opening its own window. Senders other than a
                // WinForms WebBrowser are ignored.
                e.Cancel = true;
                // The address to open is taken from the browser control's status text; only a web
                // address is opened, in the system browser.
                if (Uri.TryCreate(webBrowser.StatusText, UriKind.Absolute, out Uri adres) && (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps))
                    Process.Start(new ProcessStartInfo(adres.AbsoluteUri) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Handler for text input that rejects a keystroke when it contains any non-digit. For
        /// example, "7" is accepted and "-" or "a" is blocked. Pasted text does not go through this
        /// handler.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); // Regex oznacza wszystko, co nie jest liczbą
            e.Handled = regex.IsMatch(e.Text);  // e.Handled = true; oznacza wszystko, co wyświetla regex                                   
        }

        List<DGVRow> wierszeTemp = new List<DGVRow>();
        private void checkBoxAutoOperacje_Checked(object sender, RoutedEventArgs e)
        {
            // Auto-operation needs a loaded table and a filled grid. Otherwise the checkbox is
            // unchecked again, which also runs the Unchecked handler.
            if (dTable != null && dataGridView1.Items.Count > 0)
            {
                if (UI_Zaladowano)
                {
                    UI_ZapiszUstawienia();

                    try
                    {
                        string sciezkaPliku = sciezkaTextBox.Text;

                        // The interval is entered in minutes and counted in ticks compared against
                        // seconds. For example, 15 becomes 900. Non-numeric text throws here, and
                        // the catch leaves the timer stopped.
                        ustawionoSekund = Convert.ToInt32(textBoxPowtarzajAutoCo.Text) * 60;

                        if (File.Exists(sciezkaPliku))
                        {
                            // The tick counter is reset only when the timer is started. That is
                            // why the TextChanged handler disables the timer before calling this
                            // method: it forces a fresh countdown.
                            if (!timerAutoOperacji.Enabled)
                            {
                                timerAutoOperacji.Enabled = true;
                                timerAutoOperacji_Sekund = 0;
                                timerAutoOperacji.AutoReset = true;
                            }
                        }
                        else
                        {
                            // The counter goes from 0 to 1, the message is shown, and it is reset
                            // to 0. So the message appears each time this branch runs.
                            ileWyswietlonoRazyMsgBoxZTimera++;
                            if (ileWyswietlonoRazyMsgBoxZTimera < 2)
                            {
                                MessageBox.Show("Plik z podanej ścieżki nie istnieje. Wczytaj poprawny plik i zaznacz ponownie to pole.");
                                ileWyswietlonoRazyMsgBoxZTimera = 0;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                MessageBox.Show("Przed uruchomieniem timera należy wczytać plik i ustawić schemat wedle potrzeb.", "Wczytaj plik", MessageBoxButton.OK, MessageBoxImage.Warning);
                checkBoxAutoOperacje.IsChecked = false;
            }
        }

        private void checkBoxAutoOperacje_Unchecked(object sender, RoutedEventArgs e)
        {
            if (UI_Zaladowano)
            {
                UI_ZapiszUstawienia();

                // Only the timer is stopped. A run that has already been queued on the Dispatcher
                // still executes.
                timerAutoOperacji.Enabled = false;
            }
        }

        private void textBoxPowtarzajAutoCo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pasted text is not filtered by NumberValidationTextBox, so only a whole number is taken.
            if (int.TryParse(textBoxPowtarzajAutoCo.Text, out int minuty))
            {
                // When the option is active, the timer is disabled and the Checked handler is
                // called again. That handler rereads the text, recomputes the interval and
                // restarts the count from zero. It does not use its sender or event arguments, so
                // null is passed for both.
                if (checkBoxAutoOperacje.IsChecked.Value)
                {
                    timerAutoOperacji.Enabled = false;
                    checkBoxAutoOperacje_Checked(null, null);
                }

                ustawionoSekund = minuty * 60;
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the operation type is read through Dispatcher.Invoke. Each
        /// tick adds one to timerAutoOperacji_Sekund. When the count reaches ustawionoSekund, the
        /// counter is cleared, the timer is stopped, the schema is saved, and the file reload,
        /// schema reapply and selected operation are queued on the UI thread in that order.
        /// </summary>
        private void timerAutoOperacji_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                string wybranyRodzajOperacji = "";
                base.Dispatcher.Invoke(() =>
                {
                    wybranyRodzajOperacji = comboBoxRodzajAutoOperacji.Text;
                });

                timerAutoOperacji_Sekund++;
                if (ustawionoSekund <= timerAutoOperacji_Sekund)
                {
                    #region Zrestartuj timer i uruchom proces importu
                    timerAutoOperacji_Sekund = 0;
                    // Stopping the timer keeps further ticks from starting a second run while this
                    // one is queued. For the three named operations, this method does not
                    // re-enable it.
                    timerAutoOperacji.Enabled = false;

                    ZapiszSchematLokalnie();

                    // Spins until ZapiszSchematLokalnie sets its flag in finally. That method runs
                    // synchronously on this thread, so the flag is already true when the loop is
                    // first checked.
                    do
                    {
                        // Poczekaj, aż schemat zostanie zapisany lokalnie
                    } while (!ZapisanoSchematLokalnie);

                    // The reload and the schema reapply are queued before the operation, and the
                    // Dispatcher runs them in that order. The reload rebuilds the grid, and the
                    // reapply restores the saved choices onto it before importing or updating.
                    base.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        wczytajButton_Click(null, null);
                        WczytajSchematNaDGV(wyswietlajBledy: false);
                    }), System.Array.Empty<object>());

                    switch (wybranyRodzajOperacji)
                    {
                        case "TYLKO IMPORT":
                            base.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                importButton_Click(null, null);
                            }), System.Array.Empty<object>());
                            break;
                        case "TYLKO AKTUALIZACJA":
                            base.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                updateButton_Click(null, null);
                            }), System.Array.Empty<object>());
                            break;
                        case "AKTUALIZACJA I IMPORT":
                            base.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                updImpButton_Click(null, null);
                            }), System.Array.Empty<object>());
                            break;
                        default:
                            // For combo text that matches none of the three operations, no work is
                            // queued, and the timer is restarted if the option is still checked.
                            base.Dispatcher.Invoke(() =>
                            {
                                if (checkBoxAutoOperacje.IsChecked.Value)
                                {
                                    if (!timerAutoOperacji.Enabled)
                                    {
                                        timerAutoOperacji.Enabled = true;
                                    }
                                }
                            });
                            break;
                    }
                    #endregion
                }

                // Right after a run the counter is 0, so the full interval is shown. For example,
                // ustawionoSekund 300 at counter 0 gives "0d 00g 05m 00s".
                var remaining = TimeSpan.FromSeconds(ustawionoSekund - timerAutoOperacji_Sekund);
                var czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s",
                    remaining.Days,
                    remaining.Hours,
                    remaining.Minutes,
                    remaining.Seconds);
                base.Dispatcher.BeginInvoke((Action)(() =>
                {
                    labelPozostaloMinut.Content = czas;
                }), System.Array.Empty<object>());
            }
            catch (Exception)
            {
                try
                {
                    // After any failure, the timer is restarted if the option is still checked, so
                    // one bad tick does not end the auto-operation.
                    base.Dispatcher.Invoke(() =>
                    {
                        if (checkBoxAutoOperacje.IsChecked.Value)
                        {
                            if (!timerAutoOperacji.Enabled)
                            {
                                timerAutoOperacji.Enabled = true;
                            }
                        }
                    });
                }
                catch
                {
                }
            }
        }

        private void dgvButtonReset_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button dgvButtonReset = sender as Button;

                if (!string.IsNullOrWhiteSpace(dgvButtonReset?.ToolTip?.ToString()))
                {
                    // The row index is carried in the button's ToolTip text. Text that does not
                    // parse leaves the row unchanged.
                    if (int.TryParse(dgvButtonReset.ToolTip.ToString(), out int idx))
                    {
                        if (idx > -1 && idx <= wiersze.Count)
                        {
                            // The row is cleared only if "---" is in ComboboxLista. Otherwise the
                            // click does nothing.
                            var wyczysc = ComboboxLista.FirstOrDefault(x => x == "---");

                            if (wyczysc != null)
                            {
                                wiersze[idx].schemat.WybranePole = wyczysc;

                                dataGridView1.ItemsSource = null;
                                dataGridView1.ItemsSource = wiersze;
                            }
                        }
                    }
                }
            }
        }

        private void arkuszeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made by code, marked with isProgrammaticChange, and events with nothing
            // newly selected do not reload the file. A user's choice of a different sheet reloads
            // it.
            if (isProgrammaticChange || e.AddedItems.Count == 0) return;

            wczytajButton_Click(null, null);
        }

        /// <summary>
        /// Set by PreviewMouseDown, so the duplicate check below runs only for selections the user
        /// started with the mouse. Changes made by code, such as loading or clearing a schema, are
        /// not checked.
        /// </summary>
        bool userKliknalComboBoxDgv = false;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UI_Zaladowano)
            {
                if (userKliknalComboBoxDgv && e.RemovedItems.Count > 0)
                {
                    var poprzedniePole = e.RemovedItems[0].ToString();

                    if (sender is ComboBox comboBox)
                    {
                        try
                        {
                            // The flag is cleared before the check, so the next selection needs a
                            // new mouse press to be checked again.
                            userKliknalComboBoxDgv = false;
                            var nazwaPola = comboBox.SelectedItem.ToString();

                            if (!JestPolemMulti(nazwaPola))
                            {
                                // UI_Zaladowano is held false while the previous value is
                                // restored. The SelectionChanged raised by that assignment then
                                // fails the outer check and exits without looping.
                                UI_Zaladowano = false;

                                if (!string.IsNullOrWhiteSpace(comboBox?.ToolTip?.ToString()))
                                {
                                    if (int.TryParse(comboBox.ToolTip.ToString(), out int idxWPetli))
                                    {
                                        // The row being edited is excluded through its Index,
                                        // taken from the ToolTip. The message shows a one-based
                                        // position: a match at index 2 is reported as position 3.
                                        int znalazlo = wiersze.FindIndex(x => x.schemat.WybranePole == nazwaPola && x.Index != idxWPetli);

                                        if (znalazlo > -1)
                                        {
                                            string komunikat = "To pole jest już zaznaczone na pozycji " + (znalazlo + 1).ToString();

                                            MessageBox.Show(komunikat, "Pole już wybrane", MessageBoxButton.OK, MessageBoxImage.Warning);

                                            // Restores the field the user replaced, so the
                                            // duplicate choice is undone.
                                            comboBox.SelectedItem = poprzedniePole;
                                        }
                                    }
                                }
                                UI_Zaladowano = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            userKliknalComboBoxDgv = true;
        }
    }
}
