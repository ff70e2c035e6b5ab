/*
 * Runs one acceptance case per field name in GenerujListy. Each case imports contractor K1,
 * applies that field's cell through znajdzCeche, and either saves K1 or deletes it when the report
 * item asks for deletion. It then reads the effect back from the stored Podmiot by id. Skutki
 * pairs each field with its input cell, a reader and the expected value. Przygotowania saves first
 * whatever a removal field needs to find. ZInnychMiejsc holds fields the engine must leave
 * untouched because other code writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using Xunit;

namespace Nexo_Import_Kontrahentow_XLS.Tests
{
    /// <summary>
    /// Acceptance: every field of MainWindow.GenerujListy has its effect on a contractor read
    /// back from the stand-in after Zapisz.
    /// </summary>
    public class PolaTesty : TestySfery
    {
        /// <summary>
        /// MainWindow.GenerujListy, copied, with the advanced custom fields of the test company.
        /// </summary>
        private static readonly string[] GenerujListy =
        {
            "Aktywny", "Nazwa", "Nazwa Pełna", "NIP", "NIPUE", "NIPUE-Kraj", "Ulica", "Nr Domu", "Nr Lokalu", "Kod pocztowy",
            "Miejscowość", "Poczta", "Województwo", "Państwo", "GLN", "Region", "Uwagi", "Grupa", "Symbol", "REGON", "PESEL", "KRS",
            "Opiekun", "ZgodaPrzetwarzanieDanychOsobowych", "ZgodaPrzetwarzanieDanychWCelachMarketingowych",
            "ZgodaOtrzymywanieInforZaPomocaSrodKomElektr", "ZgodaOtrzymywanieNewsletteraVendero", "Nie wysyłaj żadnych informacji",
            "Cennik główny", "Cennik dodatkowy", "DomyslnyRabatNazwa", "DomyslnyRabatProcent", "Możliwość negocjacji ceny",
            "Metoda kasowa", "Maks. wartość kredytu kupieckiego", "Maks. liczba niespłaconych dokumentów", "Maks. liczba dni spóźnień",
            "Flaga", "Forma płatności", "Kredyt Kupiecki Zezwalaj", "Kredyt Kupiecki Forma", "Kredyt Kupiecki Domyślny",
            "Kredyt Kupiecki MaksTerminPłatności", "Kredyt Kupiecki TerminPlatnosciSprzedaz", "Kredyt Kupiecki TerminPlatnosciZakup",
            "Cecha", "Branża", "Zdjęcie", "Zdjęcie Główne", "Usuń", "Rachunek Numer", "Rachunek Nazwa", "Rachunek Waluta",
            "Rachunek Czy Podstawowy", "Telefon", "E-mail", "GG", "Faks", "Skype", "Strona internetowa", "Kontakt Wartość",
            "Kontakt Komentarz", "Kontakt Czy Podstawowy", "Kontakt Rodzaj", "DodatkowyAdresNazwa", "DodatkowyAdresUlica",
            "DodatkowyAdresNrDomu", "DodatkowyAdresNrLokalu", "DodatkowyAdresKodPocztowy", "DodatkowyAdresMiejscowość",
            "DodatkowyAdresPoczta", "DodatkowyAdresWojewództwo", "DodatkowyAdresTypAdresu", "DodatkowyAdresPocztaCzyPodstawowy",
            "Oddział-Podmiot", "Oddział-ID wewnętrzne", "Oddział-Rodzaj powiązania", "Oddział-Płatnik", "Oddział-Stosuj ceny oddziału",
            "Oddział-Usuń", "Rodzaj", "Imie", "Nazwisko", "Relacje-Data pozyskania", "Relacje-Źródło pozyskania", "Relacje-Istotność",
            "Trans. handlowa - sprzedaż", "Trans. handlowa - zakup", "Notatka", "Dokument liczony", "Domyślna waluta",
            "Domyślny sposób dostawy", "Opłata cukrowa", "Komunikat-Wyświetlaj", "Komunikat-Tekst", "Komunikat-Forma",
            "Komunikat-Wyświetlaj od", "Uczestnik programu lojalnościowego", "Uczestnik programu lojalnościowego-Nr karty",
            "Uczestnik programu lojalnościowego-Punkty", "Uczestnik programu lojalnościowego-Data wydania",
            "Uczestnik programu lojalnościowego-Data ważności", "Przedstawiciel-Dodaj", "Przedstawiciel-Usuń", "Pole Własne 1",
            "Pole Własne 2", "Pole Własne 3", "Pole Własne 4", "Pole Własne 5", "Pole Własne 6", "Pole Własne 7", "Pole Własne 8",
            "Pole Adv - Numer umowy", "Pole Adv - Data umowy", "---"
        };

        /// <summary>
        /// Fields whose effect another part writes: the kind (utworzPodmiot), accounts, contacts
        /// and additional addresses (MainWindow.PobierzDanePriorytetowe) and the branch values
        /// (PrzypiszOddzial, see OperacjeTesty). The engine passes them over.
        /// </summary>
        private static readonly string[] ZInnychMiejsc = GenerujListy
            .Where(p => p == "---" || p == "Rodzaj" || p.StartsWith("Rachunek ") || p.StartsWith("Kontakt ") || p.StartsWith("DodatkowyAdres") || (p.StartsWith("Oddział-") && p != "Oddział-Usuń"))
            .ToArray();

        /// <summary>
        /// Per field: the cell, how the effect is read back from the stored contractor (null
        /// when it was deleted) and the expected value.
        /// </summary>
        internal static readonly Dictionary<string, (string Wartosc, Func<Podmiot, object> Odczyt, object Oczekiwane)> Skutki = new Dictionary<string, (string, Func<Podmiot, object>, object)>
        {
            // The cells also exercise normalisation. "nie" and "tak" become false and true, and
            // "1" becomes true. "12,5" (comma) and "10000.50" (dot) both parse as decimals.
            // "MAŁOPOLSKIE" must match "małopolskie", "de" must resolve to "Niemcy", and "anna
            // nowak" to employee "Anna Nowak". Dates come both as "15.03.2024" and as
            // "2024-06-01". "brutto" maps to SposobLiczeniaDokumentu.OdBrutto. For the photo
            // readers, "*" marks the main picture. "Usuń" is checked by the record being gone, and
            // "Oddział-Usuń" by zero subordinate contractors.
            ["Aktywny"] = ("nie", p => p.Aktywny, false),
            ["Nazwa"] = ("Hurtownia Nowa", p => p.NazwaSkrocona, "Hurtownia Nowa"),
            ["Nazwa Pełna"] = ("Hurtownia Nowa sp. z o.o.", p => p.Nazwa, "Hurtownia Nowa sp. z o.o."),
            ["NIP"] = ("123-456-32-18", p => p.NIPSformatowany, "1234563218"),
            ["NIPUE"] = ("DE123456789", p => p.NIPUE, "DE123456789"),
            ["NIPUE-Kraj"] = ("de", p => p.NIPUEPanstwo?.Nazwa, "Niemcy"),
            ["Ulica"] = ("Długa", p => Adres(p).Ulica, "Długa"),
            ["Nr Domu"] = ("12A", p => Adres(p).NrDomu, "12A"),
            ["Nr Lokalu"] = ("3", p => Adres(p).NrLokalu, "3"),
            ["Kod pocztowy"] = ("30-001", p => Adres(p).KodPocztowy, "30-001"),
            ["Miejscowość"] = ("Kraków", p => Adres(p).Miejscowosc, "Kraków"),
            ["Poczta"] = ("Kraków 1", p => Adres(p).Poczta, "Kraków 1"),
            ["Województwo"] = ("MAŁOPOLSKIE", p => Adres(p).Wojewodztwo?.Nazwa, "małopolskie"),
            ["Państwo"] = ("Czechy", p => Adres(p).Panstwo?.Nazwa, "Czechy"),
            ["GLN"] = ("5901234123457", p => p.GLN, "5901234123457"),
            ["Region"] = ("Południe", p => p.Region?.Nazwa, "Południe"),
            ["Uwagi"] = ("Stały odbiorca", p => p.Uwagi, "Stały odbiorca"),
            ["Grupa"] = ("Odbiorcy hurtowi", p => p.Grupa?.Nazwa, "Odbiorcy hurtowi"),
            ["Symbol"] = ("HN-1", p => p.Sygnatura.PelnaSygnatura, "HN-1"),
            ["REGON"] = ("123456785", p => p.REGON, "123456785"),
            ["PESEL"] = ("44051401458", p => p.PESEL, "44051401458"),
            ["KRS"] = ("0000123456", p => p.KRS, "0000123456"),
            ["Opiekun"] = ("anna nowak", p => Nazwy(p.Opiekunowie, o => o.Pracownik.Nazwa), "Anna Nowak"),
            ["ZgodaPrzetwarzanieDanychOsobowych"] = ("tak", p => p.ZgodaPrzetwarzanieDanychOsobowych, true),
            ["ZgodaPrzetwarzanieDanychWCelachMarketingowych"] = ("tak", p => p.ZgodaPrzetwarzanieDanychWCelachMarketingowych, true),
            ["ZgodaOtrzymywanieInforZaPomocaSrodKomElektr"] = ("tak", p => p.ZgodaKomunikacjaElektroniczna, true),
            ["ZgodaOtrzymywanieNewsletteraVendero"] = ("tak", p => p.ZgodaNewsletterVendero, true),
            ["Nie wysyłaj żadnych informacji"] = ("tak", p => p.NieWysylajInformacji, true),
            ["Cennik główny"] = ("Hurtowy", p => p.CennikGlowny?.Nazwa, "Hurtowy"),
            ["Cennik dodatkowy"] = ("Detaliczny", p => p.CennikDodatkowy?.Nazwa, "Detaliczny"),
            ["DomyslnyRabatNazwa"] = ("Rabat hurtowy", p => p.DomyslnyRabat?.Nazwa, "Rabat hurtowy"),
            ["DomyslnyRabatProcent"] = ("12,5", p => p.DomyslnyRabatProcent, 12.5m),
            ["Możliwość negocjacji ceny"] = ("tak", p => p.NegocjacjaCeny, true),
            ["Metoda kasowa"] = ("tak", p => p.MetodaKasowa, true),
            ["Maks. wartość kredytu kupieckiego"] = ("10000.50", p => p.MaksWartoscKredytu, 10000.50m),
            ["Maks. liczba niespłaconych dokumentów"] = ("3", p => p.MaksLiczbaNiesplaconychDokumentow, 3),
            ["Maks. liczba dni spóźnień"] = ("14", p => p.MaksLiczbaDniSpoznien, 14),
            ["Flaga"] = ("Zielona", p => p.Flaga?.Nazwa, "Zielona"),
            ["Forma płatności"] = ("Przelew", p => p.FormaPlatnosci?.Nazwa, "Przelew"),
            ["Kredyt Kupiecki Zezwalaj"] = ("tak", p => p.KredytKupieckiZezwalaj, true),
            ["Kredyt Kupiecki Forma"] = ("Kredyt kupiecki", p => p.KredytKupieckiForma?.Nazwa, "Kredyt kupiecki"),
            ["Kredyt Kupiecki Domyślny"] = ("1", p => p.KredytKupieckiDomyslny, true),
            ["Kredyt Kupiecki MaksTerminPłatności"] = ("60", p => p.KredytKupieckiMaksTerminPlatnosci, 60),
            ["Kredyt Kupiecki TerminPlatnosciSprzedaz"] = ("30", p => p.KredytKupieckiTerminPlatnosciSprzedaz, 30),
            ["Kredyt Kupiecki TerminPlatnosciZakup"] = ("21", p => p.KredytKupieckiTerminPlatnosciZakup, 21),
            ["Cecha"] = ("VIP", p => Nazwy(p.Cechy, c => c.Nazwa), "VIP"),
            ["Branża"] = ("Handel", p => Nazwy(p.Branze, b => b.Nazwa), "Handel"),
            ["Zdjęcie"] = (Zdjecie, p => Nazwy(p.MediaDokumenty, m => m.Nazwa + (m.Glowne ? "*" : "")), "nexo-import-test.jpg"),
            ["Zdjęcie Główne"] = (Zdjecie, p => Nazwy(p.MediaDokumenty, m => m.Nazwa + (m.Glowne ? "*" : "")), "nexo-import-test.jpg*"),
            ["Usuń"] = ("tak", p => p == null, true),
            ["Telefon"] = ("600 100 200", p => Kontakt(p, "Telefon"), "600 100 200"),
            ["E-mail"] = ("biuro@hurtownia.pl", p => Kontakt(p, "E-mail"), "biuro@hurtownia.pl"),
            ["GG"] = ("123456", p => Kontakt(p, "GG"), "123456"),
            ["Faks"] = ("12 345 67 89", p => Kontakt(p, "Fax"), "12 345 67 89"),
            ["Skype"] = ("hurtownia.nowa", p => Kontakt(p, "Skype"), "hurtownia.nowa"),
            ["Strona internetowa"] = ("www.hurtownia.pl", p => Kontakt(p, "Strona internetowa"), "www.hurtownia.pl"),
            ["Oddział-Usuń"] = ("FILIA", p => p.PodmiotyPodrzedne.Count, 0),
            ["Imie"] = ("Jan", p => p.Imie, "Jan"),
            ["Nazwisko"] = ("Kowalski", p => p.Nazwisko, "Kowalski"),
            ["Relacje-Data pozyskania"] = ("15.03.2024", p => p.DataPozyskania, new DateTime(2024, 3, 15)),
            ["Relacje-Źródło pozyskania"] = ("Targi", p => p.ZrodloPozyskania?.Nazwa, "Targi"),
            ["Relacje-Istotność"] = ("Wysoka", p => p.Istotnosc?.Nazwa, "Wysoka"),
            ["Trans. handlowa - sprzedaż"] = ("Eksport towarów", p => p.TransakcjaSprzedazy?.Nazwa, "Eksport towarów"),
            ["Trans. handlowa - zakup"] = ("Import towarów", p => p.TransakcjaZakupu?.Nazwa, "Import towarów"),
            ["Notatka"] = ("Zadzwonić w poniedziałek", p => Nazwy(p.Notatki, n => n.Tresc), "Zadzwonić w poniedziałek"),
            ["Dokument liczony"] = ("brutto", p => p.DokumentLiczony, SposobLiczeniaDokumentu.OdBrutto),
            ["Domyślna waluta"] = ("EUR", p => p.DomyslnaWaluta?.Symbol, "EUR"),
            ["Domyślny sposób dostawy"] = ("Kurier", p => p.SposobDostawy?.Nazwa, "Kurier"),
            ["Opłata cukrowa"] = ("tak", p => p.OplataCukrowa, true),
            ["Komunikat-Wyświetlaj"] = ("tak", p => p.KomunikatWyswietlaj, true),
            ["Komunikat-Tekst"] = ("Płaci tylko gotówką", p => p.KomunikatTekst, "Płaci tylko gotówką"),
            ["Komunikat-Forma"] = ("Ostrzeżenie", p => p.KomunikatForma?.Nazwa, "Ostrzeżenie"),
            ["Komunikat-Wyświetlaj od"] = ("2024-06-01", p => p.KomunikatWyswietlajOd, new DateTime(2024, 6, 1)),
            ["Uczestnik programu lojalnościowego"] = ("tak", p => p.UczestnikProgramuLojalnosciowego, true),
            ["Uczestnik programu lojalnościowego-Nr karty"] = ("K-000123", p => p.NumerKartyLojalnosciowej, "K-000123"),
            ["Uczestnik programu lojalnościowego-Punkty"] = ("250", p => p.PunktyLojalnosciowe, 250m),
            ["Uczestnik programu lojalnościowego-Data wydania"] = ("01.02.2024", p => p.DataWydaniaKarty, new DateTime(2024, 2, 1)),
            ["Uczestnik programu lojalnościowego-Data ważności"] = ("2026-01-31", p => p.DataWaznosciKarty, new DateTime(2026, 1, 31)),
            ["Przedstawiciel-Dodaj"] = ("Jan Kowalski", p => Nazwy(p.Przedstawiciele, x => x.Imie + "|" + x.Nazwisko), "Jan|Kowalski"),
            ["Przedstawiciel-Usuń"] = ("jan  kowalski", p => Nazwy(p.Przedstawiciele, x => x.Imie + "|" + x.Nazwisko), ""),
            ["Pole Własne 1"] = ("Wartość 1", p => p.PolaWlasne[0], "Wartość 1"),
            ["Pole Własne 2"] = ("Wartość 2", p => p.PolaWlasne[1], "Wartość 2"),
            ["Pole Własne 3"] = ("Wartość 3", p => p.PolaWlasne[2], "Wartość 3"),
            ["Pole Własne 4"] = ("Wartość 4", p => p.PolaWlasne[3], "Wartość 4"),
            ["Pole Własne 5"] = ("Wartość 5", p => p.PolaWlasne[4], "Wartość 5"),
            ["Pole Własne 6"] = ("Wartość 6", p => p.PolaWlasne[5], "Wartość 6"),
            ["Pole Własne 7"] = ("Wartość 7", p => p.PolaWlasne[6], "Wartość 7"),
            ["Pole Własne 8"] = ("Wartość 8", p => p.PolaWlasne[7], "Wartość 8"),
            ["Pole Adv - Numer umowy"] = ("UM/2024/7", p => PoleAdv(p, "Numer umowy"), "UM/2024/7"),
            ["Pole Adv - Data umowy"] = ("15.03.2024", p => PoleAdv(p, "Data umowy"), new DateTime(2024, 3, 15))
        };

        /// <summary>
        /// What a field that removes something needs first, saved: a representative, a branch.
        /// </summary>
        private static readonly Dictionary<string, Action<Wyszukiwacz, IPodmiot>> Przygotowania = new Dictionary<string, Action<Wyszukiwacz, IPodmiot>>
        {
            ["Przedstawiciel-Usuń"] = (w, p) => w.znajdzCeche("Przedstawiciel-Dodaj", "Jan Kowalski", p, false),
            ["Oddział-Usuń"] = (w, p) =>
            {
                // The branch needs its own saved contractor with symbol FILIA, the value the
                // "Oddział-Usuń" cell later names. The new entity gets true, while K1, an existing
                // one, gets false.
                IPodmiot filia = w.utworzPodmiot("Firma");
                w.znajdzCeche("Symbol", "FILIA", filia, true);
                w.znajdzCeche("Nazwa", "Filia", filia, true);
                Assert.True(filia.Zapisz());
                // Linking must return an empty message. The caller then saves K1, so the relation
                // is stored before the removal cell runs.
                Assert.Equal("", w.PrzypiszOddzial(p, new DaneOddzialu { Podmiot = "FILIA" }));
            }
        };

        /// <summary>
        /// Yields one argument row per field, so each field is a separate theory case and a failure
        /// names its field.
        /// </summary>
        public static IEnumerable<object[]> WszystkiePola()
        {
            return GenerujListy.Select(p => new object[] { p });
        }

        [Theory]
        [MemberData(nameof(WszystkiePola))]
        public void KazdePoleGenerujListyMaSkutekPoZapisie(string pole)
        {
            // The company's advanced custom fields, read as GenerujListy reads them.
            sfera.Firma.ZdefiniujPoleWlasne("Numer umowy", TypPolaWlasnego.Tekst);
            // One text and one date definition, filled by "UM/2024/7" and by "15.03.2024"; the
            // date reads back as a DateTime.
            sfera.Firma.ZdefiniujPoleWlasne("Data umowy", TypPolaWlasnego.Data);
            // The fetched definitions go through the out parameter into the static
            // WyszukiwaczUstawienia.PolaAdv, which every case overwrites. The assertion stops the
            // case if they cannot be fetched.
            Assert.True(sfera.PodajObiektTypu<IZaawansowanePolaWlasne>().SprobujPobracZaawansowanePolaWlasne<Podmiot>(out WyszukiwaczUstawienia.PolaAdv));

            // Every case starts from a saved K1 and keeps its id, so the effect is judged on the
            // stored record, not on the in-memory entity.
            int id = Importuj("Symbol", "K1", "Nazwa", "Kontrahent").Id;
            IPodmiot podmiot = wyszukiwacz.managerPodmiotow.Znajdz("K1");
            // Fields written elsewhere get the arbitrary value "1". The engine must return no
            // message and leave the entity unmodified, and the case ends without saving.
            if (ZInnychMiejsc.Contains(pole))
            {
                Assert.Equal("", wyszukiwacz.znajdzCeche(pole, "1", podmiot, false).wiadomosc);
                Assert.False(podmiot.Zmodyfikowany);
                return;
            }
            // A field with no Skutki entry fails here with its name in the message. Every field
            // added to GenerujListy therefore needs either an entry here or a place in
            // ZInnychMiejsc.
            Assert.True(Skutki.ContainsKey(pole), "Brak skutku pola " + pole);
            // Preparation is saved before the tested cell, so the removal acts on stored data. For
            // "Przedstawiciel-Usuń", "Jan Kowalski" exists as a representative first, and the cell
            // "jan  kowalski" must still match him despite the case and the double space.
            if (Przygotowania.TryGetValue(pole, out Action<Wyszukiwacz, IPodmiot> przygotuj))
            {
                przygotuj(wyszukiwacz, podmiot);
                Assert.True(podmiot.Zapisz());
            }

            PozycjaRaportu pozycja = wyszukiwacz.znajdzCeche(pole, Skutki[pole].Wartosc, podmiot, false);
            Assert.Equal("", pozycja.wiadomosc);
            // A report item marked usun means the cell asked for deletion. Pending changes are
            // dropped with WycofajZmiany before Usun. The "Usuń" reader then gets null from
            // Odczytaj and checks p == null.
            if (pozycja.usun)
            {
                podmiot.WycofajZmiany();
                Assert.True(podmiot.Usun());
            }
            else
            {
                // Every other field has to survive a normal save for its effect to be read back.
                Assert.True(podmiot.Zapisz());
            }
            // Equal compares the boxed values, so each expected value's type must match its
            // reader's. That means 12.5m and 250m for decimals, 3 and 60 as ints, DateTime for
            // dates, and the enum for "Dokument liczony"; an int 250 would not equal a decimal
            // 250.
            Assert.Equal(Skutki[pole].Oczekiwane, Skutki[pole].Odczyt(Odczytaj(id)));
        }

        private static AdresSzczegoly Adres(Podmiot p)
        {
            // The address-field readers all go through the primary address details.
            return p.AdresPodstawowy.Szczegoly;
        }

        private static string Nazwy<T>(IEnumerable<T> lista, Func<T, string> nazwa)
        {
            // Joins with commas, so an empty collection reads as "" (expected after
            // "Przedstawiciel-Usuń") and a single item as itself, e.g. "Jan|Kowalski".
            return string.Join(",", lista.Select(nazwa));
        }

        private static string Kontakt(Podmiot p, string rodzaj)
        {
            // Filters contacts by the kind's name. The "Faks" cell is therefore looked up under
            // kind "Fax", and two contacts of one kind would read as a comma list.
            return Nazwy(p.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzaj), k => k.Wartosc);
        }

        private static object PoleAdv(Podmiot p, string nazwa)
        {
            // Single fails unless exactly one value exists for the named advanced field. Wartosc
            // comes back as object: a string for "Numer umowy" and a DateTime for "Data umowy".
            return p.PolaWlasneZaawansowane.Single(w => w.Pole.Nazwa == nazwa).Wartosc;
        }
    }
}
