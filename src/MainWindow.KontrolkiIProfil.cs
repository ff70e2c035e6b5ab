/*
 * Builds the main window entirely in code. It creates a menu; a left column with profiles,
 * options, the delete-on-update choices, progress and links; and a right column with file, schema,
 * operation and auto-operation controls above a two-column mapping grid. Every control is kept in
 * a field and wired to a handler of this class, so InitializeComponent must run before any handler
 * reads those fields, which are null until then. ProfilUstawien carries the same settings as plain
 * public properties so that a profile can be written and read as XML.
 */
using InsERT.Moria.Klienci;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using DataTable = System.Data.DataTable;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps the relationship-type text read from a cell to its enum value. Lookup ignores case,
        /// and the Polish phrases appear both with and without diacritics so either spelling in a
        /// file matches.
        /// </summary>
        private static readonly Dictionary<string, RodzajPowiazaniaPodmiotu> RodzajePowiazania =
    new Dictionary<string, RodzajPowiazaniaPodmiotu>(StringComparer.OrdinalIgnoreCase)
    {
            {"inny", RodzajPowiazaniaPodmiotu.Inny},
            {"jst", RodzajPowiazaniaPodmiotu.JST},
            {"jednostka samorządu terytorialnego", RodzajPowiazaniaPodmiotu.JST},
            {"jednostka samorzadu terytorialnego", RodzajPowiazaniaPodmiotu.JST},
            {"grupa vat", RodzajPowiazaniaPodmiotu.Grupa},
            {"członek grupy vat", RodzajPowiazaniaPodmiotu.Grupa},
            {"czlonek grupy vat", RodzajPowiazaniaPodmiotu.Grupa}
    };

        /// <summary>
        /// Builds the whole window in code, and assigns kreatorWindow first because the event
        /// subscriptions below go through it.
        /// </summary>
        public void InitializeComponent()
        {
            kreatorWindow = this;
            Title = "Importer kontrahentów";
            Width = 1100;
            Height = 750;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            kreatorWindow.Closing += kreatorWindow_Closing;
            kreatorWindow.ContentRendered += kreatorWindow_ContentRendered;

            var glownyPanel = new DockPanel();

            // Menu
            var menu = new Menu();
            menuKreatorSkrotu = new MenuItem { Header = "Kreator skrótu" };
            menuKreatorSkrotu.Click += btnKreatorSkrotu_Click;
            menuPokazLogi = new MenuItem { Header = "Pokaż logi" };
            menuPokazLogi.Click += menuLogi_Click;
            menuUstawieniaWysylki = new MenuItem { Header = "Ustawienia wysyłki" };
            menuUstawieniaWysylki.Click += menuUstawieniaWysylki_Click;
            menu.Items.Add(menuKreatorSkrotu);
            menu.Items.Add(menuPokazLogi);
            menu.Items.Add(menuUstawieniaWysylki);
            DockPanel.SetDock(menu, Dock.Top);
            glownyPanel.Children.Add(menu);

            // Panel lewy
            var lewyPanel = new StackPanel { Width = 300, Margin = new Thickness(5) };

            var profilePanel = new StackPanel();
            listBoxProfile = new ListBox { Height = 100 };
            listBoxProfile.MouseDoubleClick += listBoxProfile_MouseDoubleClick;
            txtNazwaProfilu = new TextBox { Margin = new Thickness(0, 3, 0, 3) };
            btnZapiszProfil = new Button { Content = "Zapisz profil", Margin = new Thickness(0, 2, 0, 2) };
            btnZapiszProfil.Click += btnZapiszProfil_Click;
            btnZaladujProfil = new Button { Content = "Załaduj profil", Margin = new Thickness(0, 2, 0, 2) };
            btnZaladujProfil.Click += btnZaladujProfil_Click;
            btnUsunProfil = new Button { Content = "Usuń profil", Margin = new Thickness(0, 2, 0, 2) };
            btnUsunProfil.Click += btnUsunProfil_Click;
            profilePanel.Children.Add(listBoxProfile);
            profilePanel.Children.Add(txtNazwaProfilu);
            profilePanel.Children.Add(btnZapiszProfil);
            profilePanel.Children.Add(btnZaladujProfil);
            profilePanel.Children.Add(btnUsunProfil);
            lewyPanel.Children.Add(new GroupBox { Header = "Profile", Content = profilePanel });

            var opcjePanel = new StackPanel();
            skrocNazwyCheckBox = new CheckBox { Content = "Skracaj nazwy", Margin = new Thickness(0, 2, 0, 2) };
            rozpoznajCombo = new ComboBox { Margin = new Thickness(0, 2, 0, 2) };
            foreach (var pole in new[] { "Symbol", "Nazwa", "NIP", "NIPUE" })
                rozpoznajCombo.Items.Add(pole);
            aktualizujZGusCheckBox = new CheckBox { Content = "Aktualizuj dane z GUS", Margin = new Thickness(0, 2, 0, 2) };
            opcjePanel.Children.Add(skrocNazwyCheckBox);
            opcjePanel.Children.Add(new Label { Content = "Rozpoznaj kontrahenta wg:" });
            opcjePanel.Children.Add(rozpoznajCombo);
            opcjePanel.Children.Add(aktualizujZGusCheckBox);
            lewyPanel.Children.Add(new GroupBox { Header = "Opcje", Content = opcjePanel });

            var usunPanel = new StackPanel();
            usunCechyCheckBox = new CheckBox { Content = "Cechy" };
            usunBranzeCheckBox = new CheckBox { Content = "Branże" };
            usunKontaktyCheckBox = new CheckBox { Content = "Kontakty" };
            usunRachunkiCheckBox = new CheckBox { Content = "Rachunki bankowe" };
            usunOpiekunowCheckBox = new CheckBox { Content = "Opiekunów" };
            usunNotatkiCheckBox = new CheckBox { Content = "Notatki" };
            usunAdresyDodatkoweCheckBox = new CheckBox { Content = "Adresy dodatkowe" };
            usunOddzialyCheckBox = new CheckBox { Content = "Oddziały" };
            usunZdjeciaCheckBox = new CheckBox { Content = "Zdjęcia" };
            usunPanel.Children.Add(usunCechyCheckBox);
            usunPanel.Children.Add(usunBranzeCheckBox);
            usunPanel.Children.Add(usunKontaktyCheckBox);
            usunPanel.Children.Add(usunRachunkiCheckBox);
            usunPanel.Children.Add(usunOpiekunowCheckBox);
            usunPanel.Children.Add(usunNotatkiCheckBox);
            usunPanel.Children.Add(usunAdresyDodatkoweCheckBox);
            usunPanel.Children.Add(usunOddzialyCheckBox);
            usunPanel.Children.Add(usunZdjeciaCheckBox);
            expanderUstawienia = new Expander { Header = "Przy aktualizacji usuń", Content = usunPanel };
            lewyPanel.Children.Add(expanderUstawienia);

            pomyslnieLabel = new Label();
            blednieLabel = new Label();
            progressBar = new ProgressBar { Height = 20, Margin = new Thickness(0, 3, 0, 3) };
            zatrzymajButton = new Button { Content = "Zatrzymaj", Margin = new Thickness(0, 2, 0, 2) };
            zatrzymajButton.Click += zatrzymajButton_Click;
            pokazButton = new Button { Content = "Pokaż raport", Margin = new Thickness(0, 2, 0, 2) };
            pokazButton.Click += pokazButton_Click;
            lewyPanel.Children.Add(pomyslnieLabel);
            lewyPanel.Children.Add(blednieLabel);
            lewyPanel.Children.Add(progressBar);
            lewyPanel.Children.Add(zatrzymajButton);
            lewyPanel.Children.Add(pokazButton);

            var linkiTekst = new TextBlock { Margin = new Thickness(0, 5, 0, 0) };
            var hyperlinkEmail = new Hyperlink(new Run("Kontakt")) { NavigateUri = new Uri("mailto:info@vendor.example") };
            hyperlinkEmail.RequestNavigate += Email_RequestNavigate;
            var hyperlinkStrona = new Hyperlink(new Run("Strona")) { NavigateUri = new Uri("http://www.vendor.example/realizacje/programy/subiekt_nexo_import_kh_xls.html") };
            hyperlinkStrona.RequestNavigate += Hyperlink_RequestNavigate;
            linkiTekst.Inlines.Add(hyperlinkEmail);
            linkiTekst.Inlines.Add(new Run(" | "));
            linkiTekst.Inlines.Add(hyperlinkStrona);
            lewyPanel.Children.Add(linkiTekst);

            var pobierzTekst = new TextBlock();
            hyperlinkPobierz = new Hyperlink(new Run("Pobierz nową wersję")) { Name = "hyperlinkPobierz" };
            hyperlinkPobierz.RequestNavigate += Hyperlink_RequestNavigate;
            pobierzTekst.Inlines.Add(hyperlinkPobierz);
            lewyPanel.Children.Add(pobierzTekst);

            labelWersja = new TextBlock();
            lewyPanel.Children.Add(labelWersja);

            var kupTekst = new TextBlock();
            runKupText = new Run("Kup licencję");
            hyperlinkKup = new Hyperlink(runKupText) { Name = "hyperlinkKup" };
            hyperlinkKup.RequestNavigate += Hyperlink_RequestNavigate;
            kupTekst.Inlines.Add(hyperlinkKup);
            kupLabel = new Label { Content = kupTekst };
            lewyPanel.Children.Add(kupLabel);

            labelWyslijSugestie = new Label { Content = "Wyślij sugestię", Cursor = Cursors.Hand };
            labelWyslijSugestie.MouseUp += labelWyslijSugestie_MouseUp;
            labelZglosBlad = new Label { Content = "Zgłoś błąd", Cursor = Cursors.Hand };
            labelZglosBlad.MouseUp += labelZglosBlad_MouseUp;
            lewyPanel.Children.Add(labelWyslijSugestie);
            lewyPanel.Children.Add(labelZglosBlad);

            var lewyScroll = new ScrollViewer { Content = lewyPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            DockPanel.SetDock(lewyScroll, Dock.Left);
            glownyPanel.Children.Add(lewyScroll);

            // Panel prawy
            var prawyPanel = new DockPanel { Margin = new Thickness(5) };

            var plikPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            sciezkaTextBox = new TextBox { Width = 400 };
            przegladajButton = new Button { Content = "Przeglądaj...", Margin = new Thickness(3, 0, 0, 0) };
            przegladajButton.Click += przegladajButton_Click;
            wczytajButton = new Button { Content = "Wczytaj", Margin = new Thickness(3, 0, 0, 0) };
            wczytajButton.Click += wczytajButton_Click;
            arkuszeCombo = new ComboBox { Width = 150, Margin = new Thickness(3, 0, 0, 0) };
            arkuszeCombo.SelectionChanged += arkuszeCombo_SelectionChanged;
            plikPanel.Children.Add(sciezkaTextBox);
            plikPanel.Children.Add(przegladajButton);
            plikPanel.Children.Add(wczytajButton);
            plikPanel.Children.Add(arkuszeCombo);
            DockPanel.SetDock(plikPanel, Dock.Top);
            prawyPanel.Children.Add(plikPanel);

            var schematPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            zapiszSchematButton = new Button { Content = "Zapisz schemat" };
            zapiszSchematButton.Click += zapiszSchematButton_Click;
            otworzSchematButton = new Button { Content = "Otwórz schemat", Margin = new Thickness(3, 0, 0, 0) };
            otworzSchematButton.Click += otworzSchematButton_Click;
            wyczyscSchematButton = new Button { Content = "Wyczyść schemat", Margin = new Thickness(3, 0, 0, 0) };
            wyczyscSchematButton.Click += wyczyscSchematButton_Click;
            schematPanel.Children.Add(zapiszSchematButton);
            schematPanel.Children.Add(otworzSchematButton);
            schematPanel.Children.Add(wyczyscSchematButton);
            DockPanel.SetDock(schematPanel, Dock.Top);
            prawyPanel.Children.Add(schematPanel);

            var operacjePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            importButton = new Button { Content = "Importuj" };
            importButton.Click += importButton_Click;
            updateButton = new Button { Content = "Aktualizuj", Margin = new Thickness(3, 0, 0, 0) };
            updateButton.Click += updateButton_Click;
            updImpButton = new Button { Content = "Aktualizuj/importuj", Margin = new Thickness(3, 0, 0, 0) };
            updImpButton.Click += updImpButton_Click;
            operacjePanel.Children.Add(importButton);
            operacjePanel.Children.Add(updateButton);
            operacjePanel.Children.Add(updImpButton);
            DockPanel.SetDock(operacjePanel, Dock.Top);
            prawyPanel.Children.Add(operacjePanel);

            var autoPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            checkBoxAutoOperacje = new CheckBox { Content = "AutoOperacje", VerticalAlignment = VerticalAlignment.Center };
            checkBoxAutoOperacje.Checked += checkBoxAutoOperacje_Checked;
            checkBoxAutoOperacje.Unchecked += checkBoxAutoOperacje_Unchecked;
            comboBoxRodzajAutoOperacji = new ComboBox { Width = 220, Margin = new Thickness(3, 0, 0, 0) };
            comboBoxRodzajAutoOperacji.Items.Add("TYLKO IMPORT");
            comboBoxRodzajAutoOperacji.Items.Add("TYLKO AKTUALIZACJA");
            comboBoxRodzajAutoOperacji.Items.Add("AKTUALIZACJA I IMPORT");
            textBoxPowtarzajAutoCo = new TextBox { Width = 50, Margin = new Thickness(3, 0, 0, 0) };
            textBoxPowtarzajAutoCo.PreviewTextInput += NumberValidationTextBox;
            textBoxPowtarzajAutoCo.TextChanged += textBoxPowtarzajAutoCo_TextChanged;
            labelPozostaloMinut = new Label();
            autoPanel.Children.Add(checkBoxAutoOperacje);
            autoPanel.Children.Add(comboBoxRodzajAutoOperacji);
            autoPanel.Children.Add(new Label { Content = "Powtarzaj co (min):" });
            autoPanel.Children.Add(textBoxPowtarzajAutoCo);
            autoPanel.Children.Add(labelPozostaloMinut);
            DockPanel.SetDock(autoPanel, Dock.Top);
            prawyPanel.Children.Add(autoPanel);

            // Komórka kolumny "Pole": wybór pola i przycisk resetu; ToolTip niesie indeks wiersza
            var naglowekPanel = new FrameworkElementFactory(typeof(StackPanel));
            var naglowekCombo = new FrameworkElementFactory(typeof(ComboBox));
            naglowekCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("schemat.ListaPolTw"));
            naglowekCombo.SetBinding(Selector.SelectedItemProperty, new Binding("schemat.WybranePole") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            naglowekCombo.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Index"));
            naglowekCombo.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(ComboBox_SelectionChanged));
            naglowekCombo.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(ComboBox_PreviewMouseDown));
            var naglowekReset = new FrameworkElementFactory(typeof(Button));
            naglowekReset.SetValue(ContentControl.ContentProperty, "Resetuj");
            naglowekReset.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Index"));
            naglowekReset.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(dgvButtonReset_Click));
            naglowekPanel.AppendChild(naglowekCombo);
            naglowekPanel.AppendChild(naglowekReset);

            dataGridView1 = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false
            };
            dataGridView1.Columns.Add(new DataGridTextColumn { Header = "Kolumna pliku", Binding = new Binding("ColExcel"), IsReadOnly = true });
            dataGridView1.Columns.Add(new DataGridTemplateColumn { Header = "Pole", CellTemplate = new DataTemplate { VisualTree = naglowekPanel } });
            prawyPanel.Children.Add(dataGridView1);

            glownyPanel.Children.Add(prawyPanel);

            Content = glownyPanel;
        }

        // Kontrolki tworzone w InitializeComponent
        Window kreatorWindow;
        MenuItem menuKreatorSkrotu, menuPokazLogi, menuUstawieniaWysylki;
        ListBox listBoxProfile;
        /// <summary>
        /// textBoxPowtarzajAutoCo has its typed input filtered by NumberValidationTextBox on
        /// PreviewTextInput, and the label beside it gives its text as a repeat interval in
        /// minutes.
        /// </summary>
        TextBox txtNazwaProfilu, sciezkaTextBox, textBoxPowtarzajAutoCo;
        Button btnZapiszProfil, btnZaladujProfil, btnUsunProfil, zatrzymajButton, pokazButton, przegladajButton, wczytajButton,
            zapiszSchematButton, otworzSchematButton, wyczyscSchematButton, importButton, updateButton, updImpButton;
        CheckBox skrocNazwyCheckBox, aktualizujZGusCheckBox, checkBoxAutoOperacje, usunCechyCheckBox, usunBranzeCheckBox,
            usunKontaktyCheckBox, usunRachunkiCheckBox, usunOpiekunowCheckBox, usunNotatkiCheckBox, usunAdresyDodatkoweCheckBox,
            usunOddzialyCheckBox, usunZdjeciaCheckBox;
        /// <summary>
        /// comboBoxRodzajAutoOperacji lists its three entries in the same order as the members of
        /// ERodzajOperacji: import, update, then update-and-import. rozpoznajCombo always holds
        /// exactly Symbol, Nazwa, NIP and NIPUE.
        /// </summary>
        ComboBox rozpoznajCombo, arkuszeCombo, comboBoxRodzajAutoOperacji;
        Expander expanderUstawienia;
        Label pomyslnieLabel, blednieLabel, kupLabel, labelWyslijSugestie, labelZglosBlad, labelPozostaloMinut;
        ProgressBar progressBar;
        Hyperlink hyperlinkPobierz, hyperlinkKup;
        Run runKupText;
        TextBlock labelWersja;
        /// <summary>
        /// The grid generates no columns, so each row item must expose ColExcel, Index and a
        /// schemat with ListaPolTw and WybranePole for the bindings to resolve. A missing property
        /// leaves the cell empty rather than throwing, because WPF binding errors are not raised as
        /// exceptions.
        /// </summary>
        DataGrid dataGridView1;

        private static bool UI_Zaladowano = false;

        /// <summary>
        /// These counters are static, so every instance of the window shares them and they keep
        /// their values between windows. All of them start at zero.
        /// </summary>
        private static int timerAutoOperacji_Sekund = 0;
        private static int ustawionoSekund = 0;
        private static int ileWyswietlonoRazyMsgBoxZTimera = 0;
        /// <summary>
        /// Ticks every 1000 ms, so the counters above count seconds between automatic runs.
        /// </summary>
        private System.Timers.Timer timerAutoOperacji = new System.Timers.Timer(1000);

        private static bool ZapisanoSchematLokalnie = false;

        /// <summary>
        /// CsvKolumna holds the column delimiter and CsvOgranicznik the quote character.
        /// </summary>
        private static char CsvKolumna = ';';
        /// <summary>
        /// The defaults read a semicolon-separated file with double-quoted fields, UTF-8 text and a
        /// header in the first row.
        /// </summary>
        private static char CsvOgranicznik = '"';
        private static string CsvKodowanie = "UTF-8";
        private static bool CsvPierwszyHeader = true;

        /// <summary>
        /// Starts null, so any code reading it before a table is assigned must handle that case.
        /// </summary>
        private static DataTable wczytanySchematDT = null;
        /// <summary>
        /// Starts as an empty list rather than null, so it can be enumerated before any schema is
        /// built.
        /// </summary>
        private static List<DGVRow> SchematImportu = new List<DGVRow>();
    }

    /// <summary>
    /// Fixes the XML type name XmlSerializer uses for this class. XmlSerializer also needs the
    /// public parameterless constructor and the public read-write properties below.
    /// </summary>
    [XmlType("ProfilUstawien")]
    public class ProfilUstawien
    {
        public string NazwaProfilu { get; set; }
        public string SciezkaPliku { get; set; }
        public string WybranyArkusz { get; set; }
        public List<string> SchematMapowania { get; set; }

        public bool SkrocNazwy { get; set; }
        public string RozpoznajWg { get; set; }
        public bool AktualizujZGus { get; set; }

        public bool UsunCechy { get; set; }
        public bool UsunBranze { get; set; }
        public bool UsunKontakty { get; set; }
        public bool UsunRachunki { get; set; }
        public bool UsunOpiekunow { get; set; }
        public bool UsunNotatki { get; set; }
        public bool UsunAdresyDodatkowe { get; set; }
        public bool UsunOddzialy { get; set; }
        public bool UsunZdjecia { get; set; }

        public bool AutoOperacje { get; set; }
        public string RodzajAutoOperacji { get; set; }
        /// <summary>
        /// Kept as text, like the box it mirrors, so empty or non-numeric input is saved and
        /// restored unchanged. Converting it to a number is left to the reader.
        /// </summary>
        public string PowtarzajAutoCo { get; set; }

        /// <summary>
        /// Starts the mapping list empty so a profile created without a mapping never holds a null
        /// list.
        /// </summary>
        public ProfilUstawien()
        {
            SchematMapowania = new List<string>();
        }
    }
}
