// Stand-in for the maker's add-on library ApiNexoDodatki: the client of the maker's licence/API server,
// here a licence server that always refuses and whose other services are unreachable (not the real library).
using System;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Klient serwera licencji producenta. Zastępnik zawsze odmawia licencji (brak klucza, licencja wygasła),
    /// a pozostałe usługi producenta zgłaszają wyjątek, bo są w zastępniku niedostępne.
    /// Żadne ustawienie, data ani argument nie daje ważnej licencji.
    /// </summary>
    public class ApiZenrilor
    {
        public Licencja PobierzLicencjeNexo(string nip, string symbolDodatku, string klucz, bool wymusPobranie)
        {
            return Odmowa();
        }

        public Licencja PobierzLicencjeAllInNexo(string nip, bool wymusPobranie)
        {
            return Odmowa();
        }

        /// <summary>
        /// Element [0] byłby najnowszą wersją dodatku w postaci "x.y.z".
        /// </summary>
        public string[] PobierzInfoWersji(string symbolDodatku)
        {
            throw SerwerNiedostepny();
        }

        public string GetPublicIP()
        {
            throw SerwerNiedostepny();
        }

        public void WyslijLog(string symbol, string nip, string wersja, string ip, string host, string bazaLubOpis)
        {
            throw SerwerNiedostepny();
        }

        // Licencja bez klucza i wygasła: aplikacja traktuje ją jako brak licencji.
        private static Licencja Odmowa()
        {
            return new Licencja
            {
                Klucz = null,
                DataDzis = DateTime.Today,
                WaznaDo = DateTime.MinValue,
                Zablokowana = false,
                ZablokowanaPowod = "",
                CzyBezterminowa = false
            };
        }

        private static InvalidOperationException SerwerNiedostepny()
        {
            return new InvalidOperationException("Serwer producenta dodatku jest niedostępny w zastępniku.");
        }
    }
}
