/*
 * Defines the operation kinds, the per-row outcome statuses, and the result that joins them with a
 * contractor's symbol, name, error text and spreadsheet row.
 */
namespace Nexo_Import_Kontrahentow_XLS
{
    public enum ERodzajOperacji
    {
        Import,
        Aktualizacja,
        AktualizacjaIImport
    }

    public enum EStatusOperacji
    {
        Dodano,
        Zaimportowano,
        Zaktualizowano,
        Usunieto,
        Blad
    }

    /// <summary>
    /// The result of one row of the file, shown in the report and written to the log.
    /// </summary>
    public class WynikOperacji
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Bledy { get; set; }
        public EStatusOperacji Status { get; set; }
        /// <summary>
        /// The default is read from WyszukiwaczUstawienia when the object is created, so the
        /// parameterless constructor records the setting current at that moment.
        /// </summary>
        public ERodzajOperacji RodzajOperacji { get; set; } = WyszukiwaczUstawienia.RodzajOperacji;
        public int WierszExcela { get; set; }

        public WynikOperacji()
        {
        }

        /// <summary>
        /// The kind passed here replaces that default. Bledy stays null and WierszExcela stays 0
        /// unless set later.
        /// </summary>
        public WynikOperacji(string symbol, string nazwa, ERodzajOperacji rodzaj, EStatusOperacji status)
        {
            Symbol = symbol;
            Nazwa = nazwa;
            RodzajOperacji = rodzaj;
            Status = status;
        }
    }
}
