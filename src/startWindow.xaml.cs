/*
 * Runs the start-up screen that collects SQL Server connection data, a company database, an
 * operator and a licence key, then opens MainWindow with them. The same start can also run
 * unattended from a dictionary of command-line arguments. Interactively, saved profiles are eight
 * parallel semicolon-joined setting lists. The window tests the connection to list databases and
 * operators, reads the selected database's installed version, checks the licence through
 * UstawieniaGlobalne.ApiZenrilor and can run Dostosowywacz2 on a BackgroundWorker. Connection data
 * reaches later stages through the static DanePolaczeniaZeStartu.Ustaw, which is called before
 * MainWindow or the worker starts. In batch mode HandleBatchStartup validates arguments, requires
 * an active All Inclusive licence and shows MainWindow directly; failures are logged and shut the
 * application down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Gm = InsERT.Moria.ModelDanych;
using InsERT;
using Microsoft.Win32;
using ApiNexoDodatki;
using Nexo_Import_Kontrahentow_XLS.Tools;
using Debugger = System.Diagnostics.Debugger;
using System.Data;
using Microsoft.Web.WebView2.Core;


#pragma warning disable CA1416

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for startWindow.xaml
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// True only after the batch constructor's HandleBatchStartup returned; the interactive
        /// constructor leaves it false, and InitializeWebView2Manually returns early when it is
        /// set.
        /// </summary>
        public bool UruchomionoWsadowo { get; private set; } = false;

        //ustawienia łączenia z bazą danych

        LoadingWindow loadW = new LoadingWindow();
        /// <summary>
        /// Starts true and is cleared only by SprawdzLicencje when the key matches an unexpired,
        /// unblocked licence; uruchomButton_Click passes it to MainWindow and asks the user to
        /// confirm demo mode while it is true.
        /// </summary>
        bool demo = true;
        /// <summary>
        /// Set once uruchomButton_Click has tried to open MainWindow in this process; from then on
        /// dostosujButton_Click_ver2 refuses to adapt and asks for a restart.
        /// </summary>
        private bool uruchomBylKlikniety = false;
        static bool przekierowywac = false;
        private static string BladUruchamianiaNexo = "";

        /// <summary>
        /// Compared with the major version only: in interactive mode WersjaNexoNowszaNiz blocks the
        /// launch below it, while HandleBatchStartup merely logs a warning and continues.
        /// </summary>
        const int MinimalnaWersjaNexo = 62; // Biblioteki dostosowania/uruchamiania są budowane na nexo od tej wersji głównej (komunikat dla fallback)
        /// <summary>
        /// Set only by the interactive constructor; Window_Loaded reads it to decide whether
        /// adapting starts automatically.
        /// </summary>
        private readonly bool _dostosuj;
        /// <summary>
        /// Argument names including their leading dash, such as -serwer or -enc, mapped to their
        /// values; set only by the batch constructor and read by HandleBatchStartup.
        /// </summary>
        private readonly Dictionary<string, string> _batchArgs;

        /// <summary>
        /// The eight lists are parallel: entry i of each belongs to saved profile i, which
        /// profileListBox shows by its NIP. Each is split from one semicolon-joined setting, so a
        /// value containing ';' becomes two entries, and an empty setting yields a single empty
        /// entry rather than none.
        /// </summary>
        List<string> serwery = Properties.Settings.Default.serwery.Split(';').ToList<string>();
        List<string> sqlusery = Properties.Settings.Default.sqlusery.Split(';').ToList<string>();
        List<string> sqlpassy = Properties.Settings.Default.sqlpassy.Split(';').ToList<string>();
        List<string> podmioty = Properties.Settings.Default.podmioty.Split(';').ToList<string>();
        List<string> autentykacje = Properties.Settings.Default.autentykacje.Split(';').ToList<string>();
        List<string> nipy = Properties.Settings.Default.nipy.Split(';').ToList<string>();
        List<string> klucze = Properties.Settings.Default.klucze.Split(';').ToList<string>();
        List<string> loginy = Properties.Settings.Default.loginy.Split(';').ToList<string>();

        /// <summary>
        /// Operators of the selected database, rebuilt by the login loaders and bound to
        /// operatorzyComboBox, which displays Nazwa and returns Login as SelectedValue.
        /// </summary>
        List<NexoUzytkownik> userzy = new List<NexoUzytkownik>();

        /// <summary>
        /// Runs Dostosowywacz2 off the UI thread; its DoWork and RunWorkerCompleted handlers are
        /// attached only in the interactive constructor.
        /// </summary>
        BackgroundWorker bgDostosowywania = new BackgroundWorker();
        BackgroundWorker bgUruchamiania = new BackgroundWorker();
        /// <summary>
        /// NIP copied on the UI thread before the worker starts, so BgDostosowywania_DoWork can
        /// send it with an error log without reading the text box from the worker thread.
        /// </summary>
        string nipLicencji = "";

        /// <summary>
        /// Konstruktor dla trybu interaktywnego.
        /// </summary>
        public StartWindow(bool dostosuj = false)
        {
            // Controls must exist before the selection handler is attached and the labels below
            // are written.
            InitializeComponent();
            _dostosuj = dostosuj;
            // Attached here so every selection change in the database list refreshes the version
            // label and then the operator list.
            podmiotyComboBox.SelectionChanged += OnPodmiotyComboBoxChanged;

            // Ustawienie linku do pobierania
            try {
                // An invalid or empty configured link makes the Uri constructor throw; the empty
                // catch leaves the hyperlink's own target in place.
                if (hyperlinkPobierz != null) {
                    hyperlinkPobierz.NavigateUri = new Uri(UstawieniaGlobalne.LinkPobierz);
                }
            } catch { }

            this.labelWersja.Text = "Wersja importera: " + UstawieniaGlobalne.Wersja;
            // Not awaited: the version lookup runs while the constructor continues, and it colours
            // labelWersja whenever it finishes.
            PobierzInfoWersji();
            bgDostosowywania.WorkerReportsProgress = true;
            bgDostosowywania.DoWork += BgDostosowywania_DoWork;
            bgDostosowywania.RunWorkerCompleted += BgDostosowywania_RunWorkerCompleted;

            // Also not awaited; the WebView2 control is prepared in the background and hidden if
            // that fails.
            InitializeWebView2Manually();
        }

        /// <summary>
        /// Konstruktor dla trybu wsadowego.
        /// </summary>
        public StartWindow(Dictionary<string, string> args)
        {
            // This path never calls InitializeComponent, so the window's controls are not created;
            // all work happens in HandleBatchStartup, which builds its own connection string from
            // the arguments.
            _batchArgs = args;
            try
            {
                // HandleBatchStartup shows MainWindow itself and returns true; any failure arrives
                // here already wrapped with a BŁĄD KRYTYCZNY prefix.
                this.UruchomionoWsadowo = HandleBatchStartup();
            }
            catch (Exception ex)
            {
                this.UruchomionoWsadowo = false;
                // The error goes to a fixed file in the data folder in addition to LogManager,
                // with the stack trace appended to the file text.
                string logPath = System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_startup_error.log");

                // Opisz may return null when it has no platform-specific explanation; then only
                // the full exception text is used, otherwise the explanation comes first and the
                // technical text follows.
                string kontekst = Tools.BladPlatformyNet.Opisz(ex);
                string szczegoly = kontekst != null
                    ? kontekst + "\n\nBłąd techniczny: " + Tools.OpisWyjatku.Pelny(ex)
                    : Tools.OpisWyjatku.Pelny(ex);

                System.IO.File.WriteAllText(logPath, "Błąd krytyczny startu wsadowego: " + szczegoly + "\n" + ex.StackTrace);
                LogManager.Zaloguj("Błąd krytyczny startu wsadowego: " + szczegoly, true, ex);
                // Shutdown ends the application, and the return leaves the constructor without
                // this window ever being shown.
                System.Windows.Application.Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// async void, so no caller can await or catch anything; every exception is therefore
        /// handled inside and ends with the control hidden.
        /// </summary>
        private async void InitializeWebView2Manually()
        {
            // In batch mode there is no web view to prepare.
            if (this.UruchomionoWsadowo) return;
            try
            {
                // Osobny folder danych dla trybu administratora, aby uniknąć konfliktu folderów
                string wv2Folder = UstawieniaGlobalne.IsAdministrator() ? "WebView2_Admin" : "WebView2_Main";
                string userDataFolder = System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, wv2Folder);

                // CreateDirectory does nothing when the folder already exists, so later starts
                // reuse the same browser data folder.
                System.IO.Directory.CreateDirectory(userDataFolder);

                // The environment is created for the custom data folder and handed to the control;
                // the handlers can be attached only after EnsureCoreWebView2Async, once
                // CoreWebView2 is available.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await webView.EnsureCoreWebView2Async(env);
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            }
            catch (Exception ex)
            {
                // The start window keeps working without the page; the error is logged and the
                // control hidden.
                LogManager.Zaloguj("Błąd ręcznej inicjalizacji WebView2 (pominięto): " + ex.Message, false, ex);
                // Even if it fails (e.g. runtime missing/busy), hide the control
                try { webView.Visibility = Visibility.Hidden; } catch { }
            }
        }

        /// <summary>
        /// Asks the service for the newest version of this add-in and colours labelWersja green
        /// when equal, or red with a trailing '!' when a newer one exists; every error is
        /// swallowed, so no network leaves the label unchanged.
        /// </summary>
        private async void PobierzInfoWersji()
        {
            try
            {
                // The web call runs on a thread-pool thread; the await resumes on the UI thread,
                // so the label can be changed below. Element 0 of the returned array is read as
                // the newest version string.
                UstawieniaGlobalne.InfoOWersji = await Task.Run(() => UstawieniaGlobalne.ApiZenrilor.PobierzInfoWersji(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol));

                if (UstawieniaGlobalne.InfoOWersji[0] != null)
                {
                    try
                    {
                        // Versions are compared part by part, so "1.2.10" is newer than "1.2.9".
                        Version twojaWersja = Version.Parse(UstawieniaGlobalne.Wersja);
                        // Version.Parse throws on text that is not a dotted list of numbers; the
                        // inner catch then leaves the label as it was.
                        Version nowaWersja = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);

                        labelWersja.ToolTip = new ToolTip();

                        // Example: local 1.2.9 against server 1.2.10 takes the red branch and
                        // appends '!'; a local version newer than the server's matches neither
                        // branch and only gets an empty tooltip.
                        if (nowaWersja == twojaWersja)
                        {
                            labelWersja.Foreground = System.Windows.Media.Brushes.DarkGreen;
                            (labelWersja.ToolTip as ToolTip).Content = "Masz aktualna wersję importera";
                        }
                        else if (twojaWersja < nowaWersja)
                        {
                            labelWersja.Foreground = System.Windows.Media.Brushes.DarkRed;
                            labelWersja.Text = labelWersja.Text + "!";
                            (labelWersja.ToolTip as ToolTip).Content = "Dostępna jest nowsza wersja importera - " + UstawieniaGlobalne.InfoOWersji[0];
                        }
                    }
                    catch { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Order on load: profiles, saved settings with an optional connection test, the
        /// promotional page, optional automatic adapting, then a licence check without a forced
        /// server fetch.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Profiles are listed first, before any saved setting is applied to the form.
            ladujNipy();

            //jeżeli jest zapisany stan połączenia z serwerem
            try
            {
                // Restores the single set of values last written by ZapiszUstawieniaUI or
                // SprawdzLicencjeUI.
                serwerTextBox.Text = Properties.Settings.Default.serwer;
                autentykacjaCheckBox.IsChecked = Properties.Settings.Default.autentykacja;
                userTextBox.Text = Properties.Settings.Default.sqluser;
                hasloTextBox.Password = Properties.Settings.Default.sqlpass;
                podmiotyComboBox.Text = Properties.Settings.Default.podmiot;
                // Matches the saved login against either Login or Nazwa of the operators loaded so
                // far; when none matches, nothing is selected.
                var usr = this.userzy.Where(u => u.Login == Properties.Settings.Default.login || u.Nazwa == Properties.Settings.Default.login).FirstOrDefault();
                if (usr != null) {
                    operatorzyComboBox.SelectedItem = usr;
                }
                
                labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                textBoxNip.Text = Properties.Settings.Default.nip;
                textBoxKlucz.Text = Properties.Settings.Default.klucz;

                // Program codes 0, 1 and 2 are the ones ZapiszUstawieniaUI writes for the three
                // radio buttons; any other value falls back to the first button.
                if (Properties.Settings.Default.program == 0)
                {
                    radioButtonSubiekt.IsChecked = true;
                }
                else if (Properties.Settings.Default.program == 1)
                {
                    radioButtonRewizor.IsChecked = true;
                }
                else if (Properties.Settings.Default.program == 2)
                {
                    radioButtonRachmistrz.IsChecked = true;
                }
                else
                {
                    radioButtonSubiekt.IsChecked = true;
                }

                // After an earlier adapting run the connection is tested at once, which fills the
                // database list and selects the saved database with its operators.
                if (Properties.Settings.Default.dostosowano)
                {
                    testButton_Click(null, null);
                }
            }
            catch (Exception wyjatek)
            {
                MessageBox.Show(wyjatek.Message);
            }

            try
            {
                // A malformed promotional link makes the Uri constructor throw; this is only
                // logged.
                webView.Source = new Uri(UstawieniaGlobalne.PromoLink);
            }
            catch (System.Exception wex)
            {
                LogManager.Zaloguj("Nie udało się ustawić źródła WebView2 (pominięto).", false, wex);
            }


            // Set when the window was created with dostosuj true. With administrator rights the
            // connection is tested and adapting starts immediately with a null sender, so the form
            // is not saved again first; without them only an error is shown.
            if (_dostosuj)
            {
                if (UstawieniaGlobalne.IsAdministrator())
                {
                    this.testButton_Click(null, null);
                    MessageBox.Show("Program został uruchomiony z uprawnieniami administratora. Teraz nastąpi próba dostosowywania.", "Możesz dostosować", MessageBoxButton.OK, MessageBoxImage.Information);
                    dostosujButton_Click_ver2(null, null);
                }
                else
                {
                    MessageBox.Show("Program NIE został uruchomiony z uprawnieniami administratora. Poproś administratora systemu o dostęp na czas dostosowywania.", "Brak uprawnień administratora", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Uruchom sprawdzanie licencji
            buttonSprawdzLicencje_Click(null, null);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Only connection-level failures are replaced by an inline message; any other
            // navigation error leaves the control as it is.
            if (!e.IsSuccess)
            {
                switch (e.WebErrorStatus)
                {
                    case CoreWebView2WebErrorStatus.Timeout:
                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                    case CoreWebView2WebErrorStatus.ConnectionReset:
                    case CoreWebView2WebErrorStatus.CannotConnect:
                    case CoreWebView2WebErrorStatus.HostNameNotResolved:
                        try
                        {
                            string html = "<html><body style='font-family: Arial; text-align: center; margin-top: 50px;'>Brak połączenia z serwerem promocji.<br/>Sprawdź swoje połączenie internetowe.</body></html>";
                            // Errors while showing the inline page are ignored.
                            webView.CoreWebView2.NavigateToString(html);
                        }
                        catch { }
                        break;
                }
            }
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true; // Blokujemy otwieranie w nowym oknie WebView2
            // The shell opens the requested address in the default browser; if that fails, the
            // message is shown to the user.
            try
            {
                // Otwarcie w przeglądarce systemowej
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Nie można otworzyć linku: " + ex.Message);
            }
        }

        private void ladujNipy()
        {
            // Rows are rebuilt from nipy in order, so a row's index is also the index into every
            // other profile list.
            profileListBox.Items.Clear();
            for (int i = 0; i < this.nipy.Count; i++)
            {
                profileListBox.Items.Add(this.nipy[i]);
            }
        }

        /// <summary>
        /// Builds the connection used by every interactive query from the current form values, not
        /// from saved settings.
        /// </summary>
        private Microsoft.Data.SqlClient.SqlConnectionStringBuilder PobierzDanePolaczeniaSQL()
        {
            Microsoft.Data.SqlClient.SqlConnectionStringBuilder sqlBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder();

            sqlBuilder.DataSource = serwerTextBox.Text;
            // With integrated security the user and password boxes are left out of the string
            // entirely.
            if (autentykacjaCheckBox.IsChecked.Value)
            {
                sqlBuilder.IntegratedSecurity = true;
            }
            else
            {
                sqlBuilder.IntegratedSecurity = false;
                sqlBuilder.UserID = userTextBox.Text;
                sqlBuilder.Password = hasloTextBox.Password;
            }

            // Encryption is requested while TrustServerCertificate accepts the server's
            // certificate as presented, so servers with a self-signed certificate can still be
            // reached.
            sqlBuilder.TrustServerCertificate = true;
            sqlBuilder.Encrypt = true;


            return sqlBuilder;
        }

        /// <summary>
        /// Tests the connection and, on success, fills the database list and picks a database,
        /// reading its version and then its operators.
        /// </summary>
        private void testButton_Click(object sender, RoutedEventArgs e)
        {
            using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
            {
                try
                {
                    // Opening the connection is the test itself; any failure jumps to the catch,
                    // which marks the status red.
                    conn.Open();
                    statusLabel.Content = "Status: Połączony";
                    statusLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
                    // Clearing the items raises SelectionChanged with no added item, which
                    // OnPodmiotyComboBoxChanged turns into an empty name and therefore no query.
                    podmiotyComboBox.Items.Clear();

                    conn.GetSchema();
                    // The Databases schema collection returns one row per database with a
                    // database_name column.
                    using (DataTable dataTable = conn.GetSchema("Databases"))
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            string databaseName = row.Field<string>("database_name");
                            // Keeps only names starting with Nexo_ and drops the listed system
                            // databases by exact name.
                            if (!databaseName.Equals("master") && !databaseName.Equals("tempdb") && !databaseName.Equals("model") && !databaseName.Equals("msdb") && !databaseName.Equals("InsERT_Launcher") && databaseName.StartsWith("Nexo_"))
                            {
                                podmiotyComboBox.Items.Add(databaseName);
                            }
                        }
                    }
                    // The saved database is reselected when present. Its version is read before
                    // the operators because WersjaPodmiotu detaches
                    // operatorzyComboBox.ItemsSource, and the loader then fills it again.
                    if (podmiotyComboBox.Items.Contains(Properties.Settings.Default.podmiot))
                    {
                        podmiotyComboBox.SelectedIndex = podmiotyComboBox.Items.IndexOf(Properties.Settings.Default.podmiot);
                        //pobierz wersję podmiotu
                        try
                        {
                            labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                        }
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);

                    }
                    else if (podmiotyComboBox.Items.Count > 0 && podmiotyComboBox.Text == "")
                    {
                        podmiotyComboBox.SelectedIndex = 0;
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a wrong login, marks the status red and shows the
                    // message.
                    statusLabel.Content = "Status: Niepołączony";
                    statusLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
                    MessageBox.Show(ex.Message, "Nie można połączyć", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    try
                    {
                        // Only an open connection is closed; errors while closing or disposing are
                        // ignored.
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Loads Login and Nazwa from each user row of the given database into userzy and the
        /// operator box; errors are swallowed.
        /// </summary>
        private void zaladujLoginyPodmiotu(string podmiot)
        {
            // An empty name means no database is selected, so no query is run.
            if (podmiot != "")
            {
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        conn.Open();

                        // The name is placed in brackets with each ']' doubled, so a name such as
                        // A]B becomes [A]]B] and cannot end the identifier early.
                        string sql = "select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy]";
                        using (Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, conn))
                        using (Microsoft.Data.SqlClient.SqlDataAdapter dataA = new Microsoft.Data.SqlClient.SqlDataAdapter(command))
                        using (DataTable ds = new DataTable())
                        {
                            dataA.Fill(ds);
                            // ItemsSource is detached before the list is replaced so the box
                            // rebinds to the new list object.
                            operatorzyComboBox.ItemsSource = null;
                            userzy = new List<NexoUzytkownik>();
                            for (int i = 0; i < ds.Rows.Count; i++)
                            {
                                userzy.Add(new NexoUzytkownik(ds.Rows[i]["Login"].ToString(), ds.Rows[i]["Nazwa"].ToString()));
                            }
                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";
                            // The first operator is picked by default and then replaced by the
                            // saved login when the new list contains it.
                            if (operatorzyComboBox.Items.Count > 0)
                            {
                                operatorzyComboBox.SelectedIndex = 0;
                            }

                            var selectedUser = this.userzy.Where(u => u.Login == Properties.Settings.Default.login).FirstOrDefault();
                            if (selectedUser != null) {
                                operatorzyComboBox.SelectedItem = selectedUser;
                            }
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        private void OnPodmiotyComboBoxChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string selectedPodmiot = "";

            // AddedItems is empty when the selection is cleared, for example by Items.Clear in
            // testButton_Click; the empty name then makes the loader skip its query.
            if (e.AddedItems.Count > 0)
            {
                selectedPodmiot = e.AddedItems[0] as string;
                //pobierz wersję podmiotu
                try
                {
                    // Read before the operators are loaded, because WersjaPodmiotu detaches the
                    // operator list that zaladujLoginyPodmiotu then rebuilds.
                    labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(selectedPodmiot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                }
            }

            zaladujLoginyPodmiotu(selectedPodmiot);
        }

        /// <summary>
        /// Launch flow: adapted check, licence recheck, version-mismatch prompt, minimum-version
        /// check, demo prompt, then MainWindow shown modally.
        /// </summary>
        private async void uruchomButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Launch requires a prior adapting run; otherwise only the setup instructions are
                // shown.
                if (Properties.Settings.Default.dostosowano)
                {
                    // The licence is rechecked without forcing a server fetch, so demo matches the
                    // current key before the prompt below.
                    await this.SprawdzLicencjeUI(false);
                    MessageBoxResult wynik = MessageBoxResult.Yes;
                    if (Properties.Settings.Default.dostosowano_DoWersji != null && Properties.Settings.Default.dostosowano_DoWersji != "" && !labelWersjaWybranegoPodmiotu.Content.ToString().Contains(Properties.Settings.Default.dostosowano_DoWersji))
                    {
                        wynik = MessageBox.Show("""Wersja wybranego podmiotu różni się od wersji, do której dostosowany jest Importer.""" + "\n" + "\n" + """Aby dostosować program do wybranej wersji użyj przycisku "Dostosuj do wersji podmiotu".""" + "\n" + "\n" + """Czy na pewno chcesz kontynuować uruchamianie?""", "Uwaga", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    }
                    if (wynik == MessageBoxResult.Yes)
                    {
                        if (!WersjaNexoNowszaNiz(MinimalnaWersjaNexo))
                        {
                            throw new System.Exception($"Moduł przeznaczony jest do współpracy z nexo w wersji od {MinimalnaWersjaNexo} (jest budowany na bibliotekach tej wersji nexo). Należy zaktualizować nexo lub pobrać starszą wersję modułu.");
                        }
                        if (operatorzyComboBox.SelectedValue.ToString() != "")
                        {
                            // Without a valid licence the user must confirm demo mode; declining
                            // skips the launch but still closes the loading window below.
                            if (!demo || (demo && System.Windows.MessageBox.Show("Brak ważnej licencji. Program zostanie uruchomiony w wersji demo. Czy chcesz kontynuować?", "Czy uruchomić demo?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                            {
                                // Item1 is the program code passed to DanePolaczeniaZeStartu and
                                // Item2 the name shown while loading.
                                var tryb = PobierzWybranaWersjeProgramu();
                                loadW = new LoadingWindow();
                                loadW.KomunikatLabel.Content = "Uruchamianie " + tryb.Item2 + " nexo PRO";
                                loadW.ProgressBar.Visibility = Visibility.Hidden;
                                loadW.Show();
                                try
                                {
                                    // Zapisujemy stan połączenia w statycznych polach
                                    DanePolaczeniaZeStartu.Ustaw(
                                        serwerTextBox.Text,
                                        podmiotyComboBox.Text,
                                        tryb.Item1,
                                        operatorzyComboBox.SelectedValue.ToString(),
                                        hasloOpTextBox.Password,
                                        autentykacjaCheckBox.IsChecked.Value,
                                        userTextBox.Text,
                                        hasloTextBox.Password
                                    );

                                    // Settings are saved and the flag set before MainWindow is
                                    // created, so even a failed launch blocks a later adapting
                                    // attempt in this process.
                                    ZapiszUstawieniaUI();
                                    this.uruchomBylKlikniety = true;
                                    // MainWindow receives the demo flag and the displayed version
                                    // text; the two trailing nulls take the places where
                                    // HandleBatchStartup passes the profile name and the action.
                                    MainWindow mainWindow = new MainWindow(demo, textBoxNip.Text, podmiotyComboBox.Text, labelWersjaWybranegoPodmiotu.Content.ToString(), null, null);
                                    // The window is hidden, not closed, since Window_Closing ends
                                    // the process; ShowDialog blocks here until MainWindow closes.
                                    this.Hide();
                                    loadW.Hide();
                                    mainWindow.ShowDialog();
                                }
                                catch (Exception ex)
                                {
                                    loadW.Hide();
                                    // Opisz supplies a platform-specific explanation when it
                                    // recognises the error; otherwise the full exception text is
                                    // shown.
                                    MessageBox.Show(Tools.BladPlatformyNet.Opisz(ex) ?? Tools.OpisWyjatku.Pelny(ex), "Błąd uruchomienia nexo pro", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            // Closes whatever loadW holds, including the field's initial window
                            // when demo mode was declined.
                            loadW.Close();
                        }
                    }

                }
                else
                {
                    MessageBox.Show("To Twoje pierwsze uruchomienie, więc musisz dostosować importer do wersji nexo. Zrobisz to następujaco:\n\n1. Ustaw parametry połączenia z serwerem bazy danych (takie same, jak przy uruchamianiu nexo)." +
                            "\n2. Naciśnij przycisk \"Testuj połączenie\", by sprawdzić poprawność parametrów." +
                            "\n3. Wybierz podmiot, do którego importer ma się podłączyć." +
                            "\n4. Naciśnij przycisk \"Dostosuj do wersji podmiotu\", aby dostosować program do Twojej wersji nexo." +
                            "\n\nPo tej operacji będziesz mógł już korzystać z programu.", "Dostosuj program do nexo", MessageBoxButton.OK, MessageBoxImage.Information);

                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from the version check and the launch preparation above.
                MessageBox.Show("Błąd podczas uruchamiania:\n\n" + Tools.OpisWyjatku.Pelny(ex), "Błąd uruchamiania", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Codes match the settings.program values and the order of the radio buttons; with none
        /// checked the first is assumed.
        /// </summary>
        private (int, string) PobierzWybranaWersjeProgramu()
        {
            if (radioButtonSubiekt.IsChecked.Value)
            {
                return (0, "Subiekta");
            }
            else if (radioButtonRewizor.IsChecked.Value)
            {
                return (1, "Rewizora");
            }
            else if (radioButtonRachmistrz.IsChecked.Value)
            {
                return (2, "Rachmistrza");
            }
            else
            {
                return (0, "Subiekta");
            }
        }

        private void ZapiszUstawieniaUI()
        {
            try
            {
                // Writes the current form into the single-profile settings that Window_Loaded
                // restores.
                Properties.Settings.Default.serwer = serwerTextBox.Text;
                Properties.Settings.Default.autentykacja = autentykacjaCheckBox.IsChecked.Value;
                Properties.Settings.Default.sqluser = userTextBox.Text;
                Properties.Settings.Default.sqlpass = hasloTextBox.Password;
                // SelectedValue is used here, so a database name typed but not chosen from the
                // list is saved as null.
                Properties.Settings.Default.podmiot = podmiotyComboBox.SelectedValue?.ToString();
                Properties.Settings.Default.login = operatorzyComboBox.SelectedValue?.ToString();
                Properties.Settings.Default.nip = textBoxNip.Text;
                Properties.Settings.Default.klucz = textBoxKlucz.Text;

                // With no radio button checked, the stored program value is left unchanged.
                if (radioButtonSubiekt.IsChecked.Value) Properties.Settings.Default.program = 0;
                else if (radioButtonRewizor.IsChecked.Value) Properties.Settings.Default.program = 1;
                else if (radioButtonRachmistrz.IsChecked.Value) Properties.Settings.Default.program = 2;

                // Any failure while saving is ignored.
                Properties.Settings.Default.Save();
            }
            catch { }
        }

        private void anulujButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void profileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected row indexes every parallel profile list; -1 means nothing is selected,
            // for example after ladujNipy clears the rows.
            if (profileListBox.SelectedIndex > -1)
            {
                serwerTextBox.Text = this.serwery[profileListBox.SelectedIndex];
                // Authentication is stored as T or N; anything other than T unchecks integrated
                // security.
                autentykacjaCheckBox.IsChecked = this.autentykacje[profileListBox.SelectedIndex] == "T" ? true : false;
                userTextBox.Text = this.sqlusery[profileListBox.SelectedIndex];
                hasloTextBox.Password = this.sqlpassy[profileListBox.SelectedIndex];
                podmiotyComboBox.Text = this.podmioty[profileListBox.SelectedIndex];
                operatorzyComboBox.Text = this.loginy[profileListBox.SelectedIndex];
                textBoxNip.Text = this.nipy[profileListBox.SelectedIndex];
                textBoxKlucz.Text = this.klucze[profileListBox.SelectedIndex];

                // The licence is rechecked for the profile's NIP and key with a null sender, so no
                // server fetch is forced.
                buttonSprawdzLicencje_Click(null, null);
            }
        }

        private void dodajButton_Click(object sender, RoutedEventArgs e)
        {
            // Each of the eight lists gets exactly one new entry in this call, keeping index i
            // aligned across them, and each is written back as a semicolon-joined setting.
            serwery.Add(serwerTextBox.Text);
            Properties.Settings.Default.serwery = string.Join(";", this.serwery.ToArray());

            sqlusery.Add(userTextBox.Text);
            Properties.Settings.Default.sqlusery = string.Join(";", this.sqlusery.ToArray());

            sqlpassy.Add(hasloTextBox.Password);
            Properties.Settings.Default.sqlpassy = string.Join(";", this.sqlpassy.ToArray());

            podmioty.Add(podmiotyComboBox.Text);
            Properties.Settings.Default.podmioty = string.Join(";", this.podmioty.ToArray());

            loginy.Add(operatorzyComboBox.Text);
            Properties.Settings.Default.loginy = string.Join(";", this.loginy.ToArray());

            nipy.Add(textBoxNip.Text);
            Properties.Settings.Default.nipy = string.Join(";", this.nipy.ToArray());

            klucze.Add(textBoxKlucz.Text);
            Properties.Settings.Default.klucze = string.Join(";", this.klucze.ToArray());

            // Stored as T or N, the two values profileListBox_SelectionChanged reads back.
            if (autentykacjaCheckBox.IsChecked.Value)
            {
                autentykacje.Add("T");
            }
            else
            {
                autentykacje.Add("N");
            }
            Properties.Settings.Default.autentykacje = string.Join(";", this.autentykacje.ToArray());

            // One Save persists all eight settings; the list box is then rebuilt so the new
            // profile appears last.
            Properties.Settings.Default.Save();

            ladujNipy();
        }

        private void usunButton_Click(object sender, RoutedEventArgs e)
        {
            if (profileListBox.SelectedIndex > -1)
            {
                // The prompt names the profile by its NIP, the text shown in its row.
                MessageBoxResult wynik = MessageBox.Show("Czy na pewno chcesz usunąć profil " + profileListBox.SelectedItem?.ToString() + "?", "Czy usunąć?", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (wynik == MessageBoxResult.Yes)
                {
                    // SelectedIndex is read again for each list and stays the same throughout,
                    // because the list box itself changes only in ladujNipy at the end.
                    serwery.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.serwery = string.Join(";", this.serwery.ToArray());

                    sqlusery.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.sqlusery = string.Join(";", this.sqlusery.ToArray());

                    sqlpassy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.sqlpassy = string.Join(";", this.sqlpassy.ToArray());

                    podmioty.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.podmioty = string.Join(";", this.podmioty.ToArray());

                    loginy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.loginy = string.Join(";", this.loginy.ToArray());

                    nipy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.nipy = string.Join(";", this.nipy.ToArray());

                    klucze.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.klucze = string.Join(";", this.klucze.ToArray());

                    autentykacje.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.autentykacje = string.Join(";", this.autentykacje.ToArray());

                    Properties.Settings.Default.Save();

                    ladujNipy();
                }
            }
        }

        /// <summary>
        /// With integrated security the SQL login fields are not used, so they are disabled.
        /// </summary>
        private void autentykacjaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = false;
            hasloTextBox.IsEnabled = false;
        }

        private void autentykacjaCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = true;
            hasloTextBox.IsEnabled = true;
        }

        void dostosujButton_Click_ver2(object sender, RoutedEventArgs e)
        {
            // A null sender marks a call from Window_Loaded; only real clicks save the form first.
            if (sender != null)
            {
                ZapiszUstawieniaUI();
            }

            // After a launch attempt in this process, adapting is refused until a restart.
            if (this.uruchomBylKlikniety)
            {
                MessageBox.Show("Nastąpiła próba uruchomienia nexo, więc przed próbą dostosowania, należy uruchomić program ponownie.", "Uruchom ponownie", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                try
                {
                    if (UstawieniaGlobalne.IsAdministrator())
                    {
                        this.UI_ZmienStan(false);

                        // Values are read from controls here, on the UI thread, before the worker
                        // starts.
                        nipLicencji = textBoxNip.Text;
                        // The target version is the selected database's version; a connection
                        // failure throws here and reaches the catch below, which records
                        // dostosowano as false.
                        Dostosowywacz2.PorzadanaWersja = WersjaPodmiotu(podmiotyComboBox.Text);
                        // The handler is removed again when the run completes, so repeated runs in
                        // one session keep a single subscription.
                        Dostosowywacz2.OnPostepPrac += Dostosowywanie_OnPostepPrac;

                        // The worker reads the connection back from DanePolaczeniaZeStartu, so it
                        // must be set before RunWorkerAsync; here the program code passed is 3,
                        // not the radio selection.
                        DanePolaczeniaZeStartu.Ustaw(
                            serwerTextBox.Text,
                            podmiotyComboBox.Text,
                            3,
                            operatorzyComboBox.SelectedValue?.ToString(),
                            hasloOpTextBox.Password,
                            autentykacjaCheckBox.IsChecked.Value,
                            userTextBox.Text,
                            hasloTextBox.Password
                        );

                        // Returns immediately; BgDostosowywania_RunWorkerCompleted handles the
                        // result and enables the form again.
                        this.bgDostosowywania.RunWorkerAsync();
                    }
                    else
                    {
                        // Without administrator rights the choices are saved first, then
                        // ElevateApp is called.
                        System.Windows.MessageBox.Show("Do uruchomienia tej funkcji potrzebne są uprawnienia administratora systemu Windows.\n\nProgram uruchomi się teraz ponownie z żądaniem uprawnień administratora");

                        //Zapisanie danych przed ponownym uruchomieniem z uprawnieniami administratora
                        try
                        {
                            // dostosowano is recorded as true before elevation, so the next start
                            // treats the program as adapted and tests the connection on load.
                            Properties.Settings.Default.dostosowano = true;

                            try
                            {
                                Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                                labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                            }
                            catch (Exception) { }

                            Properties.Settings.Default.Save();
                        }
                        catch { }
                        UstawieniaGlobalne.ElevateApp();
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // On any failure the flag is cleared, which keeps the launch button
                        // showing the setup instructions until adapting runs again.
                        Properties.Settings.Default.dostosowano = false;

                        try
                        {
                            Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                            labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                        }
                        catch (Exception) { }

                        Properties.Settings.Default.Save();
                    }
                    catch { }

                    MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        }

        /// <summary>
        /// Runs on the worker thread using only the process name and the static connection data,
        /// never controls; exceptions are handed to the completed handler through e.Result instead
        /// of being thrown.
        /// </summary>
        void BgDostosowywania_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Dostosowywacz2.Dostosuj(Process.GetCurrentProcess().ProcessName, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword, DanePolaczeniaZeStartu.Autentykacja);
                // A non-empty error text is sent through ApiZenrilor.WyslijLog on a separate task
                // that is not awaited; errors while sending are ignored.
                if (Dostosowywacz2.BladDostosowywania != "")
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            UstawieniaGlobalne.ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nipLicencji, UstawieniaGlobalne.Pobierz_DaneDodatku().Wersja, "", "dostosowywacz", Dostosowywacz2.BladDostosowywania);
                        }
                        catch { }
                    });
                }
            }
            catch (Exception ex) { e.Result = ex; }
        }

        void BgDostosowywania_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted runs on the UI thread that started the worker, so controls are
            // updated directly; the handler is detached first.
            Dostosowywacz2.OnPostepPrac -= Dostosowywanie_OnPostepPrac;
            //Zapisanie danych po zakończeniu pracy -> funkcja nie musi się powieść, a zapis następuje niezależnie od wyniku
            try
            {
                // The flag is set to true whatever the outcome, so even a failed run allows
                // launching afterwards.
                Properties.Settings.Default.dostosowano = true;

                try
                {
                    // The saved target version is read again from the database at completion time.
                    Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                    labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                }
                catch (Exception) { }

                Properties.Settings.Default.Save();
            }
            catch { }

            try
            {
                // An exception of the adapting routine is reported as its error.
                if (e.Result is Exception bladDostosowania)
                    throw bladDostosowania;

                // Download errors are raised as an exception so they share the warning message in
                // the catch below.
                if (Dostosowywacz2.BledyPobierania != "") {
                    throw new Exception("Nie udało pobrać niektórych pakietów podmiotu nexo: " + Dostosowywacz2.BledyPobierania + "\n\nSprawdź, czy program posiada dostęp do tej ścieżki i nie jest używany przez inny proces.");
                }

                // Success is reported only when both error texts are empty.
                if (Dostosowywacz2.BladDostosowywania == "" && Dostosowywacz2.BledyPobierania == "")
                {
                    MessageBox.Show("Wygląda na to, że dostosowano poprawnie", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + Dostosowywacz2.BladDostosowywania, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + ex.Message, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The form is enabled again whatever happened above.
            UI_ZmienStan(true);
            //przeliczenie wersji ze względu na to, że proces dostosowywania trwa czas i można zmienić profil/podmiot podczas dostosowywania - wtedy ustawi się wersja źródłowa
            try
            {
                labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
            }
            // Operators are reloaded after the version read, which had detached the operator list.
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);
        }

        /// <summary>
        /// Reads the installed version as Major.Minor.Build.Revision; for example, columns 62, 3, 1
        /// and 0 give 62.3.1.0. With several rows the last one wins, and with no rows or an empty
        /// name the text stays (nie wybrano). Connection and query errors are not caught here, so
        /// each caller wraps the call.
        /// </summary>
        string WersjaPodmiotu(string podmiot)
        {
            string wersjaPodmiotu = "(nie wybrano)";
            if (podmiot != "")
            {
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        conn.Open();

                        string sql = "select VersionMajor, VersionMinor, VersionBuild, VersionRevision  from [" + podmiot.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]";
                        using (Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, conn))
                        using (Microsoft.Data.SqlClient.SqlDataAdapter dataA = new Microsoft.Data.SqlClient.SqlDataAdapter(command))
                        using (DataTable ds = new DataTable())
                        {
                            dataA.Fill(ds);
                            // Detaches the operator list as part of this read, so callers reload
                            // operators afterwards.
                            operatorzyComboBox.ItemsSource = null;
                            for (int i = 0; i < ds.Rows.Count; i++)
                            {
                                wersjaPodmiotu = ds.Rows[i]["VersionMajor"].ToString() + "." + ds.Rows[i]["VersionMinor"].ToString() + "." + ds.Rows[i]["VersionBuild"].ToString() + "." + ds.Rows[i]["VersionRevision"].ToString();
                            }
                        }
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return wersjaPodmiotu;
        }

        /// <summary>
        /// Same query and selection rules as zaladujLoginyPodmiotu; called after adapting completes
        /// and from podmiotyComboBox_SelectionChanged.
        /// </summary>
        private void ZaladujLoginyPodmiotu(string podmiot)
        {
            if (podmiot != "")
            {
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        conn.Open();

                        //zapytanie do podmiotu dla operatorów
                        string sql = "select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy]";
                        using (Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, conn))
                        using (Microsoft.Data.SqlClient.SqlDataAdapter dataA = new Microsoft.Data.SqlClient.SqlDataAdapter(command))
                        using (DataTable ds = new DataTable())
                        {
                            dataA.Fill(ds);
                            operatorzyComboBox.ItemsSource = null;
                            userzy = new List<NexoUzytkownik>();
                            for (int i = 0; i < ds.Rows.Count; i++)
                            {
                                userzy.Add(new NexoUzytkownik(ds.Rows[i]["Login"].ToString(), ds.Rows[i]["Nazwa"].ToString()));
                            }
                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";
                            if (operatorzyComboBox.Items.Count > 0)
                            {
                                operatorzyComboBox.SelectedIndex = 0;
                            }

                            var selectedUser = this.userzy.Where(u => u.Login == Properties.Settings.Default.login).FirstOrDefault();
                            if (selectedUser != null) {
                                operatorzyComboBox.SelectedItem = selectedUser;
                            }
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the buttons, boxes and selectors while adapting runs so the connection and
        /// selection cannot change mid-run; passing true enables them all again.
        /// </summary>
        private void UI_ZmienStan(bool stan)
        {
            uruchomButton.IsEnabled = stan;
            anulujButton.IsEnabled = stan;
            testButton.IsEnabled = stan;
            hasloOpTextBox.IsEnabled = stan;
            hasloTextBox.IsEnabled = stan;
            textBoxKlucz.IsEnabled = stan;
            textBoxNip.IsEnabled = stan;
            serwerTextBox.IsEnabled = stan;
            userTextBox.IsEnabled = stan;
            dodajButton.IsEnabled = stan;
            usunButton.IsEnabled = stan;
            autentykacjaCheckBox.IsEnabled = stan;
            buttonSprawdzLicencje.IsEnabled = stan;
            dostosujButton.IsEnabled = stan;
            podmiotyComboBox.IsEnabled = stan;
            operatorzyComboBox.IsEnabled = stan;
            radioButtonRachmistrz.IsEnabled = stan;
            radioButtonRewizor.IsEnabled = stan;
            radioButtonSubiekt.IsEnabled = stan;
        }

        /// <summary>
        /// The event may arrive on the worker thread running Dostosuj, so the bar is set through
        /// the dispatcher. Example: idx 3 of suma 8 gives 300 / 8 = 37 by integer division; suma 0
        /// is skipped, avoiding division by zero, and idx above suma is skipped because the result
        /// exceeds 100.
        /// </summary>
        void Dostosowywanie_OnPostepPrac(int idx, int suma, string opis = null)
        {

            if (suma > 0 && idx * 100 / suma <= 100)
            {
                Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Render,
                new Action(() => { progressBar.Value = (idx * 100 / suma); }));
            }
        }

        private async void buttonSprawdzLicencje_Click(object sender, RoutedEventArgs e)
        {
            // A real click, with a non-null sender, forces a fresh server lookup; calls from code
            // pass null and do not.
            await this.SprawdzLicencjeUI(wymusPobranieZSerwera: sender != null);
        }

        private async Task SprawdzLicencjeUI(bool wymusPobranieZSerwera)
        {
            // Labels start as checking, and the All Inclusive pair as none; SprawdzLicencje then
            // overwrites what it learns.
            labelStatusLicencji.Content = "Sprawdzanie licencji...";
            labelStatusLicencjiDo.Content = "";
            labelStatusLicencjiAllIn.Content = "Brak";
            labelStatusLicencjiDoAllIn.Content = "---";

            // The key demo, in any letter case, skips the server lookup and shows DEMO in green.
            if (textBoxKlucz.Text.ToLower() != "demo")
            {
                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkRed;

                await this.SprawdzLicencje(wymusPobranieZSerwera);
            }
            else
            {
                labelStatusLicencji.Content = "DEMO";
                labelStatusLicencjiDo.Content = "";
                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
            }

            try
            {
                // The NIP and key are saved after every check, whatever its result.
                Properties.Settings.Default.nip = textBoxNip.Text;
                Properties.Settings.Default.klucz = textBoxKlucz.Text;
                Properties.Settings.Default.Save();
            }
            catch { }
        }

        /// <summary>
        /// Looks up the licence for the NIP and key, sets demo, and fills both pairs of status
        /// labels; the All Inclusive pair is checked only after the base licence is active.
        /// </summary>
        private async Task SprawdzLicencje(bool wymusPobranieZSerwera = false)
        {
            // Starts as demo; only the fully valid branch below clears it.
            this.demo = true;

            try
            {
                // Spaces are removed before the key is sent and compared, so AB CD and ABCD are
                // the same key.
                var klucz = textBoxKlucz.Text.Replace(" ", "");
                UstawieniaGlobalne.PodanyKlucz = klucz;
                string formatDaty = "dd-MM-yyyy";
                var currentNip = textBoxNip.Text;
                // The NIP is copied first because the lambda runs off the UI thread and must not
                // read the text box.
                var lic = await Task.Run(() => UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeNexo(currentNip, UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, klucz, wymusPobranieZSerwera));

                // Decision order: an empty returned key means no such licence. A matching key is
                // checked for expiry and then for blocking. A different key is reported as wrong
                // only while the returned licence is still unexpired.
                if (lic.Klucz != null && lic.Klucz != "")
                {
                    if (lic.Klucz == klucz)
                    {
                        // Dates are compared with the DataDzis value carried by the returned
                        // licence, not with the local clock.
                        if (lic.WaznaDo >= lic.DataDzis)
                        {
                            if (!lic.Zablokowana)
                            {
                                labelStatusLicencji.Content = "Aktywna";
                                // A perpetual licence shows no end date.
                                if (lic.CzyBezterminowa)
                                {
                                    labelStatusLicencjiDo.Content = "dożywotnio";
                                }
                                else
                                {
                                    labelStatusLicencjiDo.Content = "do " + lic.WaznaDo.ToString(formatDaty);
                                }

                                demo = false;

                                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkGreen;

                                // After success on legacy, check for AllIn license
                                ApiNexoDodatki.Licencja licAllIn = null;
                                // Failures of the All Inclusive lookup are swallowed, leaving its
                                // labels at the defaults set in SprawdzLicencjeUI.
                                try {
                                    licAllIn = await Task.Run(() => UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(currentNip, wymusPobranieZSerwera));
                                } catch (Exception) { /* Ignoruj błędy pobierania AllIn */ }

                                if (licAllIn != null && !string.IsNullOrWhiteSpace(licAllIn.Klucz))
                                {
                                    // Expiry is tested before blocking, so a licence that is both
                                    // expired and blocked shows as expired.
                                    if (licAllIn.WaznaDo >= licAllIn.DataDzis && !licAllIn.Zablokowana)
                                    {
                                        labelStatusLicencjiAllIn.Content = "Aktywna";
                                        
                                        labelStatusLicencjiDoAllIn.Content = "do " + licAllIn.WaznaDo.ToString(formatDaty);
                                        
                                        labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                        labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                    }
                                    else if (licAllIn.WaznaDo < licAllIn.DataDzis)
                                    {
                                        labelStatusLicencjiAllIn.Content = "Wygasła";
                                        labelStatusLicencjiDoAllIn.Content = licAllIn.WaznaDo.ToString(formatDaty);
                                    }
                                    else if (licAllIn.Zablokowana)
                                    {
                                        // The colon is added only when a blocking reason follows
                                        // in the second label.
                                        labelStatusLicencjiAllIn.Content = (licAllIn.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana");
                                        labelStatusLicencjiDoAllIn.Content = licAllIn.ZablokowanaPowod;
                                    }
                                }
                            }
                            else
                            {
                                // The reason is shown both in the label and in its tooltip, and
                                // demo stays true.
                                labelStatusLicencji.Content = (lic.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana");
                                labelStatusLicencjiDo.Content = lic.ZablokowanaPowod;
                                this.demo = true;
                                labelStatusLicencjiDo.ToolTip = lic.ZablokowanaPowod;
                            }
                        }
                        else
                        {
                            // Expired: the end date is shown in dd-MM-yyyy form.
                            labelStatusLicencji.Content = "Wygasła";
                            labelStatusLicencjiDo.Content = lic.WaznaDo.ToString(formatDaty);
                        }
                    }
                    else if (lic.Klucz != klucz && lic.WaznaDo >= lic.DataDzis)
                    {
                        //brak takiej licencji
                        labelStatusLicencji.Content = "Błędny klucz";
                        labelStatusLicencjiDo.Content = "";
                    }
                    else
                    {
                        labelStatusLicencji.Content = "Błąd licencji";
                        labelStatusLicencjiDo.Content = "";
                    }
                }
                else
                {
                    //brak takiej licencji
                    labelStatusLicencji.Content = "Brak takiej licencji";
                    labelStatusLicencjiDo.Content = "";

                    System.Windows.MessageBox.Show("Nie odnaleziono takiej licencji.\n\nJeżeli zakupiłeś klucz, to być może wpisujesz klucz z innego dodatku." +
                        "Czyli np. klucz z importera towarów wpisywany w programie do importu dokumentu, albo klucz zakupiony dla dodatku pod Subiekta GT, a uruchamiany na dodatku dla wersji nexo."
                        , "Brak takiej licencji", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the API call, is shown as a connection failure
                // and leaves demo true.
                labelStatusLicencji.Content = "Błąd pobrania licencji";
                labelStatusLicencjiDo.Content = "";

                System.Windows.MessageBox.Show("Program nie mógł połączyć się z serwerem licencji.\n\nSprawdź połączenie z internetem.\n\nNiektóre firewalle lub antywirusy mogą blokować połączenie" +
                        " z serwerem licencji. Czasem przez zaawansowane konfiguracje sieci (np. proxy) również nie udaje się ustanowić połączenia. Należy wtedy skontaktować się z administratorem sieci lokalnej lub dostawcą internetu."
                    , "Brak połączenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                System.Windows.MessageBox.Show("Szczegóły błędu podczas pobierania licencji:\n\n" + ex.Message, "Szczegóły błędu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Null when the event carries no URI.
                string targetUri = e.Uri?.AbsoluteUri;

                // Dla hiperłącza o nazwie x:Name="hyperlinkPobierz" zawsze używamy bezpiecznego, stałego adresu z konfiguracji
                if (sender is Hyperlink hl && hl.Name == "hyperlinkPobierz")
                {
                    targetUri = UstawieniaGlobalne.LinkPobierz;
                }

                // Nothing to open: returns without marking the event handled.
                if (string.IsNullOrEmpty(targetUri))
                    return;

                // UseShellExecute lets the shell open the address in the default browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(targetUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Exit ends the whole process, including any window still open, so closing this window
            // stops the program.
            Environment.Exit(0);
        }

        private void textBoxNip_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the NIP box rechecks the licence without forcing a server fetch.
            if (e.Key == Key.Enter)
            {
                buttonSprawdzLicencje_Click(null, null);
            }
        }

        private void podmiotyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the operators using the box's Text as the database name.
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);
        }

        /// <summary>
        /// Any parse failure counts as new enough. For example, the label (nie wybrano) has no dot,
        /// so Substring gets length -1 and throws, and the method returns true.
        /// </summary>
        bool WersjaNexoNowszaNiz(decimal wersjaMinimalna)
        {
            try
            {
                decimal wersjaNexo = WyciagnijWersjeNexoZeStringa(labelWersjaWybranegoPodmiotu.Content.ToString());
                if (wersjaNexo >= wersjaMinimalna)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        decimal WyciagnijWersjeNexoZeStringa(string wersja)
        {
            int czesc1 = int.Parse(wersja.Substring(0, wersja.IndexOf(".")));
            int czesc2 = int.Parse(wersja.Substring(wersja.IndexOf("."), 2).Replace(".", ""));
            return czesc1 + Decimal.Divide(czesc2, 10);
        }

        /// <summary>
        /// Null or empty input returns an empty string; otherwise the text is Base64-decoded and
        /// read as UTF-8, and malformed input is rethrown with a message about the -enc flag.
        /// </summary>
        private string DecodeBase64(string base64EncodedData)
        {
            if (string.IsNullOrEmpty(base64EncodedData))
                return string.Empty;

            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (FormatException)
            {
                throw new Exception("Hasło przekazane z flagą -enc nie jest poprawnym formatem Base64.");
            }
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure the error is logged and the control hidden, matching what
            // InitializeWebView2Manually does with its own errors.
            if (!e.IsSuccess)
            {
                LogManager.Zaloguj($"Błąd inicjalizacji WebView2: {e.InitializationException?.Message}\nStackTrace: {e.InitializationException?.StackTrace}", false, e.InitializationException);
                try
                {
                    this.webView.Visibility = Visibility.Hidden;
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs the unattended start: reads arguments, checks both licences, reads the database
        /// version, stores connection data and shows MainWindow. Every failure is rethrown with a
        /// BŁĄD KRYTYCZNY prefix for the batch constructor to log before shutting down.
        /// </summary>
        private bool HandleBatchStartup()
        {
            // Ważne: Inicjalizujemy logowanie plikowe natychmiast po wykryciu, że to jest start wsadowy.
            // Zrobiono to tak wcześnie, jak to tylko możliwe.
            string nazwaProfilu = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-profil", "domyslny");
            // The profile name, or domyslny when -profil is missing, becomes part of the log name.
            LogManager.InicjalizujLogowanieDoPliku($"Batch_{nazwaProfilu}");
            LogManager.Zaloguj($"--- HandleBatchStartup: Rozpoczęto tryb WSADOWY ---");

            try
            {
                // Ekstrakcja parametrów połączenia
                string serwer = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-serwer", null);
                string baza = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-baza", null);
                string login = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-login", null);
                string haslo = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-haslo", null);
                // -autentykacja and -enc are flags: only their presence is checked, never their
                // value.
                bool autentykacja = _batchArgs.ContainsKey("-autentykacja");
                // Without -sqluser the SQL login defaults to sa, and without -sqlpass to an empty
                // password.
                string sqluser = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-sqluser", "sa");
                string sqlpass = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-sqlpass", "");
                bool czyHasloZakodowane = _batchArgs.ContainsKey("-enc");

                // Server, database and operator login are required; a missing or empty value stops
                // the start.
                if (string.IsNullOrEmpty(serwer) || string.IsNullOrEmpty(baza) || string.IsNullOrEmpty(login))
                    throw new Exception("Brak wymaganych parametrów wsadowych: -serwer, -baza, -login.");

                // NIP and key default to demo, which leads to the All Inclusive exception further
                // down.
                string nip = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-nip", "demo");
                string klucz = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-klucz", "demo");
                string akcja = DictionaryExtensions.GetValueOrDefault(_batchArgs, "-akcja", null);
                if (string.IsNullOrEmpty(akcja))
                    throw new Exception("Brak wymaganego parametru wsadowego: -akcja.");

                LogManager.Zaloguj($"HandleBatchStartup: Parametry: Serwer={serwer}, Baza={baza}, Login={login}, Akcja={akcja}, Profil={nazwaProfilu}");

                // Deszyfrowanie haseł
                if (czyHasloZakodowane)
                {
                    try
                    {
                        // Both passwords are decoded when -enc is present; a missing one is null
                        // and comes back as an empty string.
                        haslo = DecodeBase64(haslo);
                        sqlpass = DecodeBase64(sqlpass);
                        LogManager.Zaloguj("HandleBatchStartup: Hasła pomyślnie zdeszyfrowane (Base64).");
                    }
                    catch (Exception ex) { throw new Exception("Błąd podczas deszyfrowania haseł (Base64): " + ex.Message); }
                }

                // Weryfikacja licencji
                bool demo = true;
                // The local demo hides the field of the same name; only a matching, unexpired,
                // unblocked licence clears it, and lookup errors are written to a warning file
                // while the start continues as demo.
                if (klucz.ToLower() != "demo")
                {
                    try
                    {
                        UstawieniaGlobalne.PodanyKlucz = klucz;
                        var lic = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeNexo(nip, UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, klucz, false);
                        if (lic.Klucz == klucz && lic.WaznaDo >= lic.DataDzis && !lic.Zablokowana)
                        {
                            demo = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Nie rzucaj wyjątku, pozwól uruchomić się w trybie DEMO
                        demo = true;
                        System.IO.File.WriteAllText(System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_license_warning.log"), $"Nie udało się zweryfikować licencji w trybie wsadowym. Program uruchomi się w trybie DEMO.\nBłąd: {ex.Message}");
                    }
                }

                if (demo)
                {
                    LogManager.Zaloguj("HandleBatchStartup: Nie udało się zweryfikować licencji. Uruchamianie w trybie DEMO.", true);
                }
                else
                {
                    LogManager.Zaloguj("HandleBatchStartup: Licencja zweryfikowana pomyślnie.");
                }

                // Weryfikacja licencji All Inclusive (WYMAGANA DLA BATCH I PROFILI)
                LogManager.Zaloguj("HandleBatchStartup: Weryfikacja licencji 'All Inclusive'...");
                bool hasAllInclusive = false;
                // All Inclusive is looked up only with a valid base licence, so with the default
                // demo key hasAllInclusive stays false and the start ends in the exception below.
                if (!demo)
                {
                    try
                    {
                        var licAllIn = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(nip, false);
                        if (licAllIn != null && licAllIn.Klucz != null && licAllIn.WaznaDo >= licAllIn.DataDzis && !licAllIn.Zablokowana)
                        {
                            hasAllInclusive = true;
                            LogManager.Zaloguj("HandleBatchStartup: Potwierdzono aktywną licencję 'All In'.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Zaloguj($"HandleBatchStartup: Błąd podczas sprawdzania licencji 'All Inclusive': {ex.Message}");
                    }
                }

                // File logging is ended before the throw because the start does not continue past
                // it.
                if (!hasAllInclusive)
                {
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY: Tryb wsadowy (Batch) oraz obsługa profili wymagają aktywnej licencji 'All Inclusive'. Operacja przerwana.", false);
                    LogManager.ZakonczLogowanieDoPliku();
                    throw new Exception("Tryb wsadowy (Batch) oraz obsługa profili wymagają aktywnej licencji 'All Inclusive'.");
                }

                // Pobranie wersji nexo z bazy
                string wersjaNexoZBazy = "(nie pobrano)";
                {
                    // A connection string is built from the arguments because the form controls do
                    // not exist in batch mode; it uses the same encryption settings as
                    // PobierzDanePolaczeniaSQL.
                    var connBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder { DataSource = serwer };
                    if (autentykacja) connBuilder.IntegratedSecurity = true;
                    else { connBuilder.UserID = sqluser; connBuilder.Password = sqlpass; }
                    connBuilder.TrustServerCertificate = true;
                    connBuilder.Encrypt = true;

                    using (var conn = new Microsoft.Data.SqlClient.SqlConnection(connBuilder.ConnectionString))
                    {
                        try
                        {
                            conn.Open();
                            // Same bracket escaping as the interactive queries; only the first
                            // returned row is read, and errors are written to a warning file while
                            // the text stays (nie pobrano).
                            string sqlWersja = $"select VersionMajor, VersionMinor, VersionBuild, VersionRevision from [{baza.Replace("]", "]]")}].[InsLauncher].[InstalledProducts]";
                            using (var cmdWersja = new Microsoft.Data.SqlClient.SqlCommand(sqlWersja, conn))
                            using (var readerWersja = cmdWersja.ExecuteReader())
                            {
                                if (readerWersja.Read())
                                {
                                    wersjaNexoZBazy = $"{readerWersja["VersionMajor"]}.{readerWersja["VersionMinor"]}.{readerWersja["VersionBuild"]}.{readerWersja["VersionRevision"]}";
                                }
                            }
                        }
                        catch (Exception ex) { System.IO.File.WriteAllText(System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_version_warning.log"), $"Nie udało się pobrać wersji nexo z bazy '{baza}'.\nBłąd: {ex.Message}"); }
                    }
                }

                // UWAGA: biblioteki są budowane na nexo od MinimalnaWersjaNexo - przy starszej wersji tylko ostrzeżenie w logu
                if (System.Version.TryParse(wersjaNexoZBazy, out var wersja) && wersja.Major < MinimalnaWersjaNexo)
                {
                    // Only a warning: (nie pobrano) fails TryParse and skips the check, and an
                    // older major such as 61 is logged while the start goes on.
                    LogManager.Zaloguj($"UWAGA: Podmiot '{baza}' ma nexo w wersji {wersjaNexoZBazy}, a ten importer jest przeznaczony dla nexo od wersji {MinimalnaWersjaNexo} (budowany na bibliotekach tej wersji). Część pól może nie zadziałać - próba kontynuacji.");
                }

                // Zapisanie parametrów połączenia do zmiennych statycznych
                DanePolaczeniaZeStartu.Ustaw(serwer, baza, 0, login, haslo, autentykacja, sqluser, sqlpass);
                // Connection data was stored just above with program code 0, the code the first
                // radio button gives in interactive mode.
                LogManager.Zaloguj("HandleBatchStartup: Uruchamianie MainWindow...");

                // Uruchomienie głównego okna
                var mainWindow = new MainWindow(demo, nip, baza, wersjaNexoZBazy, nazwaProfilu, akcja);
                // Registered as the application's main window and shown without blocking, unlike
                // the modal ShowDialog used interactively.
                System.Windows.Application.Current.MainWindow = mainWindow;
                mainWindow.Show();

                return true;
            }
            catch (Exception ex)
            {
                // The message gets a fixed prefix and the original exception is kept as
                // InnerException.
                throw new Exception("BŁĄD KRYTYCZNY (HandleBatchStartup): " + ex.Message, ex);
            }
        }
    }
}
