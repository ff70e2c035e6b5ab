using System;
using System.IO;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.Product;
using Xunit;

// WyszukiwaczUstawienia and Rozszerzenia.bledy are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexo_Import_Kontrahentow_XLS.Tests
{
    /// <summary>
    /// Each test gets a fresh in-memory company, joined as the workers join it; the static
    /// settings are reset after the test.
    /// </summary>
    public abstract class TestySfery : IDisposable
    {
        /// <summary>
        /// A picture file that exists for the duration of a test.
        /// </summary>
        internal static readonly string Zdjecie = Path.Combine(Path.GetTempPath(), "nexo-import-test.jpg");

        protected readonly Uchwyt sfera;
        protected readonly Wyszukiwacz wyszukiwacz;

        protected TestySfery()
        {
            sfera = new MenedzerPolaczen().Polacz(DanePolaczenia.Jawne("serwer", "Nexo_Test", true, null, null, false), ProductId.Subiekt);
            Assert.True(sfera.ZalogujOperatora("Szef", null));
            wyszukiwacz = new Wyszukiwacz(sfera);
            File.WriteAllBytes(Zdjecie, new byte[] { 0xFF, 0xD8, 0xFF });
        }

        public void Dispose()
        {
            WyszukiwaczUstawienia.skrocNazwyCheckBox = false;
            WyszukiwaczUstawienia.PolaAdv = null;
            Rozszerzenia.bledy = null;
            File.Delete(Zdjecie);
            sfera.Dispose();
        }

        /// <summary>
        /// Applies the field/value pairs of one row, column by column as the workers do, and
        /// returns the row's messages.
        /// </summary>
        protected string Wiersz(IPodmiot podmiot, bool import, params string[] polaIWartosci)
        {
            string wiadomosci = "";
            for (int i = 0; i < polaIWartosci.Length; i += 2)
                wiadomosci += wyszukiwacz.znajdzCeche(polaIWartosci[i], polaIWartosci[i + 1], podmiot, import).wiadomosc;
            return wiadomosci;
        }

        /// <summary>
        /// Imports one row as a new "Firma" and returns the contractor read back after Zapisz.
        /// </summary>
        protected Podmiot Importuj(params string[] polaIWartosci)
        {
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            Assert.Equal("", Wiersz(podmiot, true, polaIWartosci));
            Assert.True(podmiot.Zapisz());
            return Odczytaj(podmiot.Dane.Id);
        }

        protected Podmiot Odczytaj(int id)
        {
            return wyszukiwacz.managerPodmiotow.Dane.Wszystkie().SingleOrDefault(p => p.Id == id);
        }
    }
}
