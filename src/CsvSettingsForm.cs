namespace Nexo_Import_Kontrahentow_XLS
{
    // TYMCZASOWE: sygnatury dla budowania (issue 5).
    public class CsvSettingsForm : System.Windows.Forms.Form
    {
        public string encode = "UTF-8";
        public char column = ';';
        public char text = '"';
        public CsvSettingsForm(MainWindow owner, string path) { }
    }
}
