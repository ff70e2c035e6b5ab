/*
 * Keeps named import profiles and runs the import of counterparties from a loaded spreadsheet on a
 * BackgroundWorker. Saving a profile captures the form's options and each column's chosen field,
 * in order, into ListaProfili and writes the list to disk. Loading a profile checks the 'All In'
 * licence, fills the controls back in, reloads the file through wczytajButton_Click and then
 * applies the saved column mapping. When _batchProfileName is set, failures are logged and thrown
 * instead of being shown in message boxes. importButton_Click checks the mapping and the licence
 * and then starts importWorker. DoWork builds and saves one subject per table row and reports a
 * WynikOperacji for each row; ProgressChanged adds it to the report or the log and updates the
 * counters, and RunWorkerCompleted re-enables the UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ApiNexoDodatki;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using InsERT.Moria.Klienci;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using GenericParsing;
using System.Data.OleDb;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Separator = System.Windows.Controls.Separator;
using Button = System.Windows.Controls.Button;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Data.Common;
using Microsoft.Web.WebView2.Core;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Security.Principal;
using Microsoft.Data.SqlClient;

namespace Nexo_Import_Kontrahentow_XLS
{
    public partial class MainWindow : Window
    {
        #region Obsługa Profili Ustawień

        /// <summary>
        /// Saving needs a profile name and a non-empty wiersze. SchematMapowania is built from the
        /// WybranePole of every row, so a profile without columns would have nothing to map.
        /// </summary>
        private void btnZapiszProfil_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtNazwaProfilu.Text))
            {
                MessageBox.Show("Podaj nazwę dla profilu.", "Brak nazwy", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (wiersze == null || wiersze.Count == 0)
            {
                MessageBox.Show("Nie wczytano pliku lub schemat jest pusty. Nie można zapisać profilu.", "Brak danych", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Unset checkboxes (IsChecked null) are saved as false. SchematMapowania keeps one
            // field name per file column, by position, so it can only be reapplied to a file with
            // the same column count.
            var profil = new ProfilUstawien
            {
                NazwaProfilu = txtNazwaProfilu.Text,
                SciezkaPliku = this.sciezkaTextBox.Text,
                WybranyArkusz = this.arkuszeCombo.Text,
                SkrocNazwy = this.skrocNazwyCheckBox.IsChecked ?? false,
                RozpoznajWg = this.rozpoznajCombo.Text,
                AktualizujZGus = this.aktualizujZGusCheckBox.IsChecked ?? false,
                UsunCechy = this.usunCechyCheckBox.IsChecked ?? false,
                UsunBranze = this.usunBranzeCheckBox.IsChecked ?? false,
                UsunKontakty = this.usunKontaktyCheckBox.IsChecked ?? false,
                UsunRachunki = this.usunRachunkiCheckBox.IsChecked ?? false,
                UsunOpiekunow = this.usunOpiekunowCheckBox.IsChecked ?? false,
                UsunNotatki = this.usunNotatkiCheckBox.IsChecked ?? false,
                UsunAdresyDodatkowe = this.usunAdresyDodatkoweCheckBox.IsChecked ?? false,
                UsunOddzialy = this.usunOddzialyCheckBox.IsChecked ?? false,
                UsunZdjecia = this.usunZdjeciaCheckBox.IsChecked ?? false,
                AutoOperacje = this.checkBoxAutoOperacje.IsChecked ?? false,
                RodzajAutoOperacji = this.comboBoxRodzajAutoOperacji.Text,
                PowtarzajAutoCo = this.textBoxPowtarzajAutoCo.Text,
                SchematMapowania = this.wiersze.Select(w => w.schemat.WybranePole).ToList()
            };

            // Names are compared case-insensitively, so saving "Klienci" while "klienci" exists
            // removes the old entry and appends the new one at the end of the list instead of
            // adding a duplicate.
            var istniejacyProfil = ListaProfili.FirstOrDefault(p => p.NazwaProfilu.Equals(profil.NazwaProfilu, StringComparison.OrdinalIgnoreCase));
            if (istniejacyProfil != null)
            {
                ListaProfili.Remove(istniejacyProfil);
            }
            ListaProfili.Add(profil);

            // The whole list is written to disk after every change in memory, so a profile only
            // survives a restart once this call has run.
            ZapiszProfileNaDysku();
            MessageBox.Show("Profil został zapisany.", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Copies a profile's mapping onto the loaded column rows by index. In batch mode a missing
        /// table or a column-count mismatch is logged and thrown so the caller stops. Interactively
        /// the same problems only show a message box and return.
        /// </summary>
        private void ZastosujSchematDoWierszy(ProfilUstawien wybranyProfil)
        {
            if (wiersze == null)
            {
                string bladWiersze = "Wystąpił błąd: próbowano zastosować schemat, zanim wczytano kolumny (wiersze == null).";
                if (!string.IsNullOrEmpty(_batchProfileName))
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY (ZastosujSchematDoWierszy): " + bladWiersze, false);
                    throw new Exception(bladWiersze);
                }
                MessageBox.Show(bladWiersze, "Błąd ładowania profilu", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A profile without a schema is only a warning, even in batch mode. The rows keep
            // their current fields and loading carries on.
            if (wybranyProfil.SchematMapowania == null)
            {
                string bladSchmat = "Zapisany profil nie zawiera informacji o schemacie mapowania.";
                if (!string.IsNullOrEmpty(_batchProfileName))
                {
                    LogManager.Zaloguj("OSTRZEŻENIE (ZastosujSchematDoWierszy): " + bladSchmat, false);
                    return;
                }
                MessageBox.Show(bladSchmat, "Brak schematu", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The mapping is applied only when the counts are equal. For example, 6 file columns
            // and 6 saved fields are applied one to one, while 6 columns and 5 fields abort with
            // the length error below.
            if (wiersze.Count == wybranyProfil.SchematMapowania.Count)
            {
                for (int i = 0; i < wiersze.Count; i++)
                {
                    // A saved field name that is no longer an option in ComboboxLista falls back
                    // to the first option, so every row still ends up with a value the combo box
                    // can show.
                    if (ComboboxLista.Contains(wybranyProfil.SchematMapowania[i]))
                    {
                        wiersze[i].schemat.WybranePole = wybranyProfil.SchematMapowania[i];
                    }
                    else
                    {
                        wiersze[i].schemat.WybranePole = ComboboxLista[0];
                    }
                }
                // ItemsSource is cleared and then set again so that the grid rebinds and shows the
                // changed WybranePole values of the same collection.
                dataGridView1.ItemsSource = null;
                dataGridView1.ItemsSource = wiersze;
            }
            else
            {
                string bladDlugosci = $"Liczba kolumn pliku ({wiersze.Count}) nie zgadza się z liczbą kolumn w profilu ({wybranyProfil.SchematMapowania.Count}). Operacja przerwana.";
                if (!string.IsNullOrEmpty(_batchProfileName))
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY (ZastosujSchematDoWierszy): " + bladDlugosci, false);
                    throw new Exception(bladDlugosci);
                }
                MessageBox.Show(bladDlugosci, "Błąd schematu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A double-click reuses the load button handler with null arguments, but only when a
        /// profile is selected.
        /// </summary>
        private void listBoxProfile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listBoxProfile.SelectedItem != null)
            {
                btnZaladujProfil_Click(null, null);
            }
        }

        /// <summary>
        /// The licence check comes first. Then, with isProgrammaticChange raised, the controls are
        /// filled from the profile, the file is reloaded, the saved sheet is chosen and the mapping
        /// is applied. In batch mode every failure is logged and rethrown. Interactively it shows a
        /// message and clears the loaded data.
        /// </summary>
        private void btnZaladujProfil_Click(object sender, RoutedEventArgs e)
        {
            bool isBatchModeActive = !string.IsNullOrEmpty(_batchProfileName);
            bool licencjaOk = false;
            try
            {
                // Batch mode forces the licence to be fetched again and suppresses its dialog.
                // Interactive use allows a cached result and lets the check show its own warning.
                licencjaOk = SprawdzLicencjeAllIn(wymusPobranie: isBatchModeActive, pokazMessageBox: !isBatchModeActive);
            }
            catch (Exception exLic)
            {
                string komunikatB = "Krytyczny błąd podczas weryfikacji licencji 'All In': " + exLic.Message;
                if (isBatchModeActive)
                {
                    LogManager.Zaloguj(komunikatB, false);
                    throw;
                }
                MessageBox.Show(komunikatB, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Interactively no second message is needed here, because SprawdzLicencjeAllIn already
            // showed one when pokazMessageBox was true.
            if (!licencjaOk)
            {
                if (isBatchModeActive)
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.", false);
                    throw new Exception("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.");
                }
                return;
            }

            var profilJakoObiekt = listBoxProfile.SelectedItem as ProfilUstawien;
            if (profilJakoObiekt == null)
            {
                string msg = "Nie wybrano profilu do wczytania.";
                if (isBatchModeActive)
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY (btnZaladujProfil_Click): " + msg, false);
                    throw new Exception(msg);
                }
                MessageBox.Show("Wybierz profil z listy, który chcesz wczytać.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The flag stays raised while the controls are filled and the file is reloaded. The
            // finally block lowers it again even when loading throws.
            isProgrammaticChange = true;
            try
            {
                this.sciezkaTextBox.Text = profilJakoObiekt.SciezkaPliku;
                this.skrocNazwyCheckBox.IsChecked = profilJakoObiekt.SkrocNazwy;
                this.rozpoznajCombo.Text = profilJakoObiekt.RozpoznajWg;
                this.aktualizujZGusCheckBox.IsChecked = profilJakoObiekt.AktualizujZGus;
                this.usunCechyCheckBox.IsChecked = profilJakoObiekt.UsunCechy;
                this.usunBranzeCheckBox.IsChecked = profilJakoObiekt.UsunBranze;
                this.usunKontaktyCheckBox.IsChecked = profilJakoObiekt.UsunKontakty;
                this.usunRachunkiCheckBox.IsChecked = profilJakoObiekt.UsunRachunki;
                this.usunOpiekunowCheckBox.IsChecked = profilJakoObiekt.UsunOpiekunow;
                this.usunNotatkiCheckBox.IsChecked = profilJakoObiekt.UsunNotatki;
                this.usunAdresyDodatkoweCheckBox.IsChecked = profilJakoObiekt.UsunAdresyDodatkowe;
                this.usunOddzialyCheckBox.IsChecked = profilJakoObiekt.UsunOddzialy;
                this.usunZdjeciaCheckBox.IsChecked = profilJakoObiekt.UsunZdjecia;
                this.checkBoxAutoOperacje.IsChecked = profilJakoObiekt.AutoOperacje;
                this.comboBoxRodzajAutoOperacji.Text = profilJakoObiekt.RodzajAutoOperacji;
                this.textBoxPowtarzajAutoCo.Text = profilJakoObiekt.PowtarzajAutoCo;

                // The existence check comes after the controls are filled, so on failure the text
                // box already shows the missing path. The exception is handled by the catch below.
                if (!File.Exists(profilJakoObiekt.SciezkaPliku))
                {
                    throw new FileNotFoundException("Plik zapisany w profilu nie istnieje pod ścieżką: " + profilJakoObiekt.SciezkaPliku);
                }

                // The sheet list is emptied before the reload, so the check further down only sees
                // sheets that this reload put into arkuszeCombo.
                this.arkuszeCombo.Items.Clear();
                wczytajButton_Click(null, null);

                string docelowyArkuszZProfilu = profilJakoObiekt.WybranyArkusz;
                string aktualnyWczytanyArkusz = this.arkuszeCombo.SelectedItem?.ToString();

                // Sprawdzanie, czy arkusz z profilu jest dostępny i czy nie jest już aktywny
                if (!string.IsNullOrEmpty(docelowyArkuszZProfilu) && this.arkuszeCombo.Items.Contains(docelowyArkuszZProfilu))
                {
                    // When the reload picked another sheet, the profile's sheet is selected and
                    // the file is loaded a second time. This way the columns being mapped come
                    // from the saved sheet.
                    if (aktualnyWczytanyArkusz != docelowyArkuszZProfilu) // Arkusz z profilu jest inny niż wczytany domyślnie.
                    {
                        this.arkuszeCombo.SelectedItem = docelowyArkuszZProfilu; // Wymuś załadowanie tego arkusza.
                        wczytajButton_Click(null, null);
                        ZastosujSchematDoWierszy(profilJakoObiekt);
                    }
                    else
                    {
                        ZastosujSchematDoWierszy(profilJakoObiekt);
                    }
                }
                else if (!string.IsNullOrEmpty(docelowyArkuszZProfilu)) // Arkusz nie znaleziony na liście
                {
                    string komunikatArkusz = $"Nie można odnaleźć zapisanego arkusza '{docelowyArkuszZProfilu}'. Zastosowano schemat do domyślnego arkusza '{aktualnyWczytanyArkusz}'.";
                    if (isBatchModeActive)
                    {
                        LogManager.Zaloguj("OSTRZEŻENIE (btnZaladujProfil_Click): " + komunikatArkusz, false);
                    }
                    else
                    {
                        MessageBox.Show(komunikatArkusz, "Ostrzeżenie", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    ZastosujSchematDoWierszy(profilJakoObiekt);
                }
                else // Profil nie określa arkusza
                {
                    ZastosujSchematDoWierszy(profilJakoObiekt);
                }

                // The name box is filled only after a successful load. Saving again without
                // renaming then replaces this same profile.
                txtNazwaProfilu.Text = profilJakoObiekt.NazwaProfilu;
            }
            catch (Exception ex)
            {
                string komunikatOgolny = "Błąd podczas ładowania profilu: " + ex.Message;
                if (isBatchModeActive)
                {
                    LogManager.Zaloguj($"BŁĄD KRYTYCZNY (btnZaladujProfil_Click): {komunikatOgolny}\nStackTrace: {ex.StackTrace}", false);
                    throw;
                }
                MessageBox.Show(komunikatOgolny, "Błąd ładowania", MessageBoxButton.OK, MessageBoxImage.Error);

                if (dTable != null)
                {
                    dTable.Rows.Clear();
                }
                if (wiersze != null)
                {
                    wiersze.Clear();
                }
                dataGridView1.ItemsSource = null;
                arkuszeCombo.Items.Clear();
            }
            finally
            {
                isProgrammaticChange = false;
            }
        }

        /// <summary>
        /// Deletion asks for confirmation and writes the list to disk straight away. Choosing No
        /// leaves the list untouched.
        /// </summary>
        private void btnUsunProfil_Click(object sender, RoutedEventArgs e)
        {
            ProfilUstawien wybranyProfil = listBoxProfile.SelectedItem as ProfilUstawien;
            if (wybranyProfil == null)
            {
                MessageBox.Show("Wybierz profil z listy, który chcesz usunąć.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show($"Czy na pewno chcesz usunąć profil '{wybranyProfil.NazwaProfilu}'?", "Potwierdzenie", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ListaProfili.Remove(wybranyProfil);
                ZapiszProfileNaDysku();
            }
        }

        /// <summary>
        /// Finds a profile by case-insensitive name, selects it in the list box and runs the load
        /// handler, which then reads the selection. An unknown name throws before any control is
        /// changed.
        /// </summary>
        private void LoadProfileByName(string profileName)
        {
            var profil = ListaProfili.FirstOrDefault(p => p.NazwaProfilu.Equals(profileName, StringComparison.OrdinalIgnoreCase));
            if (profil == null)
            {
                throw new Exception("Nie można odnaleźć profilu importu o nazwie: '" + profileName + "'.");
            }
            
            listBoxProfile.SelectedItem = profil;
            btnZaladujProfil_Click(null, null);

            // After loading, a missing table or a table without columns is turned into an
            // exception for the caller, naming the path that was tried.
            if (dTable == null || dTable.Columns.Count == 0)
            {
                throw new Exception($"Profil '{profileName}' został wczytany, ale nie udało się wczytać pliku: {sciezkaTextBox.Text}. Sprawdź, czy plik istnieje i jest dostępny.");
            }
        }

        #endregion

        /// <summary>
        /// The shortcut creator needs the 'All In' licence. It receives the current profile list
        /// and opens as a modal dialog owned by this window.
        /// </summary>
        private void btnKreatorSkrotu_Click(object sender, RoutedEventArgs e)
        {
            if (!SprawdzLicencjeAllIn())
                return;
            KreatorSkrotuWindow kreatorSkrotu = new KreatorSkrotuWindow(ListaProfili)
            {
                Owner = this
            };
            kreatorSkrotu.ShowDialog();
        }

        /// <summary>
        /// Sprawdza licencję 'All In'.
        /// </summary>
        public bool SprawdzLicencjeAllIn(bool wymusPobranie = false, bool pokazMessageBox = true)
        {
            try
            {
                // A licence counts as active only when it was returned, has a key, its WaznaDo is
                // not earlier than its own DataDzis, and Zablokowana is not true. For example,
                // WaznaDo equal to DataDzis still passes.
                var licencja = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(this.nip, wymusPobranie);
                if (licencja == null || licencja.Klucz == null || licencja.WaznaDo < licencja.DataDzis || licencja.Zablokowana == true)
                {
                    if (pokazMessageBox)
                        MessageBox.Show("Ta funkcja jest dostępna tylko dla posiadaczy aktywnej licencji 'All Inclusive'.", "Brak licencji 'All Inclusive'", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every exception becomes false, so callers never receive a thrown licence error
                // from this method.
                if (pokazMessageBox)
                    MessageBox.Show("Błąd podczas sprawdzania licencji 'All In': " + ex.Message, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Starts an import. Calls with a null sender skip the NIP question and the error dialogs,
        /// and failures re-enable the automatic-operation timer when that option is on.
        /// </summary>
        private async void importButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UI_ZapiszUstawienia();

                bool pelnyPodmiot = false;
                bool nipPodmiotu = false;
                bool pobierz_NIP_ODGUS = false;
                bool rodzaj = false;
                bool nazwisko = false;
                // Copies each column's chosen field into schemat and records whether Nazwa,
                // Nazwisko, Rodzaj and NIP are mapped. A subject counts as complete with Nazwa, or
                // with both Nazwisko and Rodzaj. For example, columns mapped to Symbol, Nazwisko
                // and Rodzaj give pelnyPodmiot true.
                for (int k = 0; k < this.dTable.Columns.Count; k++)
                {
                    this.schemat[k] = (this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole;
                    if (!(this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole.Equals("Symbol"))
                    {
                        if ((this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole.Equals("Nazwa"))
                        {
                            pelnyPodmiot = true;
                        }
                        else if ((this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole.Equals("Nazwisko"))
                        {
                            nazwisko = true;
                        }
                        else if ((this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole.Equals("Rodzaj"))
                        {
                            rodzaj = true;
                        }
                        else if ((this.dataGridView1.Items[k] as DGVRow).schemat.WybranePole.Equals("NIP"))
                        {
                            nipPodmiotu = true;
                        }
                    }
                }
                if ((nazwisko && rodzaj))
                    pelnyPodmiot = true;

                // With the GUS update on and no NIP column, the user is asked. Yes sets
                // pobierz_NIP_ODGUS, which skips the import so a NIP column can be mapped first.
                // No imports without GUS data.
                if (this.aktualizujZGusCheckBox.IsChecked.Value && !nipPodmiotu && sender != null)
                {
                    if (MessageBox.Show("Wybrano opcję pobierania danych z GUS, ale nie zaznaczono na schemacie pola \"NIP\" koniecznego do pobrania tych danych z GUS. Bez wskazania danych z numerem NIP podmiotu nie pobiorą się żadne dane z GUS.\n\nCzy chcesz wskazać na schemacie kolumnę z numerem NIP podmiotu przed procesem importu?", "Czy chcesz wybrać kolumnę z numerem NIP?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        pobierz_NIP_ODGUS = true;
                    }
                }
                if (!pobierz_NIP_ODGUS)
                {
                    if (pelnyPodmiot)
                    {
                        if (SprawdzPolaSchematu())
                        {
                            // The IsBusy check keeps a second import from starting while one is
                            // already running.
                            if (!this.importWorker.IsBusy)
                            {
                                // Each run gets a new report window, and both counters are reset
                                // to "0" because ProgressChanged parses these labels as integers.
                                this.raportWindow?.Dispose();
                                this.raportWindow = new RaportWindow();
                                this.pomyslnieLabel.Content = "0";
                                this.blednieLabel.Content = "0";
                                this.PobierzUstawieniaZGUI();

                                // The UI is disabled here and re-enabled in RunWorkerCompleted, or
                                // in the catch below if the start fails.
                                this.ZmienStanUI(stan: false);
                                WyszukiwaczUstawienia.skrocNazwyCheckBox = this.skrocNazwyCheckBox.IsChecked.Value;
                                // The licence check runs on the thread pool so the window stays
                                // responsive. A failed check turns on demo mode, which DoWork uses
                                // to stop after five rows.
                                if (await Task.Run(() => UstawieniaGlobalne.CzyWaznaLicencja(this.nip)))
                                {
                                    this.demo = false;
                                    this.kupLabel.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    this.demo = true;
                                    this.kupLabel.Visibility = Visibility.Visible;
                                    if (sender != null)
                                    {
                                        MessageBox.Show("Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }

                                // IsBusy is checked again because other UI-thread handlers can run
                                // while the licence check is awaited.
                                if (!this.importWorker.IsBusy)
                                {
                                    this.PobierzSchematImportu();
                                    WyszukiwaczUstawienia.aktualizujDaneZGus = this.aktualizujZGusCheckBox.IsChecked.Value;
                                    this.importWorker.RunWorkerAsync();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (sender != null) // Tylko pokaż MessageBox jeśli to nie koniec operacji automatycznej
                        {
                            PokazKomunikatLubZaloguj("Nie wybrano wszystkich obowiązkowych pól: Symbol i Nazwa (lub Nazwisko i Rodzaj).", "Błąd", MessageBoxImage.Error);
                        }
                        // On a validation failure the automatic-operation timer is re-armed, so
                        // the automatic cycle keeps running instead of stopping.
                        if (this.checkBoxAutoOperacje.IsChecked.Value && !this.timerAutoOperacji.Enabled)
                        {
                            this.timerAutoOperacji.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown after ZmienStanUI(false) would otherwise leave the window
                // disabled, so the UI is re-enabled first.
                ZmienStanUI(stan: true);
                if (sender != null)
                { // Tylko pokaż MessageBox jeśli to nie koniec operacji automatycznej
                    PokazKomunikatLubZaloguj(ex.Message, "Błąd", MessageBoxImage.Error);
                }
                if (this.checkBoxAutoOperacje.IsChecked.Value && !this.timerAutoOperacji.Enabled)
                {
                    this.timerAutoOperacji.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and handles one table row per loop pass. For each row it sets
        /// the kind, creates the subject, fills the priority fields and the branch, takes GUS data,
        /// fills the remaining mapped fields and saves. A failure inside a row is caught, so it
        /// marks only that row as an error.
        /// </summary>
        private void importWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            try
            {
                Wyszukiwacz wyszukiwacz = new Wyszukiwacz(sfera);
                wyszukiwacz.kluczUpdatu = this.kluczUpdatu;
                WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Import;

                // Inicjalizacja klienta GUS
                var gusClient = new GusGetterClient.Executor(UstawieniaGlobalne.GusGetterUrl, UstawieniaGlobalne.GusGetterToken);

                for (int k = 0; k < this.dTable.Rows.Count; k++)
                {
                    // The loop stops on cancellation, or in demo mode once k reaches 5, which
                    // means rows 0 to 4 are still imported.
                    if (importWorker.CancellationPending || (this.demo && k >= 5))
                    {
                        break;
                    }

                    WynikOperacji wynikDzialaniaBG = new WynikOperacji();
                    // The reported row number is k + 2, so the first data row (k = 0) is reported
                    // as row 2.
                    wynikDzialaniaBG.WierszExcela = k + 2;
                    InsERT.Moria.Klienci.IPodmiot podmiot = null;

                    try
                    {
                        // 1. TWORZENIE PODMIOTU
                        string rodzaj = "Firma";
                        // The kind defaults to "Firma". A Rodzaj column value is trimmed and
                        // lowercased, so " Osoba " becomes "osoba". Any value outside the accepted
                        // list, including an empty cell, fails the whole row.
                        for (int i1 = 0; i1 < this.dTable.Columns.Count; i1++)
                        {
                            if ((this.dataGridView1.Items[i1] as DGVRow).schemat.WybranePole.Equals("Rodzaj"))
                            {
                                string wartoscRodzaju = this.dTable.Rows[k].ItemArray[i1]?.ToString()?.ToLower()?.Trim();
                                if (wartoscRodzaju == "firma" || wartoscRodzaju == "fi" ||
                                     wartoscRodzaju == "osoba" || wartoscRodzaju == "of" ||
                                     wartoscRodzaju == "wspólnik" || wartoscRodzaju == "ws" ||
                                    wartoscRodzaju == "wspolnik" ||
                                        wartoscRodzaju == "pracownik" || wartoscRodzaju == "kd" ||
                                         wartoscRodzaju == "organ podatkowy" || wartoscRodzaju == "or" ||
                                              wartoscRodzaju == "zus" || wartoscRodzaju == "oddział zus" ||
                                            wartoscRodzaju == "oddzial zus" || wartoscRodzaju == "zu" ||
                                            wartoscRodzaju == "fundusz promocji" || wartoscRodzaju == "fq" ||
                                            wartoscRodzaju == "podmiot cesyjny" || wartoscRodzaju == "pc" ||
                                            wartoscRodzaju == "instytucja finansowa" || wartoscRodzaju == "if" ||
                                  wartoscRodzaju == "komornik" || wartoscRodzaju == "ik" ||
                                    wartoscRodzaju == "inna" || wartoscRodzaju == "inna instytucja" || wartoscRodzaju == "ii"
                                    )
                                {
                                    rodzaj = wartoscRodzaju;
                                    break;
                                }
                                else
                                {
                                    wynikDzialaniaBG.Bledy += "Nieprawidłowa wartość Rodzaju. Dopuszczalne wartości, to: Firma, Osoba, Wspólnik lub Pracownik, Organ podatkowy, Oddział ZUS itd.).\n ";
                                    throw new Exception(wynikDzialaniaBG.Bledy);
                                }
                            }
                        }

                        // utworzPodmiot receives either the default "Firma" or the lowercased text
                        // from the file, such as "of" or "osoba".
                        podmiot = wyszukiwacz.utworzPodmiot(rodzaj);
                        PozycjaRaportu pozycja = new PozycjaRaportu(podmiot);

                        // 2. PRZYPISYWANIE PODSTAWOWYCH PÓL (PRIORYTETOWYCH)
                        PobierzDanePriorytetowe(podmiot, wynikDzialaniaBG, k);

                        // 3. OBSŁUGA ODDZIAŁU DOMYŚLNEGO (Z PLIKU)
                        PrzypiszOddzialZWiersza(wyszukiwacz, podmiot, wynikDzialaniaBG, k);

                        // 4. POBIERANIE I PRZYPISANIE DANYCH Z GUS
                        if (WyszukiwaczUstawienia.aktualizujDaneZGus)
                        {
                            string nip = PobierzNIPzPliku(k);
                            if (!string.IsNullOrEmpty(nip))
                            {
                                try
                                {
                                    // GetByNIP is awaited synchronously because DoWork is a
                                    // synchronous handler on a worker thread. A GUS failure only
                                    // adds text to Bledy, and the row carries on without that
                                    // data.
                                    var danePodmiotuGus = gusClient.GetByNIP(nip).GetAwaiter().GetResult();
                                    if (danePodmiotuGus != null)
                                    {
                                        UstawDanePobraneZGus(wyszukiwacz, wynikDzialaniaBG, danePodmiotuGus, pozycja);
                                    }
                                }
                                catch (Exception exGus)
                                {
                                    wynikDzialaniaBG.Bledy += "Błąd pobierania danych z GUS: " + exGus.Message + "\n";
                                }
                            }
                        }

                        // 5. PRZYPISYWANIE POZOSTAŁYCH PÓL (SCHEMAT)
                        for (int i1 = 0; i1 < this.dTable.Columns.Count; i1++)
                        {
                            // Every column is passed to znajdzCeche, including Rodzaj and the
                            // Oddział- columns. Each call works on the subject returned by the one
                            // before, and its message is appended to the row's errors. The
                            // field-by-column order depends on dataGridView1.Items matching the
                            // dTable columns.
                            pozycja = wyszukiwacz.znajdzCeche((this.dataGridView1.Items[i1] as DGVRow).schemat.WybranePole,
                                this.dTable.Rows[k].ItemArray[i1].ToString(),
                                pozycja.podmiot, true);
                            wynikDzialaniaBG.Bledy += pozycja.wiadomosc;
                        }
                        podmiot = pozycja.podmiot;

                        // 6. PODSUMOWANIE I ZAPIS 
                        wynikDzialaniaBG.Symbol = podmiot.Dane.Sygnatura.PelnaSygnatura;
                        wynikDzialaniaBG.Nazwa = podmiot.Dane.NazwaSkrocona;

                        // The subject is disposed after both outcomes. On a failed save, errors
                        // are gathered through Rozszerzenia, and the shared Rozszerzenia.bledy is
                        // reset to null so the next row starts with an empty error list.
                        if (podmiot.Zapisz())
                        {
                            wynikDzialaniaBG.Status = EStatusOperacji.Dodano;
                            podmiot.Dispose();
                        }
                        else
                        {
                            wynikDzialaniaBG.Status = EStatusOperacji.Blad;
                            Rozszerzenia.WypiszBledy(podmiot);
                            wynikDzialaniaBG.Bledy += Rozszerzenia.getBledy();
                            Rozszerzenia.bledy = null;
                            podmiot.Dispose();
                        }
                    }
                    catch (Exception exN)
                    {
                        // An empty or missing name is shown as "(---)" in the report. Bledy is
                        // replaced rather than appended, so text collected earlier in this row,
                        // such as a GUS error, is kept only if the exception message contains it.
                        if (wynikDzialaniaBG.Nazwa == null ||
                            (wynikDzialaniaBG.Nazwa != null && wynikDzialaniaBG.Nazwa == ""))
                        {
                            wynikDzialaniaBG.Nazwa = "(---)";
                        }
                        wynikDzialaniaBG.Status = EStatusOperacji.Blad;
                        if (podmiot != null)
                        {
                            Rozszerzenia.WypiszBledy(podmiot);
                            wynikDzialaniaBG.Bledy = exN.Message + "\n" + Rozszerzenia.getBledy();
                        }
                        else
                        {
                            wynikDzialaniaBG.Bledy = exN.Message;
                        }
                        if (podmiot != null)
                        {
                            podmiot.Dispose();
                        }
                        Rozszerzenia.bledy = null;
                    }
                    if (wynikDzialaniaBG != null)
                    {
                        wynikDzialaniaBG.WierszExcela = k + 2;
                    }
                    // The percentage uses integer division. With 4 rows the reports are 0, 25, 50
                    // and 75, and 100 is only set in RunWorkerCompleted.
                    importWorker.ReportProgress(k * 100 / this.dTable.Rows.Count, wynikDzialaniaBG);
                }
            }
            catch (Exception ex)
            {
                // A failure outside the row loop, such as creating Wyszukiwacz or the GUS client,
                // is reported as a single error entry with progress 0.
                WynikOperacji wynikDzialaniaBG = new WynikOperacji("bg worker", "bg worker",
                    ERodzajOperacji.AktualizacjaIImport, EStatusOperacji.Blad);
                wynikDzialaniaBG.Bledy = ex.Message;
                importWorker.ReportProgress(0, wynikDzialaniaBG);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs on the UI thread. It caps the bar at 100, sends each row result to the report
        /// window or to the log, and counts successes and errors. Any status other than Blad counts
        /// as a success.
        /// </summary>
        private void importWorker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            if (progressBar.Value <= 100)
            {
                progressBar.Value = e.ProgressPercentage >= 100 ? 100 : e.ProgressPercentage;
            }

            WynikOperacji? wynikDzialaniaBG = e.UserState as WynikOperacji;
            if (wynikDzialaniaBG != null)
            {
                // Interactive runs fill the report window. Batch mode and automatic operation
                // write one log line per row instead, with the newlines in Bledy replaced by " |
                // ".
                if (!IsBatchMode && !(this.checkBoxAutoOperacje.IsChecked ?? false))
                {
                    this.raportWindow.DodajInfo(wynikDzialaniaBG);
                }
                else
                {
                    // Podsumowanie wyniku dla pojedynczej operacji do logu
                    string podsumowanieWynikuLog = $"RAPORT_POSTEP: Wiersz={wynikDzialaniaBG.WierszExcela}, Symbol={(string.IsNullOrEmpty(wynikDzialaniaBG.Symbol) ? "(brak)" : wynikDzialaniaBG.Symbol)}, Nazwa={(string.IsNullOrEmpty(wynikDzialaniaBG.Nazwa) ? "(brak)" : wynikDzialaniaBG.Nazwa)}, Status={wynikDzialaniaBG.Status}, Info={(string.IsNullOrEmpty(wynikDzialaniaBG.Bledy) ? "" : "Błąd: " + wynikDzialaniaBG.Bledy.Replace("\n", " | ").Replace("\r", ""))}";
                    LogManager.Zaloguj(podsumowanieWynikuLog, false);
                }


                if (wynikDzialaniaBG.Status != EStatusOperacji.Blad)
                {
                    // The counters live only in the label text, so they rely on the "0" set when
                    // the import starts.
                    int pom = int.Parse(this.pomyslnieLabel.Content.ToString());
                    pom++;
                    this.pomyslnieLabel.Content = pom.ToString();
                }
                else
                {
                    int pom = int.Parse(this.blednieLabel.Content.ToString());
                    pom++;
                    this.blednieLabel.Content = pom.ToString();
                }
            }
        }

        /// <summary>
        /// Re-enables the UI. With automatic operation on and the timer stopped, it re-arms the
        /// timer and returns without showing the report. Otherwise the report opens unless batch
        /// mode is on.
        /// </summary>
        private void importWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;

            ZmienStanUI(stan: true);

            if (this.checkBoxAutoOperacje.IsChecked.Value && !this.timerAutoOperacji.Enabled)
            {
                this.timerAutoOperacji.Enabled = true;
                return;
            }

            if (!IsBatchMode)
            {
                this.raportWindow.Show();
            }
        }

        /// <summary>
        /// Gathers the row's fields mapped to names that start with "Oddział-", except
        /// PoleOddzialUsun, into a DaneOddzialu. It returns null when the PoleOddzialPodmiot value
        /// is empty. An error is added only if other branch fields had values, so a row with
        /// Podmiot empty and Płatnik "tak" gets the message and no branch.
        /// </summary>
        private DaneOddzialu PobierzDaneOddzialu(WynikOperacji wdBG, int k)
        {
            DaneOddzialu dane = new DaneOddzialu();
            bool PoleOddzialuIstnieje = false;
            for (int i1 = 0; i1 < this.dTable.Columns.Count; i1++)
            {
                string pole = (this.dataGridView1.Items[i1] as DGVRow).schemat.WybranePole;
                if (pole.StartsWith("Oddział-") && pole != PoleOddzialUsun)
                {
                    var wartosc = this.dTable.Rows[k].ItemArray[i1].ToString().Trim();
                    // The Podmiot value is stored even when it is empty. Other empty values are
                    // skipped before the switch, and any non-empty one marks that branch data was
                    // given.
                    if (pole == PoleOddzialPodmiot) dane.Podmiot = wartosc; 
                    else if (wartosc == "") 
                        continue; 
                    else
                        if (!PoleOddzialuIstnieje)
                        PoleOddzialuIstnieje = true;
                    // tutaj parsowanie wartości ze stringa do wymaganych typów danych
                    switch (pole)
                    {
                        case PoleOddzialIdWewnetrzne: dane.IdentyfikatorWewnetrzny = wartosc; break; 
                        // Yes/no fields are converted by WartoscLogiczna, which also receives wdBG
                        // and the field name.
                        case PoleOddzialPlatnik: dane.Platnik = WartoscLogiczna(wartosc, pole, wdBG); break;
                        case PoleOddzialStosujCeny: dane.StosujCenyOddzialu = WartoscLogiczna(wartosc, pole, wdBG); break;
                        case PoleOddzialRodzaj:
                            // The kind is looked up in RodzajePowiazania. An unknown value only
                            // adds an error and leaves RodzajPowiazania unset, so the row still
                            // gets the branch.
                            if (RodzajePowiazania.TryGetValue(wartosc, out var rodzaj))
                                dane.RodzajPowiazania = rodzaj; 
                            else
                                wdBG.Bledy += $"Nieprawidłowa wartość {pole} ({wartosc}). Dopuszczalne: Inny, JST, Grupa VAT.\n";
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(dane.Podmiot))
            {
                if (PoleOddzialuIstnieje)
                    wdBG.Bledy += "Podano pola Oddział-*, ale pole Oddział-Podmiot jest puste - oddział pominięty.\n";
                return null;
            }
            return dane;
        }

        /// <summary>
        /// When no branch data is found nothing is assigned. Otherwise the text returned by
        /// PrzypiszOddzial is appended to the row's errors.
        /// </summary>
        private void PrzypiszOddzialZWiersza(Wyszukiwacz wyszukiwacz, InsERT.Moria.Klienci.IPodmiot podmiot, WynikOperacji wynik, int row)
        {
            var daneOddzialu = PobierzDaneOddzialu(wynik, row);
            if (daneOddzialu != null)
                wynik.Bledy += wyszukiwacz.PrzypiszOddzial(podmiot, daneOddzialu);
        }
    }
}
