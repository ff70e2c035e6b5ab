/*
 * xUnit tests for how the importer handles single cells and whole rows, checked against an entity
 * made by wyszukiwacz.utworzPodmiot. Most tests feed field-name/value pairs through the Wiersz
 * helper, which returns an empty string when every cell succeeds. They then save the entity and
 * load it again with Odczytaj. PolaTesty.Skutki is a table keyed by field name that gives a sample
 * value, a reader over the loaded Podmiot, and the expected result. The static setting
 * WyszukiwaczUstawienia.skrocNazwyCheckBox and the static Rozszerzenia.bledy are shared state, so
 * the tests that depend on them set or clear them first.
 */
using System;
using System.Globalization;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using Xunit;

namespace Nexo_Import_Kontrahentow_XLS.Tests
{
    /// <summary>
    /// The rules every field rests on, grouped.
    /// </summary>
    public class RegulyTesty : TestySfery
    {
        /// <summary>
        /// Each row is a cell that must leave the entity untouched: a bad value, an unknown lookup
        /// or an unknown field. A blank Aktywny cell is the one row that expects no message at all.
        /// StartsWith is used because the message may carry more text after the expected prefix.
        /// </summary>
        [Theory]
        [InlineData("Aktywny", "   ", "")]
        [InlineData("Aktywny", "może", "Nieprawidłowa wartość Aktywny (może). Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0.\n")]
        [InlineData("Usuń", "chyba", "Nieprawidłowa wartość Usuń (chyba).")]
        [InlineData("Maks. wartość kredytu kupieckiego", "-5", "Nieprawidłowa wartość Maks. wartość kredytu kupieckiego (-5).")]
        [InlineData("Maks. liczba dni spóźnień", "7,5", "Nieprawidłowa wartość Maks. liczba dni spóźnień (7,5).")]
        [InlineData("Relacje-Data pozyskania", "31.02.2024", "Nieprawidłowa wartość Relacje-Data pozyskania (31.02.2024).")]
        [InlineData("Dokument liczony", "mieszany", "Nieprawidłowa wartość Dokument liczony (mieszany).")]
        [InlineData("Grupa", "Nieistniejąca", "Nie znaleziono grupy (Nieistniejąca).\n")]
        [InlineData("NIPUE-Kraj", "UA", "Nie znaleziono kraju UE (UA).\n")]
        [InlineData("Zdjęcie", "/brak/zdjecia.jpg", "Nie znaleziono pliku zdjęcia (/brak/zdjecia.jpg).\n")]
        [InlineData("Przedstawiciel-Usuń", "Jan Kowalski", "Nie znaleziono przedstawiciela (Jan Kowalski).\n")]
        [InlineData("Oddział-Usuń", "FILIA", "Nie znaleziono oddziału (FILIA)")]
        [InlineData("Pole Adv - Brak", "1", "Nie znaleziono pola własnego (Brak).\n")]
        [InlineData("Nieznane", "x", "Nieznane pole Nieznane.\n")]
        public void KomorkaBezSkutku_NicNieZmieniaIPodajeKomunikat(string pole, string wartosc, string komunikat)
        {
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            PozycjaRaportu pozycja = wyszukiwacz.znajdzCeche(pole, wartosc, podmiot, true);

            Assert.StartsWith(komunikat, pozycja.wiadomosc);
            // An empty expected message must match an empty actual message exactly. Any other
            // message must end in a newline, so the messages for several cells can be joined.
            Assert.True(komunikat == "" ? pozycja.wiadomosc == "" : pozycja.wiadomosc.EndsWith("\n"));
            Assert.False(podmiot.Zmodyfikowany);
            Assert.False(pozycja.usun);
        }

