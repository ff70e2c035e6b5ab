using InsERT.Moria.Klienci;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// What Wyszukiwacz returns for one cell: the contractor, the cell's message ("" when fine)
    /// and whether the row asks for the contractor to be deleted.
    /// </summary>
    public class PozycjaRaportu
    {
        public IPodmiot podmiot;
        public string wiadomosc = "";
        public bool usun;

        public PozycjaRaportu(IPodmiot podmiot)
        {
            this.podmiot = podmiot;
        }
    }
}
