// Replacement for the maker's GUS company-register client GusGetterClient: the company data returned by
// Executor.GetByNIP (own code, not the real library).
namespace GusGetterClient
{
    /// <summary>
    /// Dane podmiotu z rejestru GUS.
    /// </summary>
    public class DanePodmiotu
    {
        public string Nazwa { get; set; }

        public string Ulica { get; set; }

        public string NrNieruchomosci { get; set; }

        public string NrLokalu { get; set; }

        public string KodPocztowy { get; set; }

        public string Miejscowosc { get; set; }

        public string MiejscowoscPoczty { get; set; }

        public string Wojewodztwo { get; set; }
    }
}
