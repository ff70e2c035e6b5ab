using System;
using InsERT.Moria.Klienci;
using InsERT.Moria.Sfera;

namespace Nexo_Import_Kontrahentow_XLS
{
    // TYMCZASOWE: sygnatury dla budowania; logika w zadaniu pola (issue 3).
    public class Wyszukiwacz
    {
        public string kluczUpdatu;
        public IPodmioty managerPodmiotow;

        public Wyszukiwacz(Uchwyt sfera)
        {
            managerPodmiotow = sfera.PodajObiektTypu<IPodmioty>();
        }

        public IPodmiot utworzPodmiot(string rodzaj) { throw new NotImplementedException(); }
        public PozycjaRaportu znajdzCeche(string pole, string wartosc, IPodmiot podmiot, bool import) { throw new NotImplementedException(); }
        public string PrzypiszOddzial(IPodmiot podmiot, DaneOddzialu dane) { throw new NotImplementedException(); }
    }
}
