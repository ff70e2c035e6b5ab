/*
 * Connects to the Sfera back end and logs an operator in, then loads a spreadsheet or delimited
 * text file into a DataTable and proposes a target field for each source column. Browsing for a
 * file clears the sheet list and runs the load handler. That handler builds the shared field list
 * once and dispatches on the file extension to the XLS (OLE DB), XLSX (EPPlus) or CSV
 * (GenericParsing) reader. Each reader stores its result in dTable and then calls the
 * column-matching routine, which fills the grid. A null sender marks a silent reload: dialogs and
 * message boxes are suppressed and the stored CSV settings are reused. Closing the window releases
 * the Sfera handle and the Excel connection and ends the process.
 */
using Microsoft.Win32;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GenericParsing;
using System.IO;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.Waluty;
using InsERT.Moria.Klienci;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the connection data, connects for the product picked by index, checks the
        /// password and logs the operator in. On success it also caches the contact-kind,
        /// address-type, currency and voivodeship objects in fields used elsewhere, so those fields
        /// are only valid after this returns. On either login failure the handle is disposed before
        /// the throw, so the caller never receives a half-opened handle.
        /// </summary>
        public Uchwyt UruchomSfere(string serwer, string baza, int program, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            DanePolaczenia danePolaczenia;
            Uchwyt uchwyt;

            try
            {
                // parametry połączenia z siecią rozproszoną/bazą danych
                if (autentykacja)
                {
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza, true, null, null, false);
                }
                else
                {
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza, false, user, pass, false);
                }

                var menedzerPolaczen = new MenedzerPolaczen();
                // Index 0, and any value other than 1 or 2 (for example 5), keeps this default
                // product; 1 and 2 select the other two products.
                var wybranyProgram = InsERT.Mox.Product.ProductId.Subiekt;
                if (program == 0)
                {
                    wybranyProgram = InsERT.Mox.Product.ProductId.Subiekt;
                }
                else if (program == 1)
                {
                    wybranyProgram = InsERT.Mox.Product.ProductId.Rewizor;
                }
                else if (program == 2)
                {
                    wybranyProgram = InsERT.Mox.Product.ProductId.Rachmistrz;
                }
                // Polacz returns the handle used by every later call; exceptions raised while
                // setting up the connection are translated in the catch below.
                uchwyt = menedzerPolaczen.Polacz(
                    danePolaczenia,
                    wybranyProgram
                );
            }
            catch (Exception e)
            {
                // This one localized message is rewrapped with a hint that the program and the
                // database do not match; every other failure is rethrown as a plain Exception
                // carrying only the original message.
                if (e.Message.Contains("Ze względu na bieżący stan obiektu operacja jest nieprawidłowa."))
                {
                    throw new Exception("Prawdopodobnie wybrano błędny program lub bazę.\n\nPrzykładowo: wybrano uruchomienie pod Subiekta, a baza jest z Rewizora nexo PRO.\n\nŹródłowa treść komunikatu:\n" + e.Message);
                }
                else
                {
                    throw new Exception(e.Message);
                }
            }

            // The password is checked with loginPass exactly as given, before the empty-to-null
            // conversion below.
            if (!uchwyt.SprawdzHaslo(login, loginPass))
            {
                uchwyt.Dispose();
                throw new ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika.");
            }

            // Only the login call sees null for an empty password; the check above received the
            // empty string.
            if (loginPass == "")
                loginPass = null;
            // zalogowanie operatora
            if (!uchwyt.ZalogujOperatora(login, loginPass))
            {
                uchwyt.Dispose();
                throw new ArgumentException("Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono" +
                    " liczbę stanowisk.");
            }
            // These four fields are assigned only here, after a successful login; code that reads
            // them before this call sees whatever they held before.
            rodzajeKontaktuManager = uchwyt.PodajObiektTypu<InsERT.Moria.Klienci.IRodzajeKontaktu>().DaneDomyslne;
            typyAdresow = uchwyt.PodajObiektTypu<InsERT.Moria.Klienci.ITypyAdresu>().DaneDomyslne;
            waluty = uchwyt.PodajObiektTypu<InsERT.Moria.Waluty.IWaluty>();
            wojewodztwa = uchwyt.PodajObiektTypu<IWojewodztwa>();
            return uchwyt;
        }

        /// <summary>
        /// Releases the Sfera handle and then the Excel connection, and finally terminates the
        /// whole process with exit code 0.
        /// </summary>
        private void kreatorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // rozłączenie operatora
            try
            {
                // Errors while closing the Sfera connection are swallowed, so the Excel connection
                // is still disposed and the process still exits.
                if (sfera != null)
                {
                    sfera.PodajPolaczenie().Close();
                    sfera.Dispose();
                }
            }
            catch { }
            if (excelConn != null)
            {
                excelConn.Dispose();
            }
            // Environment.Exit ends the process even if other windows or worker threads are still
            // running.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Strips spaces and hyphens, then returns true when the result occurs anywhere inside the
        /// own company's NIP or EU NIP, using a substring test rather than equality. For example,
        /// 12-34 becomes 1234 and matches any NIP containing 1234. An input that becomes empty
        /// returns true, because every string contains the empty string.
        /// </summary>
        private bool czyNipPoprawny(string nip)
        {

            IPodmioty kontrahenci = sfera.PodajObiektTypu<IPodmioty>();
            nip = nip.Replace(" ", "").Replace("-", "");

            IMojaFirma sprzedawcaSystem = kontrahenci.ZnajdzMojaFirme();
            if (sprzedawcaSystem.Dane.NIP.Contains(nip) || sprzedawcaSystem.Dane.NIPUE.Contains(nip))
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Lets the user pick a workbook or text file and shows its path. It opens the stream and
        /// disposes it at once as a readability check, then clears the sheet list and loads the
        /// file immediately.
        /// </summary>
        private void przegladajButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            // The first filter entry combines all supported extensions and is selected by
            // FilterIndex 1; .txt files are later read as CSV.
            openFileDialog1.Filter = "Wszystkie dostępne |*.xlsx;*.xls;*.csv;*.txt; | Skoroszyt Excel (*.xlsx)|*.xlsx| Skoroszyt Excel 97-2003 (*.xls)|*.xls| Pliki CSV (*.csv)|*.csv;*.txt";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == true)
            {
                try
                {
                    sciezkaTextBox.Text = openFileDialog1.FileName;
                    nazwaWczytanegoPliku = openFileDialog1.SafeFileName;
                    wczytajButton.IsEnabled = true;
                    Stream plik = openFileDialog1.OpenFile();
                    if (plik != null)
                    {
                        plik.Dispose();
                        // Clearing arkuszeCombo is what makes the XLS, XLSX and CSV readers refill
                        // the sheet list; without it the previous file's sheet names would be
                        // reused.
                        arkuszeCombo.Items.Clear();
                        // The real sender is forwarded, so this load runs in interactive mode with
                        // dialogs and message boxes.
                        wczytajButton_Click(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Loads the file named in sciezkaTextBox; a null sender means a silent reload with no
        /// dialogs or message boxes.
        /// </summary>
        private void wczytajButton_Click(object sender, RoutedEventArgs e)
        {
            bool wyswietlajMessageBox = sender != null; //jesli sender jest nullem tzn. ze metoda nie zostala wywolana z przycisku
            try
            {
                string sciezka = this.sciezkaTextBox.Text;
                // The field list is built only on the first load and is then shared by every
                // mapping row.
                if (ComboboxLista.Count() == 0)
                {
                    GenerujListy();
                }

                // Dispatch is by a case-insensitive suffix test. A name ending in xlsx does not
                // end in xls, so it reaches the second branch. A name with any other extension
                // loads nothing, but the schema buttons below are still enabled.
                if (sciezka.ToLower().EndsWith("xls")) { this.wczytajXLS(sciezka, wyswietlajMessageBox); }
                else if (sciezka.ToLower().EndsWith("xlsx")) { this.wczytajXLSX(sciezka, wyswietlajMessageBox); }
                else if (sciezka.ToLower().EndsWith("csv") || sciezka.ToLower().EndsWith("txt")) { this.wczytajCSV(sciezka, wyswietlajMessageBox); }

                zapiszSchematButton.IsEnabled = true;
                otworzSchematButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Failures are always logged, but a message box appears only in interactive mode.
                // The readers catch their own errors, so this mainly sees failures raised outside
                // them.
                Nexo_Import_Kontrahentow_XLS.LogManager.Zaloguj("Błąd podczas wczytywania pliku: " + ex.Message, false, null);
                if (sender != null)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        #region Obsługa konkretnych plików
        /// <summary>
        /// Converts a worksheet into a DataTable of strings: row 1 supplies the column names and
        /// each later row becomes one DataRow, filled by column position. An empty sheet has no
        /// Dimension, so reading End throws, and the caller's catch handles it.
        /// </summary>
        private DataTable WorksheetToDataTable(ExcelWorksheet oSheet)
        {

            int totalRows = oSheet.Dimension.End.Row;
            int totalCols = oSheet.Dimension.End.Column;
            // suffix is shared by all columns, so duplicate numbering keeps rising across the
            // header row instead of restarting for each name.
            int suffix = 1;
            DataTable dt = new DataTable(oSheet.Name);
            DataRow dr = null;
            for (int i = 1; i <= totalRows; i++)
            {
                if (i > 1) dr = dt.Rows.Add();
                for (int j = 1; j <= totalCols; j++)
                {
                    if (i == 1)
                    {
                        if (oSheet.Cells[i, j].Value != null)
                        {
                            string column = oSheet.Cells[i, j].Value.ToString();
                            // Duplicate headers get a numeric suffix. With headers Nazwa, Nazwa,
                            // Nazwa the second becomes Nazwa_2 (remove _1, append _2), and the
                            // third becomes Nazwa_3 because suffix has already reached 2.
                            while (dt.Columns.Contains(column))
                            {
                                column = column.Replace("_" + suffix, "") + "_" + ++suffix;
                            }
                            dt.Columns.Add(column);
                        }
                        else
                        {
                            // A blank header cell still adds a column, so data cells stay aligned
                            // by position; DataTable gives an empty name a default such as
                            // Column1.
                            dt.Columns.Add("");
                        }
                    }
                    else
                    {
                        // Cell values are stored as their ToString text and empty cells as empty
                        // strings, so the grid only ever shows text.
                        if (oSheet.Cells[i, j].Value != null)
                            dr[j - 1] = oSheet.Cells[i, j].Value.ToString();
                        else dr[j - 1] = "";
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Reads the whole delimited file into a DataTable using the given column delimiter, text
        /// qualifier and encoding name. An unknown encoding name makes GetEncoding throw before
        /// parsing starts.
        /// </summary>
        public DataTable GetDataTableFromCsv(string path, char column, char text, string kodowanie = "utf-8", bool firstRowHeader = true)
        {
            using (GenericParserAdapter parser = new GenericParserAdapter(path))
            {
                parser.MaxBufferSize = 198000;
                parser.MaxRows = 0;
                var encoding = System.Text.Encoding.GetEncoding(kodowanie);
                // SetDataSource replaces the plain path given to the constructor, so the file is
                // decoded with the chosen encoding.
                parser.SetDataSource(path, encoding);
                parser.ColumnDelimiter = column;
                parser.TextQualifier = text;
                parser.FirstRowHasHeader = firstRowHeader;
                return parser.GetDataTable();
            }
        }


        /// <summary>
        /// In interactive mode this shows the CSV settings dialog and continues only on OK, storing
        /// the choices in the Csv* fields. In silent mode the short-circuit skips the dialog
        /// entirely and the previously stored settings are reused.
        /// </summary>
        private void wczytajCSV(string source, bool wyswietlajMessageBox = true)
        {
            using (CsvSettingsForm f = new CsvSettingsForm(this, source))
            {
                if (!wyswietlajMessageBox || f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dataGridView1.ItemsSource = null;
                    try
                    {
                        if (wyswietlajMessageBox)
                        {
                            CsvKodowanie = f.encode;
                            CsvKolumna = f.column;
                            // The header flag is stored for saving and reloading, but the parse
                            // below always passes true.
                            CsvPierwszyHeader = true; //obecnie nie da sie tego zmienic
                            CsvOgranicznik = f.text;
                        }
                        dTable = GetDataTableFromCsv(source, CsvKolumna, CsvOgranicznik, CsvKodowanie, true);
                        // A CSV file has a single sheet, so one placeholder entry is added, and
                        // only when the list was cleared.
                        if (arkuszeCombo.Items.Count == 0)
                        {
                            arkuszeCombo.Items.Add("CSV");
                            arkuszeCombo.SelectedIndex = 0;
                        }
                        PrzyporzadkujPolaDoKolumn();

                    }
                    catch (System.Exception ex)
                    {
                        if (wyswietlajMessageBox)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the selected sheet of a legacy workbook through the ACE OLE DB provider. HDR=YES
        /// takes the first row as column names, and IMEX=1 reads mixed-type columns as text.
        /// </summary>
        private void wczytajXLS(string source, bool wyswietlajMessageBox = true)
        {
            if (wyswietlajMessageBox)
            {
                System.Windows.MessageBox.Show("Starszy format XLS jest niezalecany, ponieważ może powodować błędy w niektórych sytuacjach.\n\nZalecamy zapisanie pliku do nowszego formatu - XLSX.", "Zalecany format XLSX", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            dataGridView1.ItemsSource = null;
            DataTable ds = null;
            try
            {
                string conString = null;
                conString = @"Provider=Microsoft.ACE.OLEDB.12.0; data source=" + source + "; Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
                // The previous connection is disposed before the new one replaces it, so the
                // excelConn field holds only one workbook connection at a time.
                excelConn?.Dispose();
                excelConn = new OleDbConnection(conString);
                excelConn.Open();
                // The schema table lists sheets under TABLE_NAME. They fill the sheet list only
                // when it was cleared for a new file, so switching sheets keeps the existing list.
                ds = excelConn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);
                if (arkuszeCombo.Items.Count == 0)
                {
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {

                        arkuszeCombo.Items.Add(ds.Rows[i]["TABLE_NAME"].ToString());
                    }

                    arkuszeCombo.SelectedIndex = 0;
                }

                string arkusz = arkuszeCombo.SelectedItem.ToString();
                // The sheet name is bracketed in the query and also used, bracketed, as the
                // DataSet table key, so the lookup after Fill must use the same bracketed form.
                OleDbDataAdapter da = new OleDbDataAdapter("select * from [" + arkusz + "]", excelConn);
                DataSet myDataSet = new DataSet();
                da.Fill(myDataSet, "[" + arkusz + "]");
                // The OLE DB connection is closed after the read, which leaves the Excel file
                // free. The object itself is disposed when the window closes or the next XLS file is read.
                excelConn.Close();
                dTable = myDataSet.Tables["[" + arkusz + "]"];
                PrzyporzadkujPolaDoKolumn();
            }
            catch (Exception ex)
            {
                // Closing here mirrors the success path, so a failed read does not keep the
                // workbook open.
                excelConn?.Close();
                if (wyswietlajMessageBox)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the selected worksheet of an XLSX workbook with EPPlus; the package is disposed as
        /// soon as the read ends.
        /// </summary>
        private void wczytajXLSX(string source, bool wyswietlajMessageBox = true)
        {
            dataGridView1.ItemsSource = null;
            try
            {
                using (var excelPackage = new ExcelPackage(new FileInfo(source)))
                {
                    if (arkuszeCombo.Items.Count == 0)
                    {
                        for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                        {
                            arkuszeCombo.Items.Add(excelPackage.Workbook.Worksheets[i].Name);
                        }
                        arkuszeCombo.SelectedIndex = 0;
                    }
                    // The combo index is used directly as the worksheet index, matching the loop
                    // that filled the combo, so entry i refers to Worksheets[i].
                    dTable = WorksheetToDataTable(excelPackage.Workbook.Worksheets[arkuszeCombo.SelectedIndex]);
                    PrzyporzadkujPolaDoKolumn();
                }
            }
            catch (Exception ex)
            {
                if (wyswietlajMessageBox)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Proposes a target field for every DataTable column and binds the resulting rows to the
        /// grid. Each header goes through a cascade of matches that stops at the first hit: exact
        /// case-insensitive name, a synonym rewrite, the shortest field containing the header, the
        /// longest field contained in the header, then space- and diacritic-insensitive variants.
        /// Headers of two characters or fewer skip the first group of matches. With no match, the
        /// row falls back to the first entry of the sorted field list.
        /// </summary>
        private void PrzyporzadkujPolaDoKolumn()
        {
            wiersze = new List<DGVRow>();
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                SchematRow schematWiersza = new SchematRow();
                // Every row gets the same ComboboxLista instance as its list of choices.
                schematWiersza.ListaPolTw = ComboboxLista;

                string szukanaNazwa = null;
                string temp = dTable.Columns[i].ColumnName.ToLower();
                string kolumnaNazwa = dTable.Columns[i].ColumnName;
                if (temp?.Length > 2)
                {
                    //sprobuj dopasowac 
                    szukanaNazwa = ComboboxLista.Where(c => c.ToLower() == kolumnaNazwa.ToLower()).FirstOrDefault();
                    if (szukanaNazwa is null)
                    {
                        // Synonyms only rewrite temp for the containment search below. For
                        // example, the header Adres becomes ulica, and the shortest field
                        // containing ulica is Ulica rather than DodatkowyAdresUlica.
                        if (temp == "typ")
                        {
                            temp = "rodzaj";
                        }
                        else if (temp == "adres")
                        {
                            temp = "ulica";
                        }
                        else if (temp == "kategoria")
                        {
                            temp = "grupa";
                        }
                        else if (temp == "nrdomu")
                        {
                            temp = "nr domu";
                        }
                        else if (temp == "nrlokalu")
                        {
                            temp = "nr lokalu";
                        }
                        else if (temp == "kod")
                        {
                            temp = "kod pocztowy";
                        }
                        else if (temp == "kodpocztowy")
                        {
                            temp = "kod pocztowy";
                        }
                        else if (temp == "cennik")
                        {
                            temp = "cennik główny";
                        }
                        else if (temp == "kraj")
                        {
                            temp = "państwo";
                        }

                    }
                    if (szukanaNazwa is null)
                    {
                        // Ordering by length prefers the shortest field. Kod is rewritten to kod
                        // pocztowy and matches Kod pocztowy here; DodatkowyAdresKodPocztowy does
                        // not match because it has no space.
                        szukanaNazwa = ComboboxLista.OrderBy(c => c.Length).FirstOrDefault(c => c.ToLower().Contains(temp));
                    }
                    if (szukanaNazwa is null)
                    {
                        // Reverse test: takes the longest field whose name appears inside the
                        // header, so a header such as NIP klienta maps to NIP.
                        szukanaNazwa = ComboboxLista.OrderByDescending(c => c.Length).FirstOrDefault(c => dTable.Columns[i].ColumnName.ToLower().Contains(c.ToLower()));
                    }
                }

                if (szukanaNazwa is null)
                {
                    // Runs for all headers, including short ones. It prefers a field that contains
                    // the header and also contains podst, such as Kontakt Czy Podstawowy.
                    szukanaNazwa = ComboboxLista.OrderBy(c => c.Length).FirstOrDefault(c => c.ToLower().Contains(kolumnaNazwa.ToLower()) && c.ToLower().Contains("podst"));
                }
                if (szukanaNazwa is null)
                {
                    // Compares with spaces removed and Polish letters folded on both sides. A
                    // header miejscowosc fails every earlier step, but here it finds Miejscowość,
                    // which is shorter than DodatkowyAdresMiejscowość.
                    szukanaNazwa = ComboboxLista.OrderBy(c => c.Length).FirstOrDefault(c => UsunPlZnaki(c.Replace(" ", "").ToLower()).Contains(UsunPlZnaki(kolumnaNazwa.Replace(" ", "").ToLower())));
                }
                if (szukanaNazwa is null)
                {
                    szukanaNazwa = ComboboxLista.OrderBy(c => c.Length).FirstOrDefault(c => c.ToLower().Contains(kolumnaNazwa.ToLower()));
                }
                if (szukanaNazwa is null)
                {
                    szukanaNazwa = ComboboxLista.OrderByDescending(c => c.Length).FirstOrDefault(c => kolumnaNazwa.ToLower().Contains(c.ToLower()));
                }
                if (szukanaNazwa is null)
                {

                    szukanaNazwa = ComboboxLista.OrderByDescending(c => c.Length).FirstOrDefault(c => UsunPlZnaki(kolumnaNazwa.ToLower()).Contains(UsunPlZnaki(c.ToLower())));
                }
                // szukanaNazwa always comes from ComboboxLista itself, so a non-null name is
                // always found; the index test only guards the null case.
                int indexSzukanejNazwyWeWlasciewosciach = schematWiersza.ListaPolTw.IndexOf(szukanaNazwa);
                if (szukanaNazwa != null && indexSzukanejNazwyWeWlasciewosciach >= 0)
                {
                    schematWiersza.WybranePole = schematWiersza.ListaPolTw[indexSzukanejNazwyWeWlasciewosciach];
                }
                else
                {

                    schematWiersza.WybranePole = schematWiersza.ListaPolTw[0];
                }
                // Index keeps the column's position in dTable, so a mapping row can be tied back
                // to its source column.
                wiersze.Add(new DGVRow { ColExcel = dTable.Columns[i].ColumnName, schemat = schematWiersza, Index = i });

                szukanaNazwa = null;

            }
            // Rebinding replaces the previous file's rows; each reader clears ItemsSource first,
            // so a failed load leaves the grid empty.
            dataGridView1.ItemsSource = wiersze;
        }

        /// <summary>
        /// Folds lowercase Polish letters only, so callers lowercase their text first; a null input
        /// returns null.
        /// </summary>
        private string UsunPlZnaki(string input)
        {
            return input?.Replace("ą", "a").Replace("ę", "e").Replace("ó", "o").Replace("ł", "l").Replace("ć", "c").Replace("ń", "n").Replace("ś", "s").Replace("ż", "z").Replace("ź", "z");
        }

        /// <summary>
        /// Fills the shared field list, including one prefixed entry for each advanced custom field
        /// of Podmiot when Sfera can supply them. It then adds the --- entry and sorts the whole
        /// list, so every mapping combo shows the fields alphabetically rather than in insertion
        /// order.
        /// </summary>
        private void GenerujListy()
        {
            ComboboxLista.Add("Aktywny");
            ComboboxLista.Add("Nazwa");
            ComboboxLista.Add("Nazwa Pełna");
            ComboboxLista.Add("NIP");
            ComboboxLista.Add("NIPUE");
            ComboboxLista.Add("NIPUE-Kraj");
            ComboboxLista.Add("Ulica");
            ComboboxLista.Add("Nr Domu");
            ComboboxLista.Add("Nr Lokalu");
            ComboboxLista.Add("Kod pocztowy");
            ComboboxLista.Add("Miejscowość");
            ComboboxLista.Add("Poczta");
            ComboboxLista.Add("Województwo");
            ComboboxLista.Add("Państwo");
            ComboboxLista.Add("GLN");
            ComboboxLista.Add("Region");
            ComboboxLista.Add("Uwagi");
            ComboboxLista.Add("Grupa");
            ComboboxLista.Add("Symbol");
            ComboboxLista.Add("REGON");
            ComboboxLista.Add("PESEL");
            ComboboxLista.Add("KRS");
            ComboboxLista.Add("Opiekun");
            ComboboxLista.Add("ZgodaPrzetwarzanieDanychOsobowych");
            ComboboxLista.Add("ZgodaPrzetwarzanieDanychWCelachMarketingowych");
            ComboboxLista.Add("ZgodaOtrzymywanieInforZaPomocaSrodKomElektr");
            ComboboxLista.Add("ZgodaOtrzymywanieNewsletteraVendero");
            ComboboxLista.Add("Nie wysyłaj żadnych informacji");
            ComboboxLista.Add("Cennik główny");
            ComboboxLista.Add("Cennik dodatkowy");
            ComboboxLista.Add("DomyslnyRabatNazwa");
            ComboboxLista.Add("DomyslnyRabatProcent");
            ComboboxLista.Add("Możliwość negocjacji ceny");
            ComboboxLista.Add("Metoda kasowa");
            ComboboxLista.Add("Maks. wartość kredytu kupieckiego");
            ComboboxLista.Add("Maks. liczba niespłaconych dokumentów");
            ComboboxLista.Add("Maks. liczba dni spóźnień");
            ComboboxLista.Add("Flaga");
            ComboboxLista.Add("Forma płatności");
            ComboboxLista.Add("Kredyt Kupiecki Zezwalaj");
            ComboboxLista.Add("Kredyt Kupiecki Forma");
            ComboboxLista.Add("Kredyt Kupiecki Domyślny");
            ComboboxLista.Add("Kredyt Kupiecki MaksTerminPłatności");
            ComboboxLista.Add("Kredyt Kupiecki TerminPlatnosciSprzedaz");
            ComboboxLista.Add("Kredyt Kupiecki TerminPlatnosciZakup");
            ComboboxLista.Add("Cecha");
            ComboboxLista.Add("Branża");
            ComboboxLista.Add("Zdjęcie");
            ComboboxLista.Add("Zdjęcie Główne");
            ComboboxLista.Add("Usuń");
            ComboboxLista.Add("Rachunek Numer");
            ComboboxLista.Add("Rachunek Nazwa");
            ComboboxLista.Add("Rachunek Waluta");
            ComboboxLista.Add("Rachunek Czy Podstawowy");
            ComboboxLista.Add("Telefon");
            ComboboxLista.Add("E-mail");
            ComboboxLista.Add("GG");
            ComboboxLista.Add("Faks");
            ComboboxLista.Add("Skype");
            ComboboxLista.Add("Strona internetowa");
            ComboboxLista.Add("Kontakt Wartość");
            ComboboxLista.Add("Kontakt Komentarz");
            ComboboxLista.Add("Kontakt Czy Podstawowy");
            ComboboxLista.Add("Kontakt Rodzaj");

            ComboboxLista.Add("DodatkowyAdresNazwa");
            ComboboxLista.Add("DodatkowyAdresUlica");
            ComboboxLista.Add("DodatkowyAdresNrDomu");
            ComboboxLista.Add("DodatkowyAdresNrLokalu");
            ComboboxLista.Add("DodatkowyAdresKodPocztowy");
            ComboboxLista.Add("DodatkowyAdresMiejscowość");
            ComboboxLista.Add("DodatkowyAdresPoczta");
            ComboboxLista.Add("DodatkowyAdresWojewództwo");
            ComboboxLista.Add("DodatkowyAdresTypAdresu");
            ComboboxLista.Add("DodatkowyAdresPocztaCzyPodstawowy");
            ComboboxLista.Add(PoleOddzialPodmiot);
            ComboboxLista.Add(PoleOddzialIdWewnetrzne);
            ComboboxLista.Add(PoleOddzialRodzaj);
            ComboboxLista.Add(PoleOddzialPlatnik);
            ComboboxLista.Add(PoleOddzialStosujCeny);
            ComboboxLista.Add(PoleOddzialUsun);

            ComboboxLista.Add("Rodzaj");
            ComboboxLista.Add("Imie");
            ComboboxLista.Add("Nazwisko");
            ComboboxLista.Add("Relacje-Data pozyskania");
            ComboboxLista.Add("Relacje-Źródło pozyskania");
            ComboboxLista.Add("Relacje-Istotność");
            ComboboxLista.Add("Trans. handlowa - sprzedaż");
            ComboboxLista.Add("Trans. handlowa - zakup");
            ComboboxLista.Add("Notatka");
            ComboboxLista.Add("Dokument liczony");
            ComboboxLista.Add("Domyślna waluta");
            ComboboxLista.Add("Domyślny sposób dostawy");
            ComboboxLista.Add("Opłata cukrowa");
            ComboboxLista.Add("Komunikat-Wyświetlaj");
            ComboboxLista.Add("Komunikat-Tekst");
            ComboboxLista.Add("Komunikat-Forma");
            ComboboxLista.Add("Komunikat-Wyświetlaj od");
            ComboboxLista.Add("Uczestnik programu lojalnościowego");
            ComboboxLista.Add("Uczestnik programu lojalnościowego-Nr karty");
            ComboboxLista.Add("Uczestnik programu lojalnościowego-Punkty");
            ComboboxLista.Add("Uczestnik programu lojalnościowego-Data wydania");
            ComboboxLista.Add("Uczestnik programu lojalnościowego-Data ważności");
            ComboboxLista.Add("Przedstawiciel-Dodaj");
            ComboboxLista.Add("Przedstawiciel-Usuń");
            ComboboxLista.Add("Pole Własne 1");
            ComboboxLista.Add("Pole Własne 2");
            ComboboxLista.Add("Pole Własne 3");
            ComboboxLista.Add("Pole Własne 4");
            ComboboxLista.Add("Pole Własne 5");
            ComboboxLista.Add("Pole Własne 6");
            ComboboxLista.Add("Pole Własne 7");
            ComboboxLista.Add("Pole Własne 8");
            try
            {
                // The out argument stores the advanced fields in WyszukiwaczUstawienia.PolaAdv,
                // and the prefix keeps their names apart from the built-in ones. Any failure here,
                // including sfera not being set, only shows a warning; the list is still completed
                // and sorted.
                if (this.sfera.PodajObiektTypu<InsERT.Moria.PolaWlasne2.IZaawansowanePolaWlasne>().SprobujPobracZaawansowanePolaWlasne<InsERT.Moria.ModelDanych.Podmiot>(out WyszukiwaczUstawienia.PolaAdv))
                {
                    foreach (var poleAdv in WyszukiwaczUstawienia.PolaAdv)
                    {
                        ComboboxLista.Add(Wyszukiwacz.PrefiksPolaAdv + poleAdv.Nazwa);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd przy pobieraniu nazw pól własnych zaawansowanych:\n\n" + ex.Message, "Błąd pól własnych adv", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            ComboboxLista.Add("---");
            ComboboxLista.Sort();
        }

        /// <summary>
        /// Shows the report window only once it exists.
        /// </summary>
        private void pokazButton_Click(object sender, RoutedEventArgs e)
        {
            if (raportWindow != null)
            {
                raportWindow.Show();
            }
        }

        /// <summary>
        /// CancelAsync only raises each worker's cancellation request; the work stops when that
        /// worker's own loop checks CancellationPending.
        /// </summary>
        private void zatrzymajButton_Click(object sender, RoutedEventArgs e)
        {
            updateWorker.CancelAsync();
            importWorker.CancelAsync();
            updImpWorker.CancelAsync();
        }
        #endregion
        /// <summary>
        /// Opens the default mail handler with a prefilled subject. UseShellExecute lets the shell
        /// resolve the mailto URI, and a failure only shows its message.
        /// </summary>
        private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("mailto:info@vendor.example?subject=W sprawie programu Importer kontrahentów do Subiekt nexo PRO") { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the page in the default browser through the shell.
        /// </summary>
        private void Kup_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.vendor.example/realizacje/programy/subiekt_nexo_import_kh_xls.html") { UseShellExecute = true });
        }

    }
}