        /// <summary>
        /// Each value arrives in a loose form and must be stored in a normalised one. For example,
        /// "1 000,25" (space as thousands separator, comma as decimal point) must read back as
        /// 1000.25 in invariant culture. "Nr Domu" given "1234567890AB" must keep only "123456789".
        /// </summary>
        [Theory]
        [InlineData("Aktywny", "n", "False")]
        [InlineData("Maks. wartość kredytu kupieckiego", "1 000,25", "1000.25")]
        [InlineData("Relacje-Data pozyskania", "5.3.2024 00:00:00", "2024-03-05")]
        [InlineData("Relacje-Data pozyskania", "2024-03-05", "2024-03-05")]
        [InlineData("Grupa", "  odbiorcy HURTOWI ", "Odbiorcy hurtowi")]
        [InlineData("Państwo", "cz", "Czechy")]
        [InlineData("Dokument liczony", "od netto", "OdNetto")]
        [InlineData("Nr Domu", "1234567890AB", "123456789")]
        public void WartoscRozpoznana_ZapisanaPoOdczytaniu(string pole, string wartosc, string oczekiwana)
        {
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            // The bool is true for a freshly created entity, and false for the one reloaded
            // further down.
            Assert.Equal("", Wiersz(podmiot, true, "Nazwa", "Kontrahent", pole, wartosc));
            Assert.True(podmiot.Zapisz());

            object odczyt = PolaTesty.Skutki[pole].Odczyt(Odczytaj(podmiot.Dane.Id));
            // Dates are compared as yyyy-MM-dd, so both "5.3.2024 00:00:00" and "2024-03-05"
            // match.
            Assert.Equal(oczekiwana, odczyt is DateTime data ? data.ToString("yyyy-MM-dd") : Convert.ToString(odczyt, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DlugaNazwa_SkracanaTylkoGdyWlaczonoSkracanie(bool skroc)
        {
            // The switch is static, so it is set here in both directions rather than left at
            // whatever an earlier test chose.
            WyszukiwaczUstawienia.skrocNazwyCheckBox = skroc;
            string nazwa = new string('N', 60);
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            Assert.Equal("", Wiersz(podmiot, true, "Nazwa", nazwa));

            // A 60-character name saves only when shortening is on, and then it is cut to its
            // first 50 characters.
            Assert.Equal(skroc, podmiot.Zapisz());
            if (skroc)
            {
                Assert.Equal(nazwa.Substring(0, 50), Odczytaj(podmiot.Dane.Id).NazwaSkrocona);
                return;
            }
            Assert.Equal(nazwa, podmiot.Dane.NazwaSkrocona);
            // The error buffer is cleared first, so getBledy returns only this entity's validation
            // errors.
            Rozszerzenia.bledy = null;
            Rozszerzenia.WypiszBledy(podmiot);
            Assert.Equal("Nazwa skrócona może mieć najwyżej 50 znaków.\nNa polach: Podmiot: NazwaSkrocona", Rozszerzenia.getBledy());
            // The failed save must leave nothing stored.
            Assert.Empty(wyszukiwacz.managerPodmiotow.Dane.Wszystkie());
        }

        /// <summary>
        /// The sample value goes in twice in one row. After the save, a variant that differs only
        /// in spacing or letter case goes in again. Every path must end with a single entry. A null
        /// variant means the sample value itself is reused.
        /// </summary>
        [Theory]
        [InlineData("Telefon", " 600 100 200 ")]
        [InlineData("Cecha", "vip")]
        [InlineData("Opiekun", "Anna Nowak")]
        [InlineData("Przedstawiciel-Dodaj", "jan   KOWALSKI")]
        [InlineData("Zdjęcie", null)]
        public void PowtorzonyWpis_NieJestDodawanyDrugiRaz(string pole, string powtorzony)
        {
            (string wartosc, Func<Podmiot, object> odczyt, object oczekiwane) = PolaTesty.Skutki[pole];
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            Assert.Equal("", Wiersz(podmiot, true, "Symbol", "K1", "Nazwa", "Kontrahent", pole, wartosc, pole, wartosc));
            Assert.True(podmiot.Zapisz());

            podmiot = wyszukiwacz.managerPodmiotow.Znajdz("K1");
            Assert.Equal("", Wiersz(podmiot, false, pole, powtorzony ?? wartosc));
            // The repeated value must not even mark the reloaded entity as modified.
            Assert.False(podmiot.Zmodyfikowany);
            Assert.True(podmiot.Zapisz());
            Assert.Equal(oczekiwane, odczyt(Odczytaj(podmiot.Dane.Id)));
        }

        /// <summary>
        /// A person with no Nazwa takes "Imie Nazwisko" as both names. An explicit Nazwa wins for
        /// the short name.
        /// </summary>
        [Fact]
        public void Osoba_BezNazwyMaNazwyZImieniaINazwiska()
        {
            IPodmiot osoba = wyszukiwacz.utworzPodmiot("osoba");
            Assert.Equal("", Wiersz(osoba, true, "Imie", "Jan", "Nazwisko", "Kowalski"));
            IPodmiot zNazwa = wyszukiwacz.utworzPodmiot("of");
            Assert.Equal("", Wiersz(zNazwa, true, "Nazwa", "JK Usługi", "Imie", "Jan", "Nazwisko", "Kowalski"));
            Assert.True(osoba.Zapisz());
            Assert.True(zNazwa.Zapisz());

            Podmiot zapisana = Odczytaj(osoba.Dane.Id);
            Assert.Equal("Jan Kowalski", zapisana.NazwaSkrocona);
            Assert.Equal("Jan Kowalski", zapisana.Nazwa);
            Assert.Equal("JK Usługi", Odczytaj(zNazwa.Dane.Id).NazwaSkrocona);
        }

        [Theory]
        [InlineData(" OF ", RodzajPodmiotu.Osoba)]
        [InlineData("Oddział ZUS", RodzajPodmiotu.Zus)]
        [InlineData("sklep", null)]
        public void UtworzPodmiot_RodzajWedlugNazwy(string rodzaj, RodzajPodmiotu? oczekiwany)
        {
            // A null expected kind marks a name that utworzPodmiot must reject with
            // ArgumentException.
            if (oczekiwany == null)
            {
                Assert.Throws<ArgumentException>(() => wyszukiwacz.utworzPodmiot(rodzaj));
                return;
            }
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot(rodzaj);
            Assert.Equal("", Wiersz(podmiot, true, "Nazwa", "Kontrahent"));
            Assert.True(podmiot.Zapisz());
            Assert.Equal(oczekiwany, Odczytaj(podmiot.Dane.Id).Rodzaj);
        }
    }
}
