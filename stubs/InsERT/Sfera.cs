// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): connecting to a company and
// signing an operator in. The host program and its SQL database are not rebuilt: every
// connection opens a fresh in-memory company holding what a new nexo company holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Waluty;
using InsERT.Mox.Product;
using Microsoft.Data.SqlClient;

// Tests may define data a real company could hold (e.g. advanced custom fields), never bypass a rule.
[assembly: InternalsVisibleTo("Nexo_Import_Kontrahentow_XLS.Tests")]

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        internal string Serwer { get; private set; }
        internal string Baza { get; private set; }
        internal bool AutentykacjaWindows { get; private set; }
        internal string Uzytkownik { get; private set; }
        internal string Haslo { get; private set; }

        /// <summary>
        /// The importer always passes false as the last argument; its meaning is not visible from
        /// the importer, so the stand-in ignores it.
        /// </summary>
        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindowsDoSerwera, string uzytkownikSerwera, string hasloUzytkownikaSerwera, bool flaga)
        {
            return new DanePolaczenia
            {
                Serwer = serwer,
                Baza = baza,
                AutentykacjaWindows = autentykacjaWindowsDoSerwera,
                Uzytkownik = uzytkownikSerwera,
                Haslo = hasloUzytkownikaSerwera
            };
        }
    }

    public class MenedzerPolaczen
    {
        /// <summary>
        /// The stand-in's company is the same for every product, so produkt is not used.
        /// </summary>
        public Uchwyt Polacz(DanePolaczenia dane, ProductId produkt)
        {
            if (dane == null)
                throw new ArgumentNullException(nameof(dane));
            return new Uchwyt(dane, new Firma());
        }
    }

    /// <summary>
    /// A connection to one company, with the operator signed in on it.
    /// </summary>
    public class Uchwyt : IDisposable
    {
        private readonly DanePolaczenia dane;
        internal Firma Firma { get; }

        private static readonly Dictionary<Type, Func<Uchwyt, object>> obiekty = new Dictionary<Type, Func<Uchwyt, object>>
        {
            [typeof(IPodmioty)] = u => new Podmioty(u.Firma),
            [typeof(IRodzajeKontaktu)] = u => new RodzajeKontaktu(u.Firma),
            [typeof(ITypyAdresu)] = u => new TypyAdresu(u.Firma),
            [typeof(IWaluty)] = u => new Waluty.Waluty(u.Firma),
            [typeof(IWojewodztwa)] = u => new Wojewodztwa(u.Firma),
            [typeof(IZaawansowanePolaWlasne)] = u => new ZaawansowanePolaWlasne(u.Firma),
            [typeof(ISlownik<Panstwo>)] = u => new Slownik<Panstwo>(u.Firma),
            [typeof(ISlownik<GrupaPodmiotow>)] = u => new Slownik<GrupaPodmiotow>(u.Firma),
            [typeof(ISlownik<Region>)] = u => new Slownik<Region>(u.Firma),
            [typeof(ISlownik<Flaga>)] = u => new Slownik<Flaga>(u.Firma),
            [typeof(ISlownik<Cecha>)] = u => new Slownik<Cecha>(u.Firma),
            [typeof(ISlownik<Branza>)] = u => new Slownik<Branza>(u.Firma),
            [typeof(ISlownik<Pracownik>)] = u => new Slownik<Pracownik>(u.Firma),
            [typeof(ISlownik<Cennik>)] = u => new Slownik<Cennik>(u.Firma),
            [typeof(ISlownik<Rabat>)] = u => new Slownik<Rabat>(u.Firma),
            [typeof(ISlownik<FormaPlatnosci>)] = u => new Slownik<FormaPlatnosci>(u.Firma),
            [typeof(ISlownik<SposobDostawy>)] = u => new Slownik<SposobDostawy>(u.Firma),
            [typeof(ISlownik<RodzajTransakcji>)] = u => new Slownik<RodzajTransakcji>(u.Firma),
            [typeof(ISlownik<ZrodloPozyskania>)] = u => new Slownik<ZrodloPozyskania>(u.Firma),
            [typeof(ISlownik<Istotnosc>)] = u => new Slownik<Istotnosc>(u.Firma),
            [typeof(ISlownik<FormaKomunikatu>)] = u => new Slownik<FormaKomunikatu>(u.Firma),
        };

        internal Uchwyt(DanePolaczenia dane, Firma firma)
        {
            this.dane = dane;
            Firma = firma;
        }

        public T PodajObiektTypu<T>()
        {
            // A type missing from this table throws NotSupportedException in this stub, while the
            // real Sfera handle serves a much wider set of manager types.
            if (!obiekty.TryGetValue(typeof(T), out Func<Uchwyt, object> utworz))
                throw new NotSupportedException("Zastępnik Sfery nie udostępnia obiektu typu " + typeof(T).Name + ".");
            return (T)utworz(this);
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return Firma.Operatorzy.Any(o => o.Login == login && o.Haslo == (haslo ?? ""));
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return SprawdzHaslo(login, haslo);
        }

        /// <summary>
        /// An unopened connection to the company's SQL database.
        /// </summary>
        public SqlConnection PodajPolaczenie()
        {
            var sb = new SqlConnectionStringBuilder
            {
                DataSource = dane.Serwer,
                InitialCatalog = dane.Baza,
                IntegratedSecurity = dane.AutentykacjaWindows,
                TrustServerCertificate = true,
                Encrypt = true
            };
            if (!dane.AutentykacjaWindows)
            {
                sb.UserID = dane.Uzytkownik ?? "";
                sb.Password = dane.Haslo ?? "";
            }
            return new SqlConnection(sb.ConnectionString);
        }

        /// <summary>
        /// The in-memory company holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class Operator
    {
        public string Login { get; set; }
        public string Haslo { get; set; }
        public string Nazwa { get; set; }
    }

    /// <summary>
    /// The in-memory company: its contractors, operators and host dictionaries as a newly
    /// created nexo company has them.
    /// </summary>
    internal class Firma
    {
        private int ostatnieId;

        public List<Operator> Operatorzy { get; } = new List<Operator>
        {
            new Operator { Login = "Szef", Haslo = "", Nazwa = "Szef" }
        };

        public Podmiot MojaFirma { get; }
        public List<Podmiot> Podmioty { get; } = new List<Podmiot>();

        public List<Waluta> Waluty { get; }
        public List<Wojewodztwo> Wojewodztwa { get; }
        public List<RodzajKontaktu> RodzajeKontaktu { get; }
        public List<TypAdresu> TypyAdresow { get; }
        public List<IZaawansowanePoleWlasne> PolaWlasneZaawansowane { get; } = new List<IZaawansowanePoleWlasne>();

        /// <summary>
        /// The entries of every ISlownik dictionary, told apart by their type.
        /// </summary>
        public List<ElementSlownika> Slowniki { get; } = new List<ElementSlownika>();

        public Firma()
        {
            Waluty = Slownik(
                new Waluta { Symbol = "PLN", Nazwa = "złoty polski", Aktywna = true },
                new Waluta { Symbol = "EUR", Nazwa = "euro", Aktywna = true },
                new Waluta { Symbol = "USD", Nazwa = "dolar amerykański", Aktywna = true },
                new Waluta { Symbol = "GBP", Nazwa = "funt szterling", Aktywna = true },
                new Waluta { Symbol = "CHF", Nazwa = "frank szwajcarski", Aktywna = true },
                new Waluta { Symbol = "CZK", Nazwa = "korona czeska", Aktywna = true });
            Wojewodztwa = Slownik(new[]
            {
                "dolnośląskie", "kujawsko-pomorskie", "lubelskie", "lubuskie", "łódzkie", "małopolskie",
                "mazowieckie", "opolskie", "podkarpackie", "podlaskie", "pomorskie", "śląskie",
                "świętokrzyskie", "warmińsko-mazurskie", "wielkopolskie", "zachodniopomorskie"
            }.Select(n => new Wojewodztwo { Nazwa = n }).ToArray());
            RodzajeKontaktu = Slownik(new[] { "Telefon", "E-mail", "GG", "Fax", "Skype", "Strona internetowa" }
                .Select(n => new RodzajKontaktu { Nazwa = n }).ToArray());
            TypyAdresow = Slownik(new TypAdresu { Nazwa = "Korespondencyjny" }, new TypAdresu { Nazwa = "Do wysyłki" });
            Slowniki.AddRange(Slownik(
                new Panstwo { Nazwa = "Polska", Kod = "PL", CzlonekUE = true },
                new Panstwo { Nazwa = "Niemcy", Kod = "DE", CzlonekUE = true },
                new Panstwo { Nazwa = "Czechy", Kod = "CZ", CzlonekUE = true },
                new Panstwo { Nazwa = "Słowacja", Kod = "SK", CzlonekUE = true },
                new Panstwo { Nazwa = "Litwa", Kod = "LT", CzlonekUE = true },
                new Panstwo { Nazwa = "Austria", Kod = "AT", CzlonekUE = true },
                new Panstwo { Nazwa = "Francja", Kod = "FR", CzlonekUE = true },
                new Panstwo { Nazwa = "Holandia", Kod = "NL", CzlonekUE = true },
                new Panstwo { Nazwa = "Włochy", Kod = "IT", CzlonekUE = true },
                new Panstwo { Nazwa = "Hiszpania", Kod = "ES", CzlonekUE = true },
                new Panstwo { Nazwa = "Wielka Brytania", Kod = "GB" },
                new Panstwo { Nazwa = "Ukraina", Kod = "UA" },
                new Panstwo { Nazwa = "Stany Zjednoczone", Kod = "US" }));
            Wpisy<GrupaPodmiotow>("Odbiorcy", "Dostawcy", "Odbiorcy hurtowi", "Odbiorcy detaliczni");
            Wpisy<Region>("Północ", "Południe", "Wschód", "Zachód", "Centrum");
            Wpisy<Flaga>("Czerwona", "Zielona", "Niebieska", "Żółta");
            Wpisy<Cecha>("Stały klient", "VIP", "Eksport", "Nie sprzedawać");
            Wpisy<Branza>("Handel", "Usługi", "Produkcja", "Budownictwo", "Transport");
            Wpisy<Pracownik>("Szef", "Anna Nowak", "Piotr Wiśniewski", "Katarzyna Zielińska");
            Wpisy<Cennik>("Podstawowy", "Hurtowy", "Detaliczny");
            Wpisy<Rabat>("Rabat stałego klienta", "Rabat hurtowy");
            Wpisy<FormaPlatnosci>("Gotówka", "Przelew", "Karta płatnicza", "Pobranie", "Kredyt kupiecki");
            Wpisy<SposobDostawy>("Odbiór osobisty", "Kurier", "Poczta Polska", "Transport własny");
            Wpisy<RodzajTransakcji>("Sprzedaż krajowa", "Wewnątrzwspólnotowa dostawa towarów", "Eksport towarów",
                "Zakup krajowy", "Wewnątrzwspólnotowe nabycie towarów", "Import towarów");
            Wpisy<ZrodloPozyskania>("Polecenie", "Strona internetowa", "Targi", "Reklama");
            Wpisy<Istotnosc>("Niska", "Średnia", "Wysoka");
            Wpisy<FormaKomunikatu>("Informacja", "Ostrzeżenie", "Pytanie");

            MojaFirma = new Podmiot { NazwaSkrocona = "Moja firma" };
            MojaFirma.Sygnatura.PelnaSygnatura = "MOJA FIRMA";
            NadajId(MojaFirma);
        }

        public void NadajId(Encja encja)
        {
            encja.Id = ++ostatnieId;
        }

        /// <summary>
        /// Defines an advanced custom field of contractors, as the company's administrator can
        /// in nexo; a new company has none.
        /// </summary>
        internal IZaawansowanePoleWlasne ZdefiniujPoleWlasne(string nazwa, TypPolaWlasnego typ)
        {
            var pole = new ZaawansowanePoleWlasne { Nazwa = nazwa, Typ = typ };
            NadajId(pole);
            PolaWlasneZaawansowane.Add(pole);
            return pole;
        }

        private void Wpisy<T>(params string[] nazwy) where T : ElementSlownika, new()
        {
            Slowniki.AddRange(Slownik(nazwy.Select(n => new T { Nazwa = n }).ToArray()));
        }

        private List<T> Slownik<T>(params T[] elementy) where T : Encja
        {
            foreach (T element in elementy)
                NadajId(element);
            return elementy.ToList();
        }
    }
}
