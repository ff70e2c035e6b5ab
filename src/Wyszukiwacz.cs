using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Moria.Waluty;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// The field engine: writes one mapped cell of a row into one contractor.
    /// Each field name of MainWindow.GenerujListy has a handler in a name -> handler table. An
    /// empty cell changes nothing; a cell that cannot be used leaves the value as it was and
    /// gives a message ending in "\n".
    /// </summary>
    public class Wyszukiwacz
    {
        /// <summary>
        /// The field the update workers find contractors by ("Symbol", "Nazwa", "NIP" or
        /// "NIPUE"). When a found contractor is updated, that cell is not written back: it
        /// identified the contractor and can differ from the stored value only in form (NIP
        /// dashes, letter case).
        /// </summary>
        public string kluczUpdatu;
        public IPodmioty managerPodmiotow;

        /// <summary>
        /// The host's length of the short name; Zapisz refuses a longer one.
        /// </summary>
        private const int DlugoscNazwySkroconej = 50;
        private const int BezLimitu = int.MaxValue;
        internal const string PrefiksPolaAdv = "Pole Adv - ";
        private const string Lojalnosc = "Uczestnik programu lojalnościowego";
        private static readonly string[] FormatyDat = { "d.M.yyyy", "yyyy-M-d", "d.M.yyyy H:mm:ss", "yyyy-M-d H:mm:ss" };

        /// <summary>
        /// Fields written elsewhere, passed over without a message: the kind (utworzPodmiot),
        /// "Rachunek ...", "Kontakt ..." and "DodatkowyAdres..." (MainWindow.PobierzDanePriorytetowe)
        /// and "Oddział-..." but "Oddział-Usuń" (PrzypiszOddzial).
        /// </summary>
        private static readonly string[] PolaZInnychMiejsc = { "---", "Rodzaj" };
        private static readonly string[] PrefiksyZInnychMiejsc = { "Rachunek ", "Kontakt ", "DodatkowyAdres", "Oddział-" };

        private static readonly Dictionary<string, RodzajPodmiotu> RodzajePodmiotow = new Dictionary<string, RodzajPodmiotu>(StringComparer.OrdinalIgnoreCase)
        {
            { "firma", RodzajPodmiotu.Firma }, { "fi", RodzajPodmiotu.Firma },
            { "osoba", RodzajPodmiotu.Osoba }, { "of", RodzajPodmiotu.Osoba },
            { "wspólnik", RodzajPodmiotu.Wspolnik }, { "wspolnik", RodzajPodmiotu.Wspolnik }, { "ws", RodzajPodmiotu.Wspolnik },
            { "pracownik", RodzajPodmiotu.Pracownik }, { "kd", RodzajPodmiotu.Pracownik },
            { "organ podatkowy", RodzajPodmiotu.OrganPodatkowy }, { "or", RodzajPodmiotu.OrganPodatkowy },
            { "zus", RodzajPodmiotu.Zus }, { "oddział zus", RodzajPodmiotu.Zus }, { "oddzial zus", RodzajPodmiotu.Zus }, { "zu", RodzajPodmiotu.Zus },
            { "fundusz promocji", RodzajPodmiotu.FunduszPromocji }, { "fq", RodzajPodmiotu.FunduszPromocji },
            { "podmiot cesyjny", RodzajPodmiotu.PodmiotCesyjny }, { "pc", RodzajPodmiotu.PodmiotCesyjny },
            { "instytucja finansowa", RodzajPodmiotu.InstytucjaFinansowa }, { "if", RodzajPodmiotu.InstytucjaFinansowa },
            { "komornik", RodzajPodmiotu.Komornik }, { "ik", RodzajPodmiotu.Komornik },
            { "inna", RodzajPodmiotu.InnaInstytucja }, { "inna instytucja", RodzajPodmiotu.InnaInstytucja }, { "ii", RodzajPodmiotu.InnaInstytucja }
        };

        /// <summary>
        /// Kinds that are natural persons: without a "Nazwa" their names come from Imie and
        /// Nazwisko.
        /// </summary>
        private static readonly RodzajPodmiotu[] RodzajeOsob = { RodzajPodmiotu.Osoba, RodzajPodmiotu.Wspolnik, RodzajPodmiotu.Pracownik };

        /// <summary>
        /// Reads a trimmed, non-empty cell: null and the value in wynik, or the cell's message.
        /// </summary>
        private delegate string Parser<T>(string pole, string wartosc, out T wynik);

        private readonly Uchwyt sfera;
        private readonly Dictionary<string, Action<PozycjaRaportu, string, string>> pola = new Dictionary<string, Action<PozycjaRaportu, string, string>>();

        public Wyszukiwacz(Uchwyt sfera)
        {
            this.sfera = sfera;
            managerPodmiotow = sfera.PodajObiektTypu<IPodmioty>();

            // Names and identifiers.
            Tekst("Nazwa", BezLimitu, (p, v) => p.NazwaSkrocona = NazwaSkrocona(v));
            Tekst("Nazwa Pełna", 250, (p, v) => p.Nazwa = v);
            Tekst("Imie", 30, (p, v) => UstawOsobe(p, () => p.Imie = v));
            Tekst("Nazwisko", 50, (p, v) => UstawOsobe(p, () => p.Nazwisko = v));
            Tekst("Symbol", 20, (p, v) => p.Sygnatura.PelnaSygnatura = v);
            Tekst("NIP", 20, (p, v) => p.NIP = v);
            Tekst("NIPUE", 20, (p, v) => p.NIPUE = v);
            Pole("NIPUE-Kraj", Slownik<Panstwo>("kraju UE", x => x.Kod, () => Wpisy<Panstwo>().Where(x => x.CzlonekUE)), (p, v) => p.NIPUEPanstwo = v);
            Tekst("REGON", 14, (p, v) => p.REGON = v);
            Tekst("PESEL", 11, (p, v) => p.PESEL = v);
            Tekst("KRS", 10, (p, v) => p.KRS = v);
            Tekst("GLN", 13, (p, v) => p.GLN = v);

            // The main address, cut as PobierzDanePriorytetowe cuts an additional one.
            Tekst("Ulica", 64, (p, v) => p.AdresPodstawowy.Szczegoly.Ulica = v);
            Tekst("Nr Domu", 9, (p, v) => p.AdresPodstawowy.Szczegoly.NrDomu = v);
            Tekst("Nr Lokalu", 10, (p, v) => p.AdresPodstawowy.Szczegoly.NrLokalu = v);
            Tekst("Kod pocztowy", 10, (p, v) => p.AdresPodstawowy.Szczegoly.KodPocztowy = v);
            Tekst("Miejscowość", 64, (p, v) => p.AdresPodstawowy.Szczegoly.Miejscowosc = v);
            Tekst("Poczta", 64, (p, v) => p.AdresPodstawowy.Szczegoly.Poczta = v);
            Pole("Województwo", Slownik<Wojewodztwo>("województwa", null, () => sfera.PodajObiektTypu<IWojewodztwa>().Dane.Wszystkie()), (p, v) => p.AdresPodstawowy.Szczegoly.Wojewodztwo = v);
            Pole("Państwo", Slownik<Panstwo>("państwa", x => x.Kod), (p, v) => p.AdresPodstawowy.Szczegoly.Panstwo = v);

            // Flags, texts and lists.
            TakNie("Aktywny", (p, v) => p.Aktywny = v);
            Tekst("Uwagi", BezLimitu, (p, v) => p.Uwagi = v);
            Pole("Flaga", Slownik<Flaga>("flagi"), (p, v) => p.Flaga = v);
            Pole("Region", Slownik<Region>("regionu"), (p, v) => p.Region = v);
            Pole("Grupa", Slownik<GrupaPodmiotow>("grupy"), (p, v) => p.Grupa = v);
            Pole("Branża", Slownik<Branza>("branży"), (p, v) => DodajRaz(p.Branze, v));
            Pole("Cecha", Slownik<Cecha>("cechy"), (p, v) => DodajRaz(p.Cechy, v));
            Pole("Opiekun", Slownik<Pracownik>("opiekuna"), DodajOpiekuna);
            Tekst("Notatka", BezLimitu, (p, v) => p.Notatki.Add(new Notatka { Tresc = v }));

            // Consents.
            TakNie("ZgodaPrzetwarzanieDanychOsobowych", (p, v) => p.ZgodaPrzetwarzanieDanychOsobowych = v);
            TakNie("ZgodaPrzetwarzanieDanychWCelachMarketingowych", (p, v) => p.ZgodaPrzetwarzanieDanychWCelachMarketingowych = v);
            TakNie("ZgodaOtrzymywanieInforZaPomocaSrodKomElektr", (p, v) => p.ZgodaKomunikacjaElektroniczna = v);
            TakNie("ZgodaOtrzymywanieNewsletteraVendero", (p, v) => p.ZgodaNewsletterVendero = v);
            TakNie("Nie wysyłaj żadnych informacji", (p, v) => p.NieWysylajInformacji = v);

            // Contacts of the host's default kinds, as PobierzDanePriorytetowe uses them.
            IRodzajeKontaktuDaneDomyslne kontakty = sfera.PodajObiektTypu<IRodzajeKontaktu>().DaneDomyslne;
            Tekst("Telefon", 100, (p, v) => DodajKontakt(p, kontakty.Telefon, v));
            Tekst("E-mail", 100, (p, v) => DodajKontakt(p, kontakty.Email, v));
            Tekst("GG", 100, (p, v) => DodajKontakt(p, kontakty.GaduGadu, v));
            Tekst("Faks", 100, (p, v) => DodajKontakt(p, kontakty.Fax, v));
            Tekst("Skype", 100, (p, v) => DodajKontakt(p, kontakty.Skype, v));
            Tekst("Strona internetowa", 100, (p, v) => DodajKontakt(p, kontakty.StronaInternetowa, v));

            // Pictures.
            Pole<string>("Zdjęcie", CzytajPlik, (p, v) => DodajZdjecie(p, v, false));
            Pole<string>("Zdjęcie Główne", CzytajPlik, (p, v) => DodajZdjecie(p, v, true));

            // Sale terms.
            Pole("Cennik główny", Slownik<Cennik>("cennika"), (p, v) => p.CennikGlowny = v);
            Pole("Cennik dodatkowy", Slownik<Cennik>("cennika"), (p, v) => p.CennikDodatkowy = v);
            Pole("DomyslnyRabatNazwa", Slownik<Rabat>("rabatu"), (p, v) => p.DomyslnyRabat = v);
            Liczba("DomyslnyRabatProcent", (p, v) => p.DomyslnyRabatProcent = v);
            TakNie("Możliwość negocjacji ceny", (p, v) => p.NegocjacjaCeny = v);
            TakNie("Metoda kasowa", (p, v) => p.MetodaKasowa = v);
            Pole("Forma płatności", Slownik<FormaPlatnosci>("formy płatności"), (p, v) => p.FormaPlatnosci = v);
            Pole("Domyślna waluta", Slownik<Waluta>("waluty", x => x.Symbol, () => sfera.PodajObiektTypu<IWaluty>().Dane.Wszystkie().Where(x => x.Aktywna)), (p, v) => p.DomyslnaWaluta = v);
            Pole("Domyślny sposób dostawy", Slownik<SposobDostawy>("sposobu dostawy"), (p, v) => p.SposobDostawy = v);
            Pole<SposobLiczeniaDokumentu>("Dokument liczony", CzytajSposobLiczenia, (p, v) => p.DokumentLiczony = v);
            Pole("Trans. handlowa - sprzedaż", Slownik<RodzajTransakcji>("rodzaju transakcji"), (p, v) => p.TransakcjaSprzedazy = v);
            Pole("Trans. handlowa - zakup", Slownik<RodzajTransakcji>("rodzaju transakcji"), (p, v) => p.TransakcjaZakupu = v);
            TakNie("Opłata cukrowa", (p, v) => p.OplataCukrowa = v);

            // Merchant credit.
            TakNie("Kredyt Kupiecki Zezwalaj", (p, v) => p.KredytKupieckiZezwalaj = v);
            Pole("Kredyt Kupiecki Forma", Slownik<FormaPlatnosci>("formy płatności"), (p, v) => p.KredytKupieckiForma = v);
            TakNie("Kredyt Kupiecki Domyślny", (p, v) => p.KredytKupieckiDomyslny = v);
            Calkowita("Kredyt Kupiecki MaksTerminPłatności", (p, v) => p.KredytKupieckiMaksTerminPlatnosci = v);
            Calkowita("Kredyt Kupiecki TerminPlatnosciSprzedaz", (p, v) => p.KredytKupieckiTerminPlatnosciSprzedaz = v);
            Calkowita("Kredyt Kupiecki TerminPlatnosciZakup", (p, v) => p.KredytKupieckiTerminPlatnosciZakup = v);
            Liczba("Maks. wartość kredytu kupieckiego", (p, v) => p.MaksWartoscKredytu = v);
            Calkowita("Maks. liczba niespłaconych dokumentów", (p, v) => p.MaksLiczbaNiesplaconychDokumentow = v);
            Calkowita("Maks. liczba dni spóźnień", (p, v) => p.MaksLiczbaDniSpoznien = v);

            // Relations.
            Data("Relacje-Data pozyskania", (p, v) => p.DataPozyskania = v);
            Pole("Relacje-Źródło pozyskania", Slownik<ZrodloPozyskania>("źródła pozyskania"), (p, v) => p.ZrodloPozyskania = v);
            Pole("Relacje-Istotność", Slownik<Istotnosc>("istotności"), (p, v) => p.Istotnosc = v);

            // The message shown with the contractor.
            TakNie("Komunikat-Wyświetlaj", (p, v) => p.KomunikatWyswietlaj = v);
            Tekst("Komunikat-Tekst", 1000, (p, v) => p.KomunikatTekst = v);
            Pole("Komunikat-Forma", Slownik<FormaKomunikatu>("formy komunikatu"), (p, v) => p.KomunikatForma = v);
            Data("Komunikat-Wyświetlaj od", (p, v) => p.KomunikatWyswietlajOd = v);

            // Loyalty programme.
            TakNie(Lojalnosc, (p, v) => p.UczestnikProgramuLojalnosciowego = v);
            Tekst(Lojalnosc + "-Nr karty", 30, (p, v) => p.NumerKartyLojalnosciowej = v);
            Liczba(Lojalnosc + "-Punkty", (p, v) => p.PunktyLojalnosciowe = v);
            Data(Lojalnosc + "-Data wydania", (p, v) => p.DataWydaniaKarty = v);
            Data(Lojalnosc + "-Data ważności", (p, v) => p.DataWaznosciKarty = v);

            // Representatives, plain custom fields, branches and deletion.
            Tekst("Przedstawiciel-Dodaj", BezLimitu, DodajPrzedstawiciela);
            pola.Add("Przedstawiciel-Usuń", UsunPrzedstawiciela);
            for (int i = 0; i < 8; i++)
            {
                int indeks = i;
                Tekst("Pole Własne " + (indeks + 1), 100, (p, v) => p.PolaWlasne[indeks] = v);
            }
            pola.Add("Oddział-Usuń", UsunOddzial);
            pola.Add("Usuń", OznaczDoUsuniecia);
        }

        /// <summary>
        /// A new, unsaved contractor of the kind named (compared trimmed and case-insensitively,
        /// e.g. "Firma", "of", "oddział zus"); an unknown kind throws.
        /// </summary>
        public IPodmiot utworzPodmiot(string rodzaj)
        {
            if (!RodzajePodmiotow.TryGetValue((rodzaj ?? "").Trim(), out RodzajPodmiotu wybrany))
                throw new ArgumentException("Nieznany rodzaj podmiotu (" + rodzaj + ").");
            return managerPodmiotow.Utworz(wybrany);
        }

        /// <summary>
        /// Applies one cell to the contractor. import is true for a contractor being created,
        /// false for one being updated. Returns the same contractor with this cell's message
        /// ("" when fine) and usun set when the row asks for deletion.
        /// </summary>
        public PozycjaRaportu znajdzCeche(string pole, string wartosc, IPodmiot podmiot, bool import)
        {
            var pozycja = new PozycjaRaportu(podmiot);
            pole = pole ?? "";
            bool poleAdv = pole.StartsWith(PrefiksPolaAdv, StringComparison.Ordinal);
            if (!pola.TryGetValue(pole, out Action<PozycjaRaportu, string, string> obsluga) && !poleAdv)
            {
                if (!PolaZInnychMiejsc.Contains(pole) && !PrefiksyZInnychMiejsc.Any(x => pole.StartsWith(x, StringComparison.Ordinal)))
                    pozycja.wiadomosc = "Nieznane pole " + pole + ".\n";
                return pozycja;
            }
            if (string.IsNullOrWhiteSpace(wartosc) || (!import && pole == kluczUpdatu))
                return pozycja;
            if (poleAdv)
                UstawPoleAdv(pozycja, pole, wartosc.Trim());
            else
                obsluga(pozycja, pole, wartosc.Trim());
            return pozycja;
        }

        /// <summary>
        /// Adds the stored contractor named in dane.Podmiot (by symbol, else by NIP without
        /// dashes and spaces) to podmiot's branches, or takes its existing relation, and sets the
        /// relation's values that dane gives (null leaves one as it is). Returns "" or the
        /// message.
        /// </summary>
        public string PrzypiszOddzial(IPodmiot podmiot, DaneOddzialu dane)
        {
            Podmiot oddzial = ZnajdzPodmiot(managerPodmiotow.Dane.Wszystkie(), dane.Podmiot);
            if (oddzial == null)
                return "Nie znaleziono podmiotu oddziału (" + dane.Podmiot + ").\n";
            OdbiorcaPodmiotu relacja = podmiot.Dane.PodmiotyPodrzedne.FirstOrDefault(o => o.PodmiotPodrzedny == oddzial) ?? podmiot.DodajOdbiorce(oddzial);
            if (dane.IdentyfikatorWewnetrzny != null)
                relacja.IdentyfikatorWewnetrzny = dane.IdentyfikatorWewnetrzny;
            if (dane.Platnik.HasValue)
                relacja.Platnik = dane.Platnik.Value;
            if (dane.StosujCenyOddzialu.HasValue)
                relacja.StosujCenyOddzialu = dane.StosujCenyOddzialu.Value;
            if (dane.RodzajPowiazania.HasValue)
                relacja.Rodzaj = dane.RodzajPowiazania.Value;
            return "";
        }

        #region Rejestracja pól

        private void Pole<T>(string pole, Parser<T> czytaj, Action<Podmiot, T> ustaw)
        {
            pola.Add(pole, (pozycja, nazwa, wartosc) =>
            {
                string blad = czytaj(nazwa, wartosc, out T wynik);
                if (blad == null)
                    ustaw(pozycja.podmiot.Dane, wynik);
                else
                    pozycja.wiadomosc += blad;
            });
        }

        /// <summary>
        /// A text field, cut to the host's length.
        /// </summary>
        private void Tekst(string pole, int dlugosc, Action<Podmiot, string> ustaw)
        {
            Pole(pole, (string nazwa, string wartosc, out string wynik) =>
            {
                wynik = Utnij(wartosc, dlugosc);
                return null;
            }, ustaw);
        }

        private void TakNie(string pole, Action<Podmiot, bool> ustaw)
        {
            Pole<bool>(pole, CzytajTakNie, ustaw);
        }

        private void Liczba(string pole, Action<Podmiot, decimal> ustaw)
        {
            Pole<decimal>(pole, CzytajLiczbe, ustaw);
        }

        private void Calkowita(string pole, Action<Podmiot, int> ustaw)
        {
            Pole<int>(pole, CzytajCalkowita, ustaw);
        }

        private void Data(string pole, Action<Podmiot, DateTime?> ustaw)
        {
            Pole<DateTime>(pole, CzytajDate, (p, v) => ustaw(p, v));
        }

        /// <summary>
        /// Looks the cell up in a host dictionary by name (or symbol, where given), trimmed and
        /// case-insensitively; the entries come from ISlownik&lt;T&gt; unless wpisy says otherwise.
        /// co names the dictionary in the message, e.g. "Nie znaleziono grupy (X).".
        /// </summary>
        private Parser<T> Slownik<T>(string co, Func<T, string> symbol = null, Func<IEnumerable<T>> wpisy = null) where T : ElementSlownika
        {
            wpisy = wpisy ?? Wpisy<T>;
            return (string pole, string wartosc, out T wynik) =>
            {
                wynik = wpisy().FirstOrDefault(e => Rowne(e.Nazwa, wartosc) || (symbol != null && Rowne(symbol(e), wartosc)));
                return wynik == null ? "Nie znaleziono " + co + " (" + wartosc + ").\n" : null;
            };
        }

        private IEnumerable<T> Wpisy<T>() where T : ElementSlownika
        {
            return sfera.PodajObiektTypu<ISlownik<T>>().Dane.Wszystkie();
        }

        #endregion

        #region Odczyt komórek

        /// <summary>
        /// The words of MainWindow.WartoscLogiczna: tak/true/1/t and nie/false/0/n, any case.
        /// </summary>
        private static string CzytajTakNie(string pole, string wartosc, out bool wynik)
        {
            string w = wartosc.ToLowerInvariant();
            wynik = w == "tak" || w == "true" || w == "1" || w == "t";
            if (wynik || w == "nie" || w == "false" || w == "0" || w == "n")
                return null;
            return Nieprawidlowa(pole, wartosc, "Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0.");
        }

        /// <summary>
        /// A number that is not negative, with a comma or a dot as the decimal mark.
        /// </summary>
        private static string CzytajLiczbe(string pole, string wartosc, out decimal wynik)
        {
            if (decimal.TryParse(wartosc.Replace(" ", "").Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out wynik))
                return null;
            return Nieprawidlowa(pole, wartosc, "Oczekiwano liczby nieujemnej, np. 12,5.");
        }

        private static string CzytajCalkowita(string pole, string wartosc, out int wynik)
        {
            if (int.TryParse(wartosc, NumberStyles.None, CultureInfo.InvariantCulture, out wynik))
                return null;
            return Nieprawidlowa(pole, wartosc, "Oczekiwano liczby całkowitej nieujemnej.");
        }

        /// <summary>
        /// dd.MM.yyyy or yyyy-MM-dd, also with the time a spreadsheet date cell carries.
        /// </summary>
        private static string CzytajDate(string pole, string wartosc, out DateTime wynik)
        {
            if (DateTime.TryParseExact(wartosc, FormatyDat, CultureInfo.InvariantCulture, DateTimeStyles.None, out wynik))
                return null;
            return Nieprawidlowa(pole, wartosc, "Oczekiwano daty w formacie dd.mm.rrrr lub rrrr-mm-dd.");
        }

        private static string CzytajSposobLiczenia(string pole, string wartosc, out SposobLiczeniaDokumentu wynik)
        {
            string w = wartosc.ToLowerInvariant();
            wynik = w == "netto" || w == "od netto" ? SposobLiczeniaDokumentu.OdNetto : SposobLiczeniaDokumentu.OdBrutto;
            if (w == "netto" || w == "od netto" || w == "brutto" || w == "od brutto")
                return null;
            return Nieprawidlowa(pole, wartosc, "Dopuszczalne wartości, to: netto, brutto.");
        }

        private static string CzytajPlik(string pole, string wartosc, out string wynik)
        {
            wynik = wartosc;
            return File.Exists(wartosc) ? null : "Nie znaleziono pliku zdjęcia (" + wartosc + ").\n";
        }

        private static string Nieprawidlowa(string pole, string wartosc, string dopuszczalne)
        {
            return "Nieprawidłowa wartość " + pole + " (" + wartosc + "). " + dopuszczalne + "\n";
        }

        #endregion

        #region Zmiany podmiotu

        private static string NazwaSkrocona(string nazwa)
        {
            return WyszukiwaczUstawienia.skrocNazwyCheckBox ? Utnij(nazwa, DlugoscNazwySkroconej) : nazwa;
        }

        /// <summary>
        /// Sets a part of a person's name; names that were empty or made from the previous first
        /// name and surname are made again, so a "Nazwa" cell always wins.
        /// </summary>
        private static void UstawOsobe(Podmiot p, Action zmien)
        {
            string przed = (p.Imie + " " + p.Nazwisko).Trim();
            zmien();
            if (!RodzajeOsob.Contains(p.Rodzaj))
                return;
            string po = (p.Imie + " " + p.Nazwisko).Trim();
            if (string.IsNullOrEmpty(p.NazwaSkrocona) || p.NazwaSkrocona == NazwaSkrocona(przed))
                p.NazwaSkrocona = NazwaSkrocona(po);
            if (string.IsNullOrEmpty(p.Nazwa) || p.Nazwa == przed)
                p.Nazwa = Utnij(po, 250);
        }

        private static void DodajRaz<T>(ICollection<T> lista, T wpis)
        {
            if (!lista.Contains(wpis))
                lista.Add(wpis);
        }

        private static void DodajOpiekuna(Podmiot p, Pracownik pracownik)
        {
            if (!p.Opiekunowie.Any(o => o.Pracownik == pracownik))
                p.Opiekunowie.Add(new OpiekunPodmiotu { Pracownik = pracownik });
        }

        /// <summary>
        /// A contact of this kind, unless one of this kind with the same value exists (trimmed,
        /// case-insensitive, as PobierzDanePriorytetowe compares).
        /// </summary>
        private static void DodajKontakt(Podmiot p, RodzajKontaktu rodzaj, string wartosc)
        {
            if (!p.Kontakty.Any(k => k.Rodzaj == rodzaj && Rowne(k.Wartosc, wartosc)))
                p.Kontakty.Add(new Kontakt { Podmiot = p, Rodzaj = rodzaj, Wartosc = wartosc });
        }

        /// <summary>
        /// Adds the picture file once; the main one is the only picture marked Glowne.
        /// </summary>
        private static void DodajZdjecie(Podmiot p, string sciezka, bool glowne)
        {
            MediumPodmiotu zdjecie = p.MediaDokumenty.FirstOrDefault(m => Rowne(m.Sciezka, sciezka));
            if (zdjecie == null)
            {
                zdjecie = new MediumPodmiotu { Sciezka = sciezka, Nazwa = Path.GetFileName(sciezka) };
                p.MediaDokumenty.Add(zdjecie);
            }
            if (glowne)
            {
                foreach (MediumPodmiotu m in p.MediaDokumenty)
                    m.Glowne = m == zdjecie;
            }
        }

        /// <summary>
        /// "Imię Nazwisko": the first word is the first name, the rest the surname.
        /// </summary>
        private static void DodajPrzedstawiciela(Podmiot p, string imieNazwisko)
        {
            if (ZnajdzPrzedstawiciela(p, imieNazwisko) != null)
                return;
            string[] czesci = imieNazwisko.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            p.Przedstawiciele.Add(new Przedstawiciel { Imie = czesci[0], Nazwisko = czesci.Length > 1 ? czesci[1].Trim() : "" });
        }

        private static void UsunPrzedstawiciela(PozycjaRaportu pozycja, string pole, string imieNazwisko)
        {
            Przedstawiciel przedstawiciel = ZnajdzPrzedstawiciela(pozycja.podmiot.Dane, imieNazwisko);
            if (przedstawiciel == null)
                pozycja.wiadomosc += "Nie znaleziono przedstawiciela (" + imieNazwisko + ").\n";
            else
                pozycja.podmiot.Dane.Przedstawiciele.Remove(przedstawiciel);
        }

        private static Przedstawiciel ZnajdzPrzedstawiciela(Podmiot p, string imieNazwisko)
        {
            string szukany = string.Join(" ", imieNazwisko.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return p.Przedstawiciele.FirstOrDefault(x => Rowne((x.Imie + " " + x.Nazwisko).Trim(), szukany));
        }

        private static void UsunOddzial(PozycjaRaportu pozycja, string pole, string klucz)
        {
            Podmiot oddzial = ZnajdzPodmiot(pozycja.podmiot.Dane.PodmiotyPodrzedne.Select(o => o.PodmiotPodrzedny), klucz);
            if (oddzial == null)
                pozycja.wiadomosc += "Nie znaleziono oddziału (" + klucz + ") wśród oddziałów podmiotu.\n";
            else
                pozycja.podmiot.UsunOdbiorce(oddzial);
        }

        private static void OznaczDoUsuniecia(PozycjaRaportu pozycja, string pole, string wartosc)
        {
            string blad = CzytajTakNie(pole, wartosc, out bool usun);
            pozycja.wiadomosc += blad;
            pozycja.usun = blad == null && usun;
        }

        /// <summary>
        /// "Pole Adv - name": the advanced custom field of that name from
        /// WyszukiwaczUstawienia.PolaAdv, set from the cell as its type says.
        /// </summary>
        private static void UstawPoleAdv(PozycjaRaportu pozycja, string pole, string wartosc)
        {
            string nazwa = pole.Substring(PrefiksPolaAdv.Length);
            IZaawansowanePoleWlasne definicja = (WyszukiwaczUstawienia.PolaAdv ?? Enumerable.Empty<IZaawansowanePoleWlasne>()).FirstOrDefault(x => Rowne(x.Nazwa, nazwa));
            if (definicja == null)
            {
                pozycja.wiadomosc += "Nie znaleziono pola własnego (" + nazwa + ").\n";
                return;
            }
            object nowa = wartosc;
            string blad = null;
            switch (definicja.Typ)
            {
                case TypPolaWlasnego.Liczba:
                    blad = CzytajLiczbe(pole, wartosc, out decimal liczba);
                    nowa = liczba;
                    break;
                case TypPolaWlasnego.Data:
                    blad = CzytajDate(pole, wartosc, out DateTime data);
                    nowa = data;
                    break;
                case TypPolaWlasnego.TakNie:
                    blad = CzytajTakNie(pole, wartosc, out bool tak);
                    nowa = tak;
                    break;
            }
            if (blad != null)
            {
                pozycja.wiadomosc += blad;
                return;
            }
            ICollection<WartoscPolaWlasnego> wartosci = pozycja.podmiot.Dane.PolaWlasneZaawansowane;
            WartoscPolaWlasnego wpis = wartosci.FirstOrDefault(x => x.Pole == definicja);
            if (wpis == null)
            {
                wpis = new WartoscPolaWlasnego { Pole = definicja };
                wartosci.Add(wpis);
            }
            wpis.Wartosc = nowa;
        }

        #endregion

        /// <summary>
        /// The contractor whose symbol is klucz, else the one whose NIP digits are klucz without
        /// dashes and spaces.
        /// </summary>
        private static Podmiot ZnajdzPodmiot(IEnumerable<Podmiot> podmioty, string klucz)
        {
            List<Podmiot> lista = podmioty.ToList();
            string nip = (klucz ?? "").Replace("-", "").Replace(" ", "");
            return lista.FirstOrDefault(p => Rowne(p.Sygnatura.PelnaSygnatura, klucz))
                ?? (nip == "" ? null : lista.FirstOrDefault(p => p.NIPSformatowany == nip));
        }

        private static bool Rowne(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string Utnij(string tekst, int dlugosc)
        {
            return tekst.Length > dlugosc ? tekst.Substring(0, dlugosc) : tekst;
        }
    }
}
