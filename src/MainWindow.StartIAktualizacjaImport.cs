/*
 * Builds the main window and runs the combined update-or-import of contractors from a loaded
 * table, in both interactive and unattended batch mode. The constructor wires three background
 * workers and a timer, checks the version label and sends a usage log in the background. When
 * content is rendered, the window checks demo, NIP and licence, then loads settings and profiles.
 * In batch mode it then starts one worker through TriggerBatchAction, whose completion handler
 * logs results, emails a summary and shuts the application down. The row worker maps each table
 * column to its field through dataGridView1.Items at the same index and reports one WynikOperacji
 * per row. The success and error counters live only in two labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Nexo_Import_Kontrahentow_XLS
{
    public partial class MainWindow : Window
    {
        #region Pola Klasy

        public List<DGVRow> wiersze { get; set; }

        // Publiczna właściwość do sprawdzania, czy uruchomiono w trybie wsadowym
        public bool IsBatchMode => !string.IsNullOrEmpty(_batchProfileName);

        ObservableCollection<ProfilUstawien> ListaProfili = new ObservableCollection<ProfilUstawien>();
        private SmtpSettingsManager smtpSettingsManager = new SmtpSettingsManager();
        System.Data.DataTable dTable = new System.Data.DataTable();
        List<string> ComboboxLista = new List<string>();
        string[] schemat = new string[350];
        List<string> ceny = new List<string>();
        string nazwaWczytanegoPliku = "";
        /// <summary>
        /// Search key for the combined operation; it is copied into the searcher and must be
        /// Symbol, Nazwa, NIP or NIPUE, otherwise every row fails with a key error.
        /// </summary>
        string kluczUpdatu = "";
        /// <summary>
        /// Overwritten by the constructor; for a licensed run it is stripped of dashes and
        /// validated when content is rendered.
        /// </summary>
        string nip = "demo";
        System.ComponentModel.BackgroundWorker importWorker = new System.ComponentModel.BackgroundWorker();
        System.ComponentModel.BackgroundWorker updateWorker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Worker for the combined update-or-import; its DoWork passes one WynikOperacji per row as
        /// the progress UserState.
        /// </summary>
        System.ComponentModel.BackgroundWorker updImpWorker = new System.ComponentModel.BackgroundWorker();


        #endregion
        /// <summary>
        /// A non-empty batchProfileName switches the window into batch mode (see IsBatchMode), in
        /// which message boxes become log entries and the app closes itself when the work is done.
        /// </summary>
        public MainWindow(bool demo, string nip, string nazwaPodmiotu = "", string wersjaNexo = "", string? batchProfileName = null, string? batchAction = null)
        {
            // Must run first, because labelWersja and the other controls used below exist only
            // after the XAML is loaded.
            InitializeComponent();
            // Przypisuje dane wsadowe do pól klasy
            _batchProfileName = batchProfileName;
            _batchAction = batchAction;
            // Wyświetlenie wersji
            labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;

            // Inicjalizacja sfery
            sfera = UruchomSfere(DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.Program,
                DanePolaczeniaZeStartu.LoginNexo, DanePolaczeniaZeStartu.HasloNexo, DanePolaczeniaZeStartu.Autentykacja, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword);

            // When demo is set, each row loop stops after five rows.
            this.demo = demo;
            this.nip = nip;

            // Inicjalizacja BackgroundWorkerów
            importWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(importWorker_DoWork);
            importWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(importWorker_RunWorkerCompleted);
            importWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(importWorker_ProgressChanged);
            // ReportProgress throws unless this flag is set, so the per-row reporting in DoWork
            // depends on it.
            importWorker.WorkerReportsProgress = true;
            // Allows cancellation; DoWork checks CancellationPending once per row, so a request
            // stops before the next row and never inside one.
            importWorker.WorkerSupportsCancellation = true;

            updateWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(updateWorker_DoWork);
            updateWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(updateWorker_RunWorkerCompleted);
            updateWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(updateWorker_ProgressChanged);
            updateWorker.WorkerReportsProgress = true;
            updateWorker.WorkerSupportsCancellation = true;

            updImpWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(updImpWorker_DoWork);
            updImpWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(updImpWorker_RunWorkerCompleted);
            updImpWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(updImpWorker_ProgressChanged);
            updImpWorker.WorkerSupportsCancellation = true;
            updImpWorker.WorkerReportsProgress = true;

            // The auto-operation timer is re-enabled by the completion handler when automatic
            // operations are checked.
            timerAutoOperacji.Elapsed += new System.Timers.ElapsedEventHandler(timerAutoOperacji_Elapsed);

            // Sprawdzanie wersji
            if (UstawieniaGlobalne.InfoOWersji != null && UstawieniaGlobalne.InfoOWersji[0] != null)
            {
                try
                {
                    // Versions are compared part by part, so "1.2.10" is older than "1.3.0"; a
                    // parse error leaves the label unchanged.
                    Version wersja = Version.Parse(UstawieniaGlobalne.Wersja);
                    Version wersjaOnline = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);
                    // Equal versions turn the label green and an older local version turns it red
                    // with the newer number appended; a local version newer than the online one
                    // leaves the label as it is.
                    if (wersjaOnline == wersja)
                        labelWersja.Foreground = System.Windows.Media.Brushes.DarkGreen;
                    else if (wersja < wersjaOnline)
                    {
                        labelWersja.Foreground = System.Windows.Media.Brushes.DarkRed;
                        labelWersja.Text = labelWersja.Text + " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";
                        czyJestNowszaWersja = true;
                    }
                }
                catch { }
            }

            // Any failure building the title is ignored and the default title stays.
            try
            {
                this.Title = this.Title + " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
            }
            catch (Exception) { }

            // Not awaited: the log is sent on a thread-pool task and the constructor returns at
            // once.
            WyslijLog();
        }

        /// <summary>
        /// Processes every table row on the worker thread: it finds an existing contractor by the
        /// chosen key, or creates one when nothing matches, then applies each column, optionally
        /// fills data from GUS, and saves or deletes. Errors in one row are caught and reported for
        /// that row, so the loop goes on with the next.
        /// </summary>
        private void updImpWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                Wyszukiwacz wyszukiwacz = new Wyszukiwacz(sfera);
                wyszukiwacz.kluczUpdatu = kluczUpdatu;
                WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.AktualizacjaIImport;
                GusGetterClient.Executor gus = new GusGetterClient.Executor(UstawieniaGlobalne.GusGetterUrl, UstawieniaGlobalne.GusGetterToken);

                // Accepted values for the Rodzaj column, compared after lowercasing and trimming,
                // so " Osoba " matches "osoba".
                string[] dozwoloneRodzaje =
                {
                    "firma", "fi", "osoba", "of", "wspólnik", "ws", "wspolnik", "pracownik", "kd",
                    "organ podatkowy", "or", "zus", "oddział zus", "oddzial zus", "zu",
                    "fundusz promocji", "fq", "podmiot cesyjny", "pc", "instytucja finansowa", "if",
                    "komornik", "ik", "inna", "inna instytucja", "ii"
                };

                for (int wiersz = 0; wiersz < dTable.Rows.Count; wiersz++)
                {
                    // In demo mode rows 0 to 4 are processed and the loop ends at index 5.
                    if (updImpWorker.CancellationPending || (demo && wiersz >= 5))
                        break;

                    WynikOperacji wynik = new WynikOperacji();
                    // Table row 0 is reported as spreadsheet row 2, so reports point at the sheet
                    // line.
                    wynik.WierszExcela = wiersz + 2;
                    InsERT.Moria.Klienci.IPodmiot podmiot = null;
                    try
                    {
                        // Each row starts as an update and is switched to an import only if the
                        // key lookup finds no contractor.
                        wynik.RodzajOperacji = ERodzajOperacji.Aktualizacja;
                        string klucz = kluczUpdatu;

                        // An unknown key throws into this row's catch, so each row gets the same
                        // error entry.
                        if (klucz != "Symbol" && klucz != "Nazwa" && klucz != "NIP" && klucz != "NIPUE")
                        {
                            wynik.Bledy += "Nie znaleziono klucza według, którego ma być wyszukiwany towar; ";
                            throw new Exception(wynik.Bledy);
                        }

                        // Wyszukanie istniejącego podmiotu według wybranego klucza
                        for (int kolumna = 0; kolumna < dTable.Columns.Count; kolumna++)
                        {
                            // Only the first column whose chosen field equals the key is used; the
                            // break after the switch ends the search.
                            if (!(dataGridView1.Items[kolumna] as DGVRow).schemat.WybranePole.Equals(klucz))
                                continue;

                            string wartosc = dTable.Rows[wiersz].ItemArray[kolumna].ToString();
                            switch (klucz)
                            {
                                case "Symbol":
                                    // An empty key cell makes the row an error rather than a new
                                    // import.
                                    if (wartosc == "")
                                        throw new SystemException("Puste pole symbol; ");
                                    podmiot = wyszukiwacz.managerPodmiotow.Znajdz(wartosc);
                                    break;
                                case "Nazwa":
                                    if (wartosc == "")
                                        throw new SystemException("Puste pole Nazwa; ");
                                    // By name: exactly one hit is updated, several hits make the
                                    // row an error, and no hit leaves podmiot null, so the row is
                                    // imported.
                                    IEnumerable<InsERT.Moria.ModelDanych.Podmiot> poNazwie = wyszukiwacz.managerPodmiotow.Dane.WyszukajWgNazwy(wartosc);
                                    if (poNazwie.Count() == 1)
                                        podmiot = wyszukiwacz.managerPodmiotow.Znajdz(poNazwie.ElementAt(0));
                                    else if (poNazwie.Count() > 1)
                                        throw new SystemException("Istnieje kilka podmiotów o takiej samej nazwie (" + wartosc + ").\n");
                                    break;
                                case "NIP":
                                    if (wartosc == "")
                                        throw new SystemException("Puste pole NIP; ");
                                    // Dashes are removed and the value is trimmed before an exact
                                    // comparison with NIPSformatowany, so "123-456-32-18" is
                                    // searched as "1234563218".
                                    string szukanyNip = wartosc.Replace("-", "").Trim();
                                    IEnumerable<InsERT.Moria.ModelDanych.Podmiot> poNip = wyszukiwacz.managerPodmiotow.Dane.Wszystkie().Where(x => x.NIPSformatowany == szukanyNip);
                                    if (poNip.Count() == 1)
                                        podmiot = wyszukiwacz.managerPodmiotow.Znajdz(poNip.ElementAt(0));
                                    else if (poNip.Count() > 1)
                                        throw new SystemException("Istnieje kilka podmiotów o takiem samym nr NIP (" + szukanyNip + ").\n");
                                    break;
                                case "NIPUE":
                                    if (wartosc == "")
                                        throw new SystemException("Puste pole NIPUE; ");
                                    // An exact NIPUE match takes the first contractor found; with
                                    // none, podmiot stays null and the row becomes an import.
                                    InsERT.Moria.ModelDanych.Podmiot poNipUe = wyszukiwacz.managerPodmiotow.Dane.Wszystkie().ToList().Where(p => p.NIPUE == wartosc).FirstOrDefault();
                                    if (poNipUe != null)
                                        podmiot = wyszukiwacz.managerPodmiotow.Znajdz(poNipUe);
                                    break;
                            }

                            if (podmiot == null)
                                wynik.RodzajOperacji = ERodzajOperacji.Import;
                            break;
                        }

                        if (wynik.RodzajOperacji == ERodzajOperacji.Aktualizacja)
                        {
                            if (podmiot != null)
                                usunStareWedlugCheckBoxow(podmiot);
                        }
                        else
                        {
                            // With no Rodzaj column the new contractor is created as "Firma".
                            string rodzaj = "Firma";
                            for (int kolumna = 0; kolumna < dTable.Columns.Count; kolumna++)
                            {
                                if ((dataGridView1.Items[kolumna] as DGVRow).schemat.WybranePole.Equals("Rodzaj"))
                                {
                                    // A null cell yields null, which is not in the list, so the
                                    // row fails with the Rodzaj error.
                                    string wartoscRodzaju = dTable.Rows[wiersz].ItemArray[kolumna]?.ToString()?.ToLower()?.Trim();
                                    if (dozwoloneRodzaje.Contains(wartoscRodzaju))
                                    {
                                        // The lowercased, trimmed value is what is passed to
                                        // utworzPodmiot.
                                        rodzaj = wartoscRodzaju;
                                        break;
                                    }
                                    wynik.Bledy += "Nieprawidłowa wartość Rodzaju. Dopuszczalne wartości, to: Firma, Osoba, Wspólnik lub Pracownik).\n ";
                                    throw new Exception(wynik.Bledy);
                                }
                            }
                            podmiot = wyszukiwacz.utworzPodmiot(rodzaj);
                        }

                        // The report entry carries the contractor through the column loop; each
                        // znajdzCeche call returns a new entry whose podmiot the next call uses.
                        PozycjaRaportu pozycja = new PozycjaRaportu(podmiot);
                        usunStareWedlugCheckBoxow(podmiot);
                        // Priority data and the branch are applied before the column loop, so the
                        // column values are applied after them.
                        PobierzDanePriorytetowe(podmiot, wynik, wiersz);
                        PrzypiszOddzialZWiersza(wyszukiwacz, podmiot, wynik, wiersz);

                        // The GUS step runs only when that setting is on and the file row has a
                        // NIP; the NIP from the file is written to the contractor first.
                        if (WyszukiwaczUstawienia.aktualizujDaneZGus)
                        {
                            string nipZPliku = PobierzNIPzPliku(wiersz);
                            if (!string.IsNullOrEmpty(nipZPliku))
                            {
                                try
                                {
                                    podmiot.Dane.NIP = nipZPliku;
                                    // The lookup is awaited synchronously, which blocks only this
                                    // worker thread for the duration of each row's request.
                                    GusGetterClient.DanePodmiotu daneGus = gus.GetByNIP(nipZPliku).GetAwaiter().GetResult();
                                    if (daneGus != null)
                                        UstawDanePobraneZGus(wyszukiwacz, wynik, daneGus, pozycja);
                                }
                                catch (Exception exGus)
                                {
                                    // A GUS failure is recorded but does not fail the row; the
                                    // column values and the save still run.
                                    wynik.Bledy = wynik.Bledy + "Błąd pobierania danych z GUS: " + exGus.Message + "\n";
                                }
                            }
                        }

                        // One column asking for deletion is enough to delete the contractor
                        // instead of saving it.
                        bool doUsuniecia = false;
                        for (int kolumna = 0; kolumna < dTable.Columns.Count; kolumna++)
                        {
                            // The last argument tells znajdzCeche whether the contractor is new,
                            // taken from the operation kind decided above.
                            pozycja = wyszukiwacz.znajdzCeche((dataGridView1.Items[kolumna] as DGVRow).schemat.WybranePole, dTable.Rows[wiersz].ItemArray[kolumna].ToString(), pozycja.podmiot, wynik.RodzajOperacji == ERodzajOperacji.Import);
                            // Messages from every column add up in the row's error text.
                            wynik.Bledy += pozycja.wiadomosc;
                            if (pozycja.usun)
                                doUsuniecia = true;
                        }

                        // The contractor returned by the last column call is the one that is saved
                        // or deleted.
                        podmiot = pozycja.podmiot;
                        wynik.Symbol = podmiot.Dane.Sygnatura.PelnaSygnatura;
                        wynik.Nazwa = podmiot.Dane.NazwaSkrocona;

                        if (doUsuniecia)
                        {
                            // A contractor with pending changes is not deleted; the row fails
                            // instead.
                            if (podmiot.Zmodyfikowany)
                                throw new SystemException("Nie można usunąć zmodyfikowanego obiektu.\n");
                            podmiot.Usun();
                            wynik.Status = EStatusOperacji.Usunieto;
                            podmiot.Dispose();
                        }
                        else if (podmiot.Zapisz())
                        {
                            // A saved row is reported as updated or imported according to the
                            // operation kind decided by the lookup.
                            wynik.Status = wynik.RodzajOperacji == ERodzajOperacji.Aktualizacja ? EStatusOperacji.Zaktualizowano : EStatusOperacji.Zaimportowano;
                            podmiot.Dispose();
                        }
                        else
                        {
                            // Validation errors are collected through the static Rozszerzenia
                            // buffer and then cleared so the next row starts with an empty buffer.
                            wynik.Status = EStatusOperacji.Blad;
                            Rozszerzenia.WypiszBledy(podmiot);
                            wynik.Bledy += Rozszerzenia.getBledy();
                            Rozszerzenia.bledy = null;
                            if (podmiot != null)
                                podmiot.Dispose();
                        }
                    }
                    catch (Exception exWiersz)
                    {
                        // A row that failed before its name was read is shown as "(---)".
                        if (string.IsNullOrEmpty(wynik.Nazwa))
                            wynik.Nazwa = "(---)";
                        wynik.Status = EStatusOperacji.Blad;
                        if (podmiot != null)
                        {
                            Rozszerzenia.WypiszBledy(podmiot);
                            // Here the exception message replaces, not adds to, errors gathered
                            // earlier in this row.
                            wynik.Bledy = exWiersz.Message + "\n" + Rozszerzenia.getBledy();
                            podmiot.Dispose();
                        }
                        else
                        {
                            wynik.Bledy = exWiersz.Message;
                        }
                        // Cleared in every failure path so errors from this row cannot leak into
                        // the next.
                        Rozszerzenia.bledy = null;
                    }

                    wynik.WierszExcela = wiersz + 2;
                    // Percentage is rows done before this one: row 49 of 200 gives 24, the last
                    // row 199 gives 99; the completion handler sets 100.
                    updImpWorker.ReportProgress(wiersz * 100 / dTable.Rows.Count, wynik);
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-row handling are reported once as a pseudo-result named
                // "bg worker" with progress 0.
                WynikOperacji bladWorkera = new WynikOperacji("bg worker", "bg worker", ERodzajOperacji.AktualizacjaIImport, EStatusOperacji.Blad);
                bladWorkera.Bledy = ex.Message;
                updImpWorker.ReportProgress(0, bladWorkera);
            }
            // Forces a collection after the run, with pending finalizers, once the disposed
            // contractor objects are no longer referenced.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs on the UI thread and receives each row result from DoWork.
        /// </summary>
        private void updImpWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The bar is moved while its value is at most 100; the result is clamped at 100.
            if (progressBar.Value <= 100)
                progressBar.Value = e.ProgressPercentage >= 100 ? 100 : e.ProgressPercentage;

            // Progress reports without a WynikOperacji only move the bar.
            WynikOperacji wynik = e.UserState as WynikOperacji;
            if (wynik == null)
                return;

            // In batch or automatic mode each result becomes one log line with line breaks
            // replaced by " | "; otherwise it goes to the report window.
            if (IsBatchMode || checkBoxAutoOperacje.IsChecked.GetValueOrDefault())
            {
                string symbol = string.IsNullOrEmpty(wynik.Symbol) ? "(brak)" : wynik.Symbol;
                string nazwa = string.IsNullOrEmpty(wynik.Nazwa) ? "(brak)" : wynik.Nazwa;
                string info = string.IsNullOrEmpty(wynik.Bledy) ? "" : "Błąd: " + wynik.Bledy.Replace("\n", " | ").Replace("\r", "");
                LogManager.Zaloguj($"RAPORT_POSTEP: Wiersz={wynik.WierszExcela}, Symbol={symbol}, Nazwa={nazwa}, Status={wynik.Status}, Info={info}", false);
            }
            else
            {
                raportWindow.DodajInfo(wynik);
            }

            if (wynik.Status != EStatusOperacji.Blad)
            {
                // The counters are kept only as label text, parsed and incremented here; the batch
                // completion handler reads the final values from these labels.
                int pomyslnie = int.Parse(pomyslnieLabel.Content.ToString());
                pomyslnieLabel.Content = (pomyslnie + 1).ToString();
            }
            else
            {
                int blednie = int.Parse(blednieLabel.Content.ToString());
                blednieLabel.Content = (blednie + 1).ToString();
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns: fills the bar, re-enables the controls, then
        /// either re-arms the auto-operation timer or shows the report.
        /// </summary>
        private void updImpWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;
            ZmienStanUI(true);
            if (checkBoxAutoOperacje.IsChecked.Value && !timerAutoOperacji.Enabled)
            {
                // When automatic operations re-arm the timer, the method returns here and the
                // report window is not shown.
                timerAutoOperacji.Enabled = true;
                return;
            }
            if (!IsBatchMode)
                raportWindow.Show();
        }

        /// <summary>
        /// Runs once the window is first drawn: sets links, checks demo or the NIP and licence,
        /// loads settings and profiles, and in batch mode starts the requested action.
        /// </summary>
        private void kreatorWindow_ContentRendered(object sender, EventArgs e)
        {

            bool isBatch = !string.IsNullOrEmpty(_batchProfileName);

            try {
                // A link value that is not a valid URI throws and is ignored, leaving the link
                // unchanged.
                if (hyperlinkPobierz != null) hyperlinkPobierz.NavigateUri = new Uri(UstawieniaGlobalne.LinkPobierz);
            }
            catch { }


            if (demo)
            {
                if (!isBatch)
                {
                    // Interactive demo runs get a warning box; batch runs only log, so nothing
                    // waits for a click.
                    MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że można importować / aktualizować do 5 podmiotów. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję.", "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    LogManager.Zaloguj("Program działa w wersji demo.", false);
                    // Brak blokad, brak wyskakujących okienek.
                }

                kupLabel.Visibility = Visibility.Visible;
                try
                {
                    if (hyperlinkKup != null) hyperlinkKup.NavigateUri = new Uri(UstawieniaGlobalne.LinkKup);
                    if (runKupText != null) runKupText.Text = "Kup pełną wersję";
                }
                catch { }
            }
            else
            {
                // Dashes are stripped before the check, so "123-456-32-18" is checked as
                // "1234563218".
                nip = nip.Replace("-", "");
                if (!czyNipPoprawny(nip))
                {
                    if (!isBatch)
                    {
                        MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu w Subiekcie nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // In batch mode this throws out of the handler, so the exit below is
                        // reached only in interactive mode after the message box.
                        throw new Exception("Podany NIP przy uruchomieniu nie odpowiada numerowi NIP wybranego podmiotu w Subiekta nexo PRO. Sprawdź poprawność numeru NIP.");
                    }
                    // Ends the process at once with code 0.
                    Environment.Exit(0);
                }

                // A failed licence check only swaps the purchase link; the program keeps running.
                if (!SprawdzLicencjeAllIn(false, false))
                {
                    kupLabel.Visibility = Visibility.Visible;
                    try
                    {
                        if (hyperlinkKup != null) hyperlinkKup.NavigateUri = new Uri(UstawieniaGlobalne.LinkAllInclusive);
                        if (runKupText != null) runKupText.Text = "Sprawdź All Inclusive";
                    }
                    catch { }
                }


            }


            // Obsługa ukrywania/pokazywania okna w trybie wsadowym
            if (isBatch)
            {
                // Batch runs stay minimized but visible in the taskbar.
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = true;
            }

            // Settings are loaded and the loaded flag set before the profile manager starts, and
            // both happen before a batch profile is loaded by name.
            UI_WczytajUstawienia();
            UI_Zaladowano = true;
            InicjalizujMenadzerProfili();

            if (isBatch)
            {
                try
                {
                    if (!string.IsNullOrEmpty(_batchProfileName))
                    {
                        LoadProfileByName(_batchProfileName);
                    }
                    else
                    {
                        wczytajButton_Click(null, null);
                    }

                    // The action is started only after the profile has loaded, so the worker reads
                    // the profile's settings and file.
                    TriggerBatchAction(_batchAction);
                }
                catch (Exception exProfil)
                {
                    // Any failure in profile loading or in starting the action is logged as
                    // critical and the application shuts down.
                    LogManager.Zaloguj($"Błąd krytyczny podczas inicjalizacji wsadowej (np. błąd profilu lub pliku).\n\nBłąd: {exProfil.Message}", czyKrytyczny: true, ex: exProfil);
                    if (Application.Current != null)
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
        }


        /// <summary>
        /// Starts one batch action by name and attaches a completion handler that logs counts,
        /// writes an error file, emails a summary and closes the app. A null or empty action
        /// returns without starting anything, so the window stays open.
        /// </summary>
        private void TriggerBatchAction(string? action)
        {
            if (string.IsNullOrEmpty(action)) return;

            // Sprawdzenie, czy jakikolwiek worker nie jest zajęty
            if (importWorker.IsBusy || updateWorker.IsBusy || updImpWorker.IsBusy)
            {
                // Refuses to start while any worker is running; the exception reaches the caller's
                // catch, which logs it and shuts down.
                throw new Exception("Nie można uruchomić akcji wsadowej, ponieważ inny proces jest już uruchomiony.");
            }

            // Używamy RunWorkerCompletedEventHandler dla ZAKOŃCZENIA, nie ProgressChanged
            System.ComponentModel.RunWorkerCompletedEventHandler? workerCompletedHandler = null;

            // Definiowanie akcji na zakończenie (Wysyłka E-maila logu wsadowego)
            workerCompletedHandler = async (s, err) =>
            {

                // Uzyskanie action string w celu raportu (lokalna zmienna)
                string wykonanaAkcja = action.ToUpper();
                // Filled on the UI thread below and read afterwards on this thread.
                string wynikPomyslnie = "";
                string wynikBlednie = "";

                // Dostęp do Invoke, ponieważ odczytujemy UI z wątku RunWorkerCompleted
                Application.Current.Dispatcher.Invoke(() => {
                    // Reads the counter labels through the dispatcher, so the values are the final
                    // ones after all progress updates.
                    wynikPomyslnie = pomyslnieLabel.Content.ToString();
                    wynikBlednie = blednieLabel.Content.ToString();
                });

                // Logs the action in upper case with the final counts.
                LogManager.Zaloguj($"OPERACJA_ZAKONCZONA ({wykonanaAkcja}): Pomyślnie={wynikPomyslnie}, Błędnie={wynikBlednie}.", false);

                // Logowanie błędów krytycznych z Workera (jeśli wystąpiły)
                if (err.Error != null)
                {
                    // The worker error, with its stack trace, is written to batch_worker_error.log
                    // in the data folder; WriteAllText replaces any earlier file.
                    string errorMsg = $"Błąd krytyczny podczas wykonywania akcji '{action}'.\n\nBłąd: {err.Error.Message}\n\nStackTrace:\n{err.Error.StackTrace}";
                    System.IO.File.WriteAllText(System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_worker_error.log"), errorMsg);
                    LogManager.Zaloguj(errorMsg, czyKrytyczny: true, ex: err.Error);
                }

                // Wysyłka raportu E-mail
                try
                {
                    // Mail settings are loaded fresh for each run; with sending disabled, no mail
                    // is sent and nothing is logged about it.
                    EmailSender sender = new EmailSender();
                    SmtpSettings settings = smtpSettingsManager.Load();

                    if (settings.IsEnabled)
                    {
                        string subject = $"Raport: nexo Importer Kontrahentów - {wykonanaAkcja}";
                        // The body includes the profile name, both counts and, if the worker
                        // failed, its error message.
                        string body = $"Zakończono operację wsadową: {wykonanaAkcja}.\n" +
                                      $"Profil: {_batchProfileName}\n" +
                                      $"Wyniki przetwarzania:\n" +
                                      $"- Pomyślnie: {wynikPomyslnie}\n" +
                                      $"- Błędnie: {wynikBlednie}\n\n" +
                                      (err.Error != null ? $"Uwaga: wystąpił błąd krytyczny: {err.Error.Message}" : "");

                        // Używamy await, aby nie blokować wątku UI
                        if (await sender.SendEmailAsync(settings, subject, body, false))
                        {
                            // A send that completes and reports success is logged; a false result
                            // is logged as a warning.
                            LogManager.Zaloguj("Wysłano e-mail z podsumowaniem.", false);
                        }
                        else
                        {
                            LogManager.Zaloguj($"UWAGA: E-mail z podsumowaniem importu NIE został wysłany.", false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures while loading settings or sending are logged as non-critical and do
                    // not prevent the shutdown.
                    LogManager.Zaloguj($"Nie udało się wysłać e-maila: {ex.Message}", czyKrytyczny: false, ex: ex);
                }

                // Zamknięcie aplikacji
                LogManager.ZakonczLogowanieDoPliku();
                // Shutdown follows the log file being closed, whether or not the mail was sent.
                if (Application.Current != null)
                {
                    Application.Current.Shutdown();
                }
            };

            // Przypisanie i uruchomienie worker'a
            switch (action.ToLower())
            {
                // Added after the constructor's handler, so the worker's own completion handler
                // runs first and this one after it.
                case "import":
                    importWorker.RunWorkerCompleted += workerCompletedHandler;
                    // Reuses the button's click handler with null sender and arguments to start
                    // the work.
                    importButton_Click(null, null);
                    break;
                case "update":
                    updateWorker.RunWorkerCompleted += workerCompletedHandler;
                    updateButton_Click(null, null);
                    break;
                case "updimp":
                    updImpWorker.RunWorkerCompleted += workerCompletedHandler;
                    updImpButton_Click(null, null);
                    break;
                // Any other name throws; the caller's catch logs it and shuts down.
                default:
                    throw new Exception($"Nieznana akcja wsadowa: '{action}'. Dostępne to: import, update, updimp.");
            }
        }


        /// <summary>
        /// Otwiera folder z logami aplikacji.
        /// </summary>
        private void menuLogi_Click(object sender, RoutedEventArgs e)
        {
            // Creates the logs folder if it does not exist so that Explorer always opens a real
            // path.
            try
            {
                string path = LogManager.SciezkaDoLogow;
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                System.Diagnostics.Process.Start("explorer.exe", path);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie można otworzyć folderu logów: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuUstawieniaWysylki_Click(object sender, RoutedEventArgs e)
        {
            // Mail settings open only when the licence check passes; otherwise the menu does
            // nothing further.
            if (!SprawdzLicencjeAllIn(false, true))
            {
                return;
            }

            try
            {
                // The settings window gets the same manager the batch handler later loads from,
                // and opens modally over this window.
                var settingsWindow = new UstawieniaWysylkiWindow(smtpSettingsManager);
                settingsWindow.Owner = this;
                settingsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wystąpił błąd podczas otwierania ustawień: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows a message box in interactive mode; in batch mode it writes the title and message
        /// to the log with the given criticality instead.
        /// </summary>
        public void PokazKomunikatLubZaloguj(string msg, string tytul = "Błąd", MessageBoxImage img = MessageBoxImage.Error, bool isCritical = false)
        {
            if (string.IsNullOrEmpty(_batchProfileName)) // Sprawdza tryb
            {
                MessageBox.Show(msg, tytul, MessageBoxButton.OK, img);
            }
            else
            {
                LogManager.Zaloguj($"{tytul}: {msg}", isCritical);
            }
        }
        /// <summary>
        /// Sends a usage log on a thread-pool task: the public IP, the host name, the database name
        /// and the product, NIP and version.
        /// </summary>
        async System.Threading.Tasks.Task WyslijLog()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Stays "nie pobrano" if both the API call and the local lookup fail.
                string ipa = "nie pobrano";
                try
                {
                    ipa = UstawieniaGlobalne.ApiZenrilor.GetPublicIP();
                }
                catch
                {
                    // Falls back to the first IPv4 address of the local host when the public IP
                    // API throws.
                    var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    var ipOsn = host.AddressList
                        .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .FirstOrDefault();
                    if (ipOsn != null)
                        ipa = ipOsn.ToString();
                }
                try
                {
                    var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    string bazaDanych = "";
                    try
                    {
                        // An unreachable connection leaves the database name empty.
                        bazaDanych = sfera?.PodajPolaczenie()?.Database ?? "";
                    }
                    catch { }
                    try
                    {
                        if (sfera != null)
                        {
                            string nipBiezacAktywnejFirmy = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>().ZnajdzMojaFirme().Dane.NIPSformatowany;

                            // If the active company's NIP differs from the start-up NIP it is
                            // appended, so "Baza" with company "1112223344" becomes
                            // "Baza(1112223344)".
                            if (nipBiezacAktywnejFirmy != nip)
                                bazaDanych = bazaDanych + "(" + nipBiezacAktywnejFirmy + ")";
                        }
                    }
                    catch { }


                    // Any failure in building or sending the log is swallowed, so it never affects
                    // the window.
                    UstawieniaGlobalne.ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nip, UstawieniaGlobalne.Wersja, ipa,host.HostName, bazaDanych);
                }
                catch { }
            });
        }
    }
}
