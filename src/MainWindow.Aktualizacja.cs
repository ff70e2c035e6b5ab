/*
 * Updates existing contractors from the loaded spreadsheet rows, and starts the combined
 * update-and-import run. Both button handlers first check the column schema against the match key
 * picked in rozpoznajCombo (Symbol, Nazwa, NIP or NIPUE). They may ask about a missing NIP column
 * when GUS data is requested, check the licence off the UI thread, disable the UI and start a
 * BackgroundWorker. The update worker walks dTable row by row, looks up the matching contractor,
 * applies the mapped columns, then saves or deletes it and reports one WynikOperacji per row.
 * ProgressChanged and RunWorkerCompleted count the results, route them to the log or the report
 * window, and either re-arm the automatic-operation timer or show the report. The UI thread and
 * the worker share fields such as kluczUpdatu, demo and schemat, plus the static
 * WyszukiwaczUstawienia.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Win32;

using InsERT;
using InsERT.Moria.Sfera;
using InsERT.Mox.Product;
using InsERT.Mox.ObiektyBiznesowe;

using System.Data.OleDb;

using System.Xml.XPath;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Turns a spreadsheet text cell into a tri-state flag: recognised yes words give true,
        /// recognised no words give false, and anything else gives null. In the null case a message
        /// naming the field and the raw value is appended to wdBG.Bledy. For example "TAK" becomes
        /// "tak" and gives true, while "yes" gives null plus an error line. A null r throws at
        /// ToLower instead of returning null.
        /// </summary>
        private static Boolean? WartoscLogiczna(string r, string nazwaPola, WynikOperacji wdBG)
        {
            // Lower-casing makes the comparison case-insensitive, so "True", "TRUE" and "true" all
            // match; ToLower uses the current culture.
            string wartosc = r.ToLower();
            if (wartosc == "tak" || wartosc == "true" || wartosc == "1" || wartosc == "t") return true;
            else if (wartosc == "nie" || wartosc == "false" || wartosc == "0" || wartosc == "n") return false;
            else
            {
                // The message is appended rather than assigned, so several bad fields in one row
                // all end up in the same result.
                wdBG.Bledy += "Nieprawidłowa wartość " + nazwaPola + " (" + r + "). Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0.\n";
                return null;
            }
        }

        /// <summary>
        /// Starts the update-only run. It validates that the chosen match field is mapped on the
        /// schema and sets kluczUpdatu from it. It then checks the licence on a pool thread and
        /// launches updateWorker. Every refusal path re-arms timerAutoOperacji when automatic
        /// operations are ticked, so an automated cycle is not left stopped.
        /// </summary>
        private async void updateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settings are saved before any validation, so they persist even when the run is
                // refused below.
                UI_ZapiszUstawienia();
                if (rozpoznajCombo.SelectedItem == null)
                {
                    // A null sender suppresses every dialog in this handler, so a call made
                    // without a sender runs without prompting the user.
                    if (sender != null) MessageBox.Show("Musisz wybrać według jakiego pola rozpoznawani będą kontrahenci, aby móc ich zaktualizować (np. Symbol, NIP). \n\n(Opcja \"Rozpoznaj Klientów według:\")", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);

                    // The timer is only switched on when it is currently off; both branches then
                    // return without starting the worker.
                    if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                    {
                        timerAutoOperacji.Enabled = true;
                        return;
                    }
                    return;
                }
                else
                {
                    /// Czy jest pole, według którego będą rozpoznawani klienci
                    bool poleWg = false;
                    bool poleNIPnaSchemacie = false;
                    
                    // Set only when the user answers Yes to the GUS warning; it then blocks the
                    // run so a NIP column can be mapped first.
                    bool zapytajoPoleNIP = false;

                    // Assumes dataGridView1 has one schema row per dTable column, in the same
                    // order, because both are indexed by i; schemat[i] is refreshed here from the
                    // grid.
                    for (int i = 0; i < dTable.Columns.Count; i++)
                    {
                        schemat[i] = (dataGridView1.Items[i] as DGVRow).schemat.WybranePole;
                        /// Sprawdzanie czy jest dostępne wybrane pole (np. Symbol), jak nie to nie można aktualizować klienta
                        if (schemat[i].Equals(rozpoznajCombo.SelectedValue.ToString())) poleWg = true;
                        /// Sprawdzanie czy na schemacie jest numer NIP
                        if ((dataGridView1.Items[i] as DGVRow).schemat.WybranePole.Equals("NIP"))
                            poleNIPnaSchemacie = true;
                    }

                    // Sprawdzanie czy zaznaczono pobieranie danych z GUS a nie ma pola NIP na schemacie
                    if (aktualizujZGusCheckBox.IsChecked == true && !poleNIPnaSchemacie && sender != null)
                    {
                        // Answering No lets the run continue without NIP, in which case the worker
                        // finds no NIP and skips GUS for every row.
                        if(MessageBoxResult.Yes == MessageBox.Show("Wybrano opcję pobierania danych z GUS, ale nie zaznaczono na schemacie pola \"NIP\" koniecznego do pobrania tych danych z GUS. Bez wskazania danych z numerem NIP podmiotu nie pobiorą się żadne dane z GUS.\n\nCzy chcesz wskazać na schemacie kolumnę z numerem NIP podmiotu przed procesem importu?", "Czy chcesz wybrać kolumnę z numerem NIP?", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                            zapytajoPoleNIP = true;
                    }

                    // Reaching this point means either no GUS warning was shown or the user
                    // declined to fix the schema.
                    if (!zapytajoPoleNIP)
                    {
                        if (poleWg)
                        {
                            // The worker is not restarted while a previous run is still going; in
                            // that case the click does nothing.
                            if (updateWorker.IsBusy != true)
                            {
                                // Each run gets a fresh report window, and the previous one is
                                // disposed so its results are not mixed in.
                                raportWindow?.Dispose();
                                raportWindow = new RaportWindow();

                                /// Sprawdzanie według jakiego pola będą rozpoznawani kontrahenci
                                if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol"))
                                    kluczUpdatu = "Symbol";
                                else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa"))
                                    kluczUpdatu = "Nazwa";
                                else if (rozpoznajCombo.SelectedValue.ToString().Equals("NIP"))
                                    kluczUpdatu = "NIP";
                                else if (rozpoznajCombo.SelectedValue.ToString().Equals("NIPUE"))
                                    kluczUpdatu = "NIPUE";

                                // When the schema check fails nothing further happens here, and
                                // the UI stays enabled. Also, if SelectedValue matched none of the
                                // four names above, kluczUpdatu keeps its value from an earlier
                                // run.
                                if (SprawdzPolaSchematu())
                                {
                                    // Counters are reset to "0" because ProgressChanged parses the
                                    // label text as an integer and increments it.
                                    pomyslnieLabel.Content = "0";
                                    blednieLabel.Content = "0";

                                    PobierzUstawieniaZGUI();

                                    // The UI is disabled before the await, so the user cannot
                                    // start another run while the licence check is in flight.
                                    ZmienStanUI(false);

                                    // Sprawdzaj licencję asynchronicznie w tle, żeby nie blokować UI
                                    bool licencjaOK = await Task.Run(() => UstawieniaGlobalne.CzyWaznaLicencja(nip));
                                    
                                    // The demo flag is read by the worker, which stops after five
                                    // rows when it is true.
                                    if (licencjaOK)
                                    {
                                        demo = false;
                                        kupLabel.Visibility = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        demo = true;
                                        kupLabel.Visibility = Visibility.Visible;
                                        if (sender != null) MessageBox.Show("Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }

                                    // Checked again because the await above lets other UI events
                                    // run, and one of them could have started the worker
                                    // meanwhile.
                                    if (updateWorker.IsBusy != true)
                                    {
                                        PobierzSchematImportu();

                                        // Copied into the static settings here because the worker
                                        // reads it from its own thread and must not touch the
                                        // checkbox.
                                        WyszukiwaczUstawienia.aktualizujDaneZGus = aktualizujZGusCheckBox.IsChecked == true;
                                        updateWorker.RunWorkerAsync();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The selected match field has no column on the schema, so contractors
                            // could not be found; the run is refused.
                            if (sender != null) MessageBox.Show("Na schemacie nie wybrano pola, które zaznaczono w opcji \"Rozpoznaj Klientów według:\".", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                            if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                            {
                                timerAutoOperacji.Enabled = true;
                                return;
                            }
                                
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                // The UI is re-enabled here because an exception after ZmienStanUI(false) would
                // otherwise leave it disabled.
                ZmienStanUI(true);

                if (sender != null) PokazKomunikatLubZaloguj(ex.Message, "Błąd", MessageBoxImage.Error);

                if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                {
                    timerAutoOperacji.Enabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. For each dTable row it finds the existing
        /// contractor by kluczUpdatu, applies priority data, the branch, optional GUS data and each
        /// mapped column. It then deletes, saves or fails the contractor. Each row is wrapped in
        /// its own try, so one bad row becomes an error result and the loop moves on.
        /// </summary>
        private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Wyszukiwacz pobieraczDanych = new Wyszukiwacz(sfera);
                pobieraczDanych.kluczUpdatu = kluczUpdatu;
                // The operation kind is stored in the shared static settings before any lookup, so
                // the Wyszukiwacz calls below see it as an update.
                WyszukiwaczUstawienia.RodzajOperacji = ERodzajOperacji.Aktualizacja;

                // One GUS client is created per run and reused for every row.
                GusGetterClient.Executor gusGetter = new GusGetterClient.Executor(
                    UstawieniaGlobalne.GusGetterUrl, UstawieniaGlobalne.GusGetterToken);

                // Rows are processed in order, and each produces exactly one ReportProgress call
                // unless the loop breaks first.
                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    // Cancellation is checked before each row. In demo mode only rows 0 to 4 are
                    // processed, so at most five contractors change.
                    if (updateWorker.CancellationPending || (demo && i >= 5)) break;

                    WynikOperacji wynikDzialaniaBG = new WynikOperacji();
                    // Data row 0 is reported as sheet row 2, with one step for 1-based numbering
                    // and one for a heading row; it is set again after the try.
                    wynikDzialaniaBG.WierszExcela = i + 2;

                    // Declared outside the try so the catch can collect its errors and dispose it.
                    InsERT.Moria.Klienci.IPodmiot podmiot = null;

                    try
                    {
                        PozycjaRaportu pr;
                        bool usunZBazy = false;

                        // Each case scans the columns for the one mapped to the key field and
                        // reads the row's cell there. An empty cell or a failed lookup throws,
                        // which is turned into an error result for this row by the catch below.
                        switch (kluczUpdatu)
                        {
                            case "Symbol":
                                // The inner break leaves this for loop as soon as the key column
                                // is handled; the break after the loop leaves the switch.
                                for (int j = 0; j < dTable.Columns.Count; j++)
                                {
                                    if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Symbol"))
                                    {
                                        String symbol = dTable.Rows[i].ItemArray[j].ToString();
                                        if (symbol != "")
                                        {
                                            podmiot = pobieraczDanych.managerPodmiotow.Znajdz(symbol);
                                            // Znajdz returned no contractor for this symbol, so
                                            // the row fails with this message.
                                            if (podmiot == null) throw new System.SystemException("Nie znaleziono podmiotu o takim symbolu (" + symbol + "); ");
                                            break;
                                        }
                                        else throw new System.SystemException("Puste pole symbol; ");

                                    }
                                }
                                break;
                            case "Nazwa":
                                for (int j = 0; j < dTable.Columns.Count; j++)
                                {
                                    if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Nazwa"))
                                    {
                                        String nazwa = dTable.Rows[i].ItemArray[j].ToString();

                                        if (nazwa != "")
                                        {
                                            // Count() is checked for exactly one match: zero
                                            // leaves podmiot null and leads to the not-found
                                            // error, and more than one is rejected as ambiguous.
                                            var listaKlient = pobieraczDanych.managerPodmiotow.Dane.WyszukajWgNazwy(nazwa);
                                            if (listaKlient.Count() == 1) podmiot = pobieraczDanych.managerPodmiotow.Znajdz(listaKlient.ElementAt(0));
                                            else if (listaKlient.Count() > 1) throw new System.SystemException("Istnieje kilka podmiotów o takiej samej nazwie (" + nazwa + ").\n");

                                            if (podmiot == null)
                                            {
                                                throw new System.SystemException("Nie znaleziono podmiotu o takiej nazwie (" + nazwa + "); ");
                                            }
                                            break;
                                        }
                                        else throw new System.SystemException("Puste pole Nazwa; ");
                                    }
                                }
                                break;
                            case "NIP":
                                for (int j = 0; j < dTable.Columns.Count; j++)
                                {
                                    if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("NIP"))
                                    {
                                        String szukanyNip = dTable.Rows[i].ItemArray[j].ToString();
                                        if (szukanyNip != "")
                                        {
                                            // Dashes and outer spaces are removed before
                                            // comparing, so "123-456-78-90" is searched as
                                            // "1234567890".
                                            szukanyNip = szukanyNip.Replace("-", "").Trim();
                                            // This compares against NIPSformatowany across all
                                            // contractors returned by Wszystkie(), and uses the
                                            // same one, none or many rule as the name lookup.
                                            var listaKlient = pobieraczDanych.managerPodmiotow.Dane.Wszystkie().Where(x => x.NIPSformatowany == szukanyNip);
                                            if (listaKlient.Count() == 1) podmiot = pobieraczDanych.managerPodmiotow.Znajdz(listaKlient.ElementAt(0));
                                            else if (listaKlient.Count() > 1) throw new System.SystemException("Istnieje kilka podmiotów o takiem samym nr NIP (" + szukanyNip + ").\n");

                                            if (podmiot == null)
                                            {
                                                throw new System.SystemException("Nie znaleziono podmiotu o takiem nr NIP (" + szukanyNip + "); ");
                                            }
                                            break;
                                        }
                                        else throw new System.SystemException("Puste pole NIP; ");
                                    }
                                }
                                break;

                            case "NIPUE":
                                for (int j = 0; j < dTable.Columns.Count; j++)
                                {
                                    if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("NIPUE"))
                                    {
                                        String szukanyNipUe = dTable.Rows[i].ItemArray[j].ToString();
                                        if (szukanyNipUe != "")
                                        {
                                            // Matching is exact, with no normalisation, and the
                                            // first match is taken without the duplicate check
                                            // used for NIP and Nazwa.
                                            var listaKlient = pobieraczDanych.managerPodmiotow.Dane.Wszystkie().ToList().Where(p => p.NIPUE == szukanyNipUe).FirstOrDefault();
                                            if (listaKlient != null) podmiot = pobieraczDanych.managerPodmiotow.Znajdz(listaKlient);

                                            if (podmiot == null)
                                            {
                                                throw new System.SystemException("Nie znaleziono podmiotu o takim NIPUE (" + szukanyNipUe + "); ");
                                            }
                                            break;
                                        }
                                        else throw new System.SystemException("Puste pole NIPUE; ");
                                    }
                                }
                                break;

                            // Reached when kluczUpdatu holds none of the four supported names; the
                            // row fails with this message.
                            default:
                                wynikDzialaniaBG.Bledy += "Nie znaleziono klucza według, którego ma być wyszukiwany towar; ";
                                throw new System.Exception(wynikDzialaniaBG.Bledy);
                        }

                        // The order matters: old values are cleared according to the checkboxes,
                        // and then priority data and the branch are filled in. After that come GUS
                        // data and finally the mapped columns, so later steps can overwrite
                        // earlier ones.
                        pr = new PozycjaRaportu(podmiot);
                        usunStareWedlugCheckBoxow(podmiot);

                        PobierzDanePriorytetowe(podmiot, wynikDzialaniaBG, i);
                        PrzypiszOddzialZWiersza(pobieraczDanych, podmiot, wynikDzialaniaBG, i);
                        
                        // GUS data is fetched only when requested and the row has a non-empty NIP.
                        if (WyszukiwaczUstawienia.aktualizujDaneZGus)
                        {
                            String nipGus = PobierzNIPzPliku(i);
                            if (!string.IsNullOrEmpty(nipGus))
                            {
                                try
                                {
                                    // The async GUS call is waited on synchronously, which blocks
                                    // only this worker thread.
                                    GusGetterClient.DanePodmiotu danePodmiotu = gusGetter.GetByNIP(nipGus).GetAwaiter().GetResult();
                                    if (danePodmiotu != null) UstawDanePobraneZGus(pobieraczDanych, wynikDzialaniaBG, danePodmiotu, pr);
                                }
                                catch (Exception gusEx)
                                {
                                    // A GUS failure is recorded in the row's errors but does not
                                    // stop the update of that contractor.
                                    wynikDzialaniaBG.Bledy += "Błąd pobierania danych z GUS: " + gusEx.Message + "\n";
                                }
                            }
                        }

                        // Each mapped column is applied through znajdzCeche, which returns a new
                        // PozycjaRaportu. Its podmiot is passed into the next call, so changes
                        // accumulate across columns.
                        for (int j = 0; j < dTable.Columns.Count; j++)
                        {
                            pr = pobieraczDanych.znajdzCeche((dataGridView1.Items[j] as DGVRow).schemat.WybranePole, dTable.Rows[i].ItemArray[j].ToString(), pr.podmiot, false);
                            wynikDzialaniaBG.Bledy += pr.wiadomosc;

                            // A column asking for deletion stops processing of the remaining
                            // columns for this row.
                            if (pr.usun)
                            {
                                usunZBazy = true;
                                break;
                            }
                        }

                        // The contractor returned by the last znajdzCeche call replaces the one
                        // found by the lookup.
                        podmiot = pr.podmiot;

                        wynikDzialaniaBG.Symbol = podmiot.Dane.Sygnatura.PelnaSygnatura;
                        wynikDzialaniaBG.Nazwa = podmiot.Dane.NazwaSkrocona;

                        // Delete path: pending edits are rolled back before Usun, so only the
                        // removal is applied.
                        if (usunZBazy == true)
                        {
                            podmiot.WycofajZmiany();
                            podmiot.Usun();
                            wynikDzialaniaBG.Status = EStatusOperacji.Usunieto;
                            podmiot.Dispose();
                        }
                        else
                        {
                            // Zapisz returning true marks the row as updated; on false the
                            // contractor's validation errors are collected.
                            if (podmiot.Zapisz() == true)
                            {
                                wynikDzialaniaBG.Status = EStatusOperacji.Zaktualizowano;
                                podmiot.Dispose();
                            }
                            else
                            {
                                wynikDzialaniaBG.Status = EStatusOperacji.Blad;
                                podmiot.WypiszBledy();
                                // Errors from WypiszBledy are gathered through the shared
                                // Rozszerzenia buffer. Clearing it afterwards keeps them from
                                // leaking into the next row's result.
                                wynikDzialaniaBG.Bledy += Rozszerzenia.getBledy();
                                Rozszerzenia.bledy = null;
                                podmiot.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A placeholder name is used when the row failed before the name was read,
                        // so the report always has something to show.
                        if (wynikDzialaniaBG.Nazwa == null || (wynikDzialaniaBG.Nazwa != null && wynikDzialaniaBG.Nazwa == ""))
                            wynikDzialaniaBG.Nazwa = "(---)";

                        wynikDzialaniaBG.Status = EStatusOperacji.Blad;

                        if (podmiot != null)
                        {
                            podmiot.WypiszBledy();
                            // The exception message replaces any errors accumulated earlier for
                            // this row, and the contractor's own errors are appended to it.
                            wynikDzialaniaBG.Bledy = ex.Message + "\n" + Rozszerzenia.getBledy();
                        }                    
                        else wynikDzialaniaBG.Bledy = ex.Message;

                        // The contractor is disposed on failure too, and the static error buffer
                        // is cleared for the next row.
                        if (podmiot != null) podmiot.Dispose();

                        Rozszerzenia.bledy = null;
                    }
                    
                    // Ensures the row number is set even if an exception path changed the result.
                    if (wynikDzialaniaBG != null) wynikDzialaniaBG.WierszExcela = i + 2;
                    
                    // Integer percentage of rows started. For 10 rows, i = 3 gives 30 and the last
                    // row gives 90; 100 is set only in RunWorkerCompleted. With zero rows the loop
                    // does not run, so no division happens.
                    updateWorker.ReportProgress((i * 100 / dTable.Rows.Count), wynikDzialaniaBG);
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-row handling, such as creating the searcher or the GUS
                // client, is reported as a single error entry at 0 percent.
                var wynik = new WynikOperacji("bg worker", "bg worker", ERodzajOperacji.AktualizacjaIImport, EStatusOperacji.Blad);
                wynik.Bledy = ex.Message;
                updateWorker.ReportProgress(0, wynik);
            }

            // A full collection and wait for finalizers runs before the worker returns, so
            // RunWorkerCompleted fires only after it finishes.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Handles each row result on the UI thread. It moves the progress bar, sends the result
        /// either to the log (batch or automatic mode) or to the report window, and increments the
        /// success or error counter label.
        /// </summary>
        private void updateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar is moved while its value is at most 100; the result is clamped at 100.
            if (progressBar.Value <= 100)
            {
                progressBar.Value = e.ProgressPercentage >= 100 ? 100 : e.ProgressPercentage;
            }

            // A UserState that is not a WynikOperacji only moves the bar.
            var wynik = e.UserState as WynikOperacji;
            if (wynik != null)
            {
                // W trybie wsadowym lub automatycznym zapisuj do pliku logu
                if (IsBatchMode || checkBoxAutoOperacje.IsChecked == true)
                {
                    // Line breaks in the error text are turned into " | " separators so each
                    // result fits on one log line.
                    string info = $"RAPORT_POSTEP: Wiersz={wynik.WierszExcela}, Symbol={(string.IsNullOrEmpty(wynik.Symbol) ? "(brak)" : wynik.Symbol)}, Nazwa={(string.IsNullOrEmpty(wynik.Nazwa) ? "(brak)" : wynik.Nazwa)}, Status={wynik.Status}, Info={(string.IsNullOrEmpty(wynik.Bledy) ? "" : "Błąd: " + wynik.Bledy.Replace("\n", " | ").Replace("\r", ""))}";
                    LogManager.Zaloguj(info);
                }
                else
                {
                    raportWindow.DodajInfo(wynik);
                }
                    
                // Any status other than Blad, including Usunieto, counts as a success.
                if (wynik.Status != EStatusOperacji.Blad)
                {
                    // This relies on the label holding an integer, which the click handlers set to
                    // "0" before starting.
                    int pom = int.Parse(pomyslnieLabel.Content.ToString());
                    pomyslnieLabel.Content = (pom + 1).ToString();
                }
                else
                {
                    int bled = int.Parse(blednieLabel.Content.ToString());
                    blednieLabel.Content = (bled + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, however it ended. It fills the bar,
        /// re-enables the UI and then decides between automation and the report window.
        /// </summary>
        private void updateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;
            ZmienStanUI(true);
            
            // In automatic mode with the timer off, the timer is re-armed and no report is shown.
            // If the timer is already on, or in manual mode, the report is shown unless batch mode
            // is active.
            if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
            {
                timerAutoOperacji.Enabled = true;
            }
            else if (!IsBatchMode)
            {
                raportWindow.Show();
            }
        }

        /// <summary>
        /// Starts the combined update-and-import run on updImpWorker. It uses the same validation
        /// and licence steps as the update button, but additionally requires the schema to carry a
        /// name. That can be a Nazwa column, or both Nazwisko and Rodzaj columns.
        /// </summary>
        private async void updImpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As in the update handler, settings are saved before any check can refuse the
                // run.
                UI_ZapiszUstawienia();
                /// Czy jest pole Nazwa
                bool poleNazwa = false;

                /// Czy jest pole, według którego będą rozpoznawani klienci
                bool poleWg = false;

                // Czy na schemacie jest pole Nip
                bool poleNip = false;

                /// Czy na schemacie jest Nazwisko i rodzaj zamiast nazwy firmy
                bool FizycznaNazwisko = false;
                // Set when a Rodzaj column is mapped; together with Nazwisko it stands in for a
                // missing Nazwa column.
                bool OsobaFizFirma = false;

                bool zapytajoPoleNIP = false;

                if (rozpoznajCombo.SelectedItem == null)
                {
                    if (sender != null) MessageBox.Show("Musisz wybrać według jakiego pola rozpoznawani będą klienci, aby móc ich zaktualizować (np. Symbol, NIP). \n\n(Opcja \"Rozpoznaj Klientów według:\")", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);

                    if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                    {
                        timerAutoOperacji.Enabled = true;
                        return;
                    }
                    return;
                }
                else
                {

                    // Besides filling schemat and finding the match field, each column is
                    // classified. Columns mapped to Symbol are skipped by the classification
                    // chain.
                    for (int j = 0; j < dTable.Columns.Count; j++)
                    {
                        schemat[j] = (dataGridView1.Items[j] as DGVRow).schemat.WybranePole;
                        /// Sprawdzanie czy jest dostępne wybrane pole (np. Symbol), jak nie to nie można aktualizować klienta
                        if (schemat[j].Equals(rozpoznajCombo.SelectedValue.ToString())) poleWg = true;

                        if (!(dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Symbol"))
                        {
                            if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Nazwa"))
                                poleNazwa = true;
                            else if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Nazwisko"))
                                FizycznaNazwisko = true;
                            else if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("Rodzaj"))
                                OsobaFizFirma = true;
                            // Sprawdzanie czy jest numer NIP na schemacie
                            else if ((dataGridView1.Items[j] as DGVRow).schemat.WybranePole.Equals("NIP"))
                                poleNip = true;
                        }
                    }

                    /// Jak nie ma pola nazwa, to możliwe że jest kilka pól w postaci Nazwisko + Imie + Rodzaj
                    if (FizycznaNazwisko && OsobaFizFirma)
                        poleNazwa = true;

                    // Sprawdzanie czy zaznaczono pobieranie danych z GUS a nie ma pola NIP na schemacie
                    if (aktualizujZGusCheckBox.IsChecked == true && !poleNip && sender != null)
                    {
                        // A Yes answer blocks the run so the user can map a NIP column before
                        // starting.
                        if (MessageBoxResult.Yes == MessageBox.Show("Wybrano opcję pobierania danych z GUS, ale nie zaznaczono na schemacie pola \"NIP\" koniecznego do pobrania tych danych z GUS. Bez wskazania danych z numerem NIP podmiotu nie pobiorą się żadne dane z GUS.\n\nCzy chcesz wskazać na schemacie kolumnę z numerem NIP podmiotu przed procesem importu?", "Czy chcesz wybrać kolumnę z numerem NIP?", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                            zapytajoPoleNIP = true;
                    }


                    if (!zapytajoPoleNIP)
                    {
                        // The name check comes before the match-field check, so a schema missing
                        // both reports only the missing name.
                        if (poleNazwa)
                        {
                            if (poleWg)
                            {
                                if (updImpWorker.IsBusy != true)
                                {
                                    raportWindow?.Dispose();
                                    raportWindow = new RaportWindow();

                                    /// Sprawdzanie według jakiego pola będą rozpoznawani kontrahenci
                                    if (rozpoznajCombo.SelectedValue.ToString().Equals("Symbol"))
                                        kluczUpdatu = "Symbol";
                                    else if (rozpoznajCombo.SelectedValue.ToString().Equals("Nazwa"))
                                        kluczUpdatu = "Nazwa";
                                    else if (rozpoznajCombo.SelectedValue.ToString().Equals("NIP"))
                                        kluczUpdatu = "NIP";
                                    else if (rozpoznajCombo.SelectedValue.ToString().Equals("NIPUE"))
                                        kluczUpdatu = "NIPUE";

                                    if (SprawdzPolaSchematu())
                                    {
                                        pomyslnieLabel.Content = "0";
                                        blednieLabel.Content = "0";

                                        PobierzUstawieniaZGUI();

                                        ZmienStanUI(false);

                                        // Sprawdzaj licencję asynchronicznie w tle, żeby nie blokować UI
                                        bool licencjaOK = await Task.Run(() => UstawieniaGlobalne.CzyWaznaLicencja(nip));
                                        
                                        if (licencjaOK)
                                        {
                                            demo = false;
                                            kupLabel.Visibility = Visibility.Hidden;
                                        }
                                        else
                                        {
                                            demo = true;
                                            kupLabel.Visibility = Visibility.Visible;
                                            if (sender != null) MessageBox.Show("Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym lub chwilowo nie działa serwer licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                                        }

                                        if (updImpWorker.IsBusy != true)
                                        {
                                            PobierzSchematImportu();

                                            WyszukiwaczUstawienia.aktualizujDaneZGus = aktualizujZGusCheckBox.IsChecked == true;
                                            // Only updImpWorker is started here; updateWorker and
                                            // its handlers above are not involved in this run.
                                            updImpWorker.RunWorkerAsync();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (sender != null) MessageBox.Show("Na schemacie nie wybrano pola, które zaznaczono w opcji \"Rozpoznaj Klientów według:\".", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                                if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                                {
                                    timerAutoOperacji.Enabled = true;
                                    return;
                                }

                            }
                        }
                        else
                        {
                            // Unlike the other refusal paths, this one re-arms the timer without
                            // an explicit return, because nothing follows in the method anyway.
                            if (sender != null) MessageBox.Show("Nie wybrano wszystkich obowiązkowych pól, które mogą być potrzebne podczas dodawania Klienta: Symbol i Nazwa (lub Nazwisko i Rodzaj).", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                            if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                            {
                                timerAutoOperacji.Enabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The UI is re-enabled and the timer re-armed on any exception, mirroring the
                // update handler's recovery.
                ZmienStanUI(true);

                if (sender != null) PokazKomunikatLubZaloguj(ex.Message, "Błąd", MessageBoxImage.Error);

                if (checkBoxAutoOperacje.IsChecked == true && !timerAutoOperacji.Enabled)
                {
                    timerAutoOperacji.Enabled = true;
                    return;
                }
            }
        }

    }
}
