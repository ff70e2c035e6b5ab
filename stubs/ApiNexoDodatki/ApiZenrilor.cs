// Stand-in for the maker's add-on library ApiNexoDodatki: the client of the maker's licence/API server,
// here a licence server that always refuses, a receiving service that keeps what WyslijLog sends in
// %APPDATA%\ApiNexoDodatki\zgloszenia.txt, and other services that are unreachable (not the real library).
using System;
using System.IO;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Klient serwera licencji producenta. Zastępnik zawsze odmawia licencji (brak klucza, licencja wygasła),
    /// WyslijLog dopisuje zgłoszenie do pliku w danych aplikacji użytkownika, a pozostałe usługi producenta
    /// zgłaszają wyjątek, bo są w zastępniku niedostępne.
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

        /// <summary>
        /// Okna zgłoszeń podają w "host" rodzaj zgłoszenia, a w "bazaLubOpis" jego tekst.
        /// </summary>
        public void WyslijLog(string symbol, string nip, string wersja, string ip, string host, string bazaLubOpis)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ApiNexoDodatki");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "zgloszenia.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + symbol + " | NIP " + nip + " | wersja " + wersja
                + " | IP " + ip + " | " + host + Environment.NewLine + bazaLubOpis + Environment.NewLine + "----" + Environment.NewLine);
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
