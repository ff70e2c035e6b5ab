// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): contractors (podmioty) and
// the dictionaries the importer uses with them. Own code written from the importer's calls; the
// data lives in the in-memory company of Sfera.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Validation;

namespace InsERT.Moria.Klienci
{
    public enum RodzajPowiazaniaPodmiotu
    {
        Inny,
        JST,
        Grupa
    }

    public interface IPodmiot : IObiektBiznesowy<Podmiot>
    {
        AdresPodmiotu DodajAdres(TypAdresu typ);
        void UsunAdres(AdresPodmiotu adres);
        OdbiorcaPodmiotu DodajOdbiorce(Podmiot oddzial);
        void UsunOdbiorce(Podmiot oddzial);
    }

    public interface IMojaFirma : IObiektBiznesowy<Podmiot>
    {
    }

    public interface IPodmiotyDane : IDaneEncji<Podmiot>
    {
        IEnumerable<Podmiot> WyszukajWgNazwy(string nazwa);
    }

    public interface IPodmioty
    {
        IPodmiotyDane Dane { get; }
        IPodmiot Znajdz(string sygnatura);
        IPodmiot Znajdz(Podmiot encja);
        IMojaFirma ZnajdzMojaFirme();

        /// <summary>
        /// A new, unsaved contractor of the given kind; it is stored by its first successful
        /// Zapisz.
        /// </summary>
        IPodmiot Utworz(RodzajPodmiotu rodzaj);
    }

    public interface IRodzajeKontaktu
    {
        IRodzajeKontaktuDaneDomyslne DaneDomyslne { get; }
    }

    public interface ITypyAdresu
    {
        ITypyAdresowDaneDomyslne DaneDomyslne { get; }
    }

    public interface IWojewodztwa
    {
        IDaneEncji<Wojewodztwo> Dane { get; }
    }

    /// <summary>
    /// One of the company's other dictionaries used with contractors (countries, groups,
    /// regions, price lists, employees, ...).
    /// </summary>
    public interface ISlownik<T> where T : ElementSlownika
    {
        IDaneEncji<T> Dane { get; }
    }

    internal class DaneEncji<T> : IDaneEncji<T>
    {
        private readonly Func<IEnumerable<T>> zrodlo;

        public DaneEncji(Func<IEnumerable<T>> zrodlo)
        {
            this.zrodlo = zrodlo;
        }

        public IEnumerable<T> Wszystkie()
        {
            return zrodlo().ToList();
        }
    }

    internal class Wojewodztwa : IWojewodztwa
    {
        public Wojewodztwa(Firma firma)
        {
            Dane = new DaneEncji<Wojewodztwo>(() => firma.Wojewodztwa);
        }

        public IDaneEncji<Wojewodztwo> Dane { get; }
    }

    internal class Slownik<T> : ISlownik<T> where T : ElementSlownika
    {
        public Slownik(Firma firma)
        {
            Dane = new DaneEncji<T>(() => firma.Slowniki.OfType<T>());
        }

        public IDaneEncji<T> Dane { get; }
    }

    internal class RodzajeKontaktu : IRodzajeKontaktu, IRodzajeKontaktuDaneDomyslne
    {
        private readonly Firma firma;

        public RodzajeKontaktu(Firma firma)
        {
            this.firma = firma;
        }

        public IRodzajeKontaktuDaneDomyslne DaneDomyslne => this;
        public RodzajKontaktu Telefon => firma.RodzajeKontaktu[0];
        public RodzajKontaktu Email => firma.RodzajeKontaktu[1];
        public RodzajKontaktu GaduGadu => firma.RodzajeKontaktu[2];
        public RodzajKontaktu Fax => firma.RodzajeKontaktu[3];
        public RodzajKontaktu Skype => firma.RodzajeKontaktu[4];
        public RodzajKontaktu StronaInternetowa => firma.RodzajeKontaktu[5];
    }

    internal class TypyAdresu : ITypyAdresu, ITypyAdresowDaneDomyslne
    {
        private readonly Firma firma;

        public TypyAdresu(Firma firma)
        {
            this.firma = firma;
        }

        public ITypyAdresowDaneDomyslne DaneDomyslne => this;
        public TypAdresu Korespondencyjny => firma.TypyAdresow[0];
        public TypAdresu DoWysylki => firma.TypyAdresow[1];
    }

    internal class Podmioty : IPodmioty, IPodmiotyDane
    {
        private readonly Firma firma;

        public Podmioty(Firma firma)
        {
            this.firma = firma;
        }

        public IPodmiotyDane Dane => this;

        public IEnumerable<Podmiot> Wszystkie()
        {
            return firma.Podmioty.ToList();
        }

        public IEnumerable<Podmiot> WyszukajWgNazwy(string nazwa)
        {
            string szukana = (nazwa ?? "").Trim();
            return firma.Podmioty.Where(p => string.Equals(p.NazwaSkrocona.Trim(), szukana, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public IPodmiot Znajdz(string sygnatura)
        {
            Podmiot encja = firma.Podmioty.FirstOrDefault(p => string.Equals(p.Sygnatura.PelnaSygnatura, sygnatura, StringComparison.OrdinalIgnoreCase));
            return encja == null ? null : new PodmiotBO(firma, encja);
        }

        public IPodmiot Znajdz(Podmiot encja)
        {
            Podmiot zapisany = encja == null ? null : firma.Podmioty.FirstOrDefault(p => p.Id == encja.Id);
            return zapisany == null ? null : new PodmiotBO(firma, zapisany);
        }

        public IMojaFirma ZnajdzMojaFirme()
        {
            return new PodmiotBO(firma, firma.MojaFirma);
        }

        public IPodmiot Utworz(RodzajPodmiotu rodzaj)
        {
            return new PodmiotBO(firma, null, new Podmiot { Rodzaj = rodzaj });
        }
    }

    /// <summary>
    /// A contractor opened for editing. Dane is a working copy: Zapisz validates it and stores
    /// it, WycofajZmiany brings back the last stored state.
    /// </summary>
    internal class PodmiotBO : IPodmiot, IMojaFirma, IBusinessObject, IGetUnitOfWork
    {
        internal const int DlugoscNazwySkroconej = 50;
        internal const int DlugoscSymbolu = 20;

        private readonly Firma firma;
        private Podmiot zapisany;
        private Podmiot migawka;

        public PodmiotBO(Firma firma, Podmiot zapisany)
            : this(firma, zapisany, StanEncji.Kopiuj(zapisany))
        {
        }

        public PodmiotBO(Firma firma, Podmiot zapisany, Podmiot roboczy)
        {
            this.firma = firma;
            this.zapisany = zapisany;
            Dane = roboczy;
            migawka = StanEncji.Kopiuj(roboczy);
            UnitOfWork = new UnitOfWork(this);
        }

        public Podmiot Dane { get; }
        public UnitOfWork UnitOfWork { get; }

        public IEnumerable<ITypedDataErrorInfo> InvalidData
        {
            get { return Dane.MaBledy ? new ITypedDataErrorInfo[] { Dane } : new ITypedDataErrorInfo[0]; }
        }

        public bool Zmodyfikowany
        {
            get { return StanEncji.Odcisk(Dane) != StanEncji.Odcisk(migawka); }
        }

        public bool Zapisz()
        {
            if (!Sprawdz())
                return false;
            if (zapisany == null)
            {
                firma.NadajId(Dane);
                zapisany = StanEncji.Kopiuj(Dane);
                firma.Podmioty.Add(zapisany);
            }
            else
            {
                StanEncji.KopiujDo(Dane, zapisany);
            }
            migawka = StanEncji.Kopiuj(Dane);
            return true;
        }

        public bool Usun()
        {
            if (zapisany == null || !firma.Podmioty.Remove(zapisany))
                return false;
            foreach (Podmiot p in firma.Podmioty)
            {
                foreach (OdbiorcaPodmiotu o in p.PodmiotyPodrzedne.Where(o => o.PodmiotPodrzedny == zapisany).ToList())
                    p.PodmiotyPodrzedne.Remove(o);
            }
            zapisany = null;
            return true;
        }

        public void WycofajZmiany()
        {
            StanEncji.KopiujDo(migawka, Dane);
            Dane.WyczyscBledy();
        }

        public AdresPodmiotu DodajAdres(TypAdresu typ)
        {
            var adres = new AdresPodmiotu { Podmiot = Dane, Typ = typ };
            adres.Szczegoly = new AdresSzczegoly { Adres = adres };
            Dane.Adresy.Add(adres);
            return adres;
        }

        public void UsunAdres(AdresPodmiotu adres)
        {
            Dane.Adresy.Remove(adres);
        }

        public OdbiorcaPodmiotu DodajOdbiorce(Podmiot oddzial)
        {
            var odbiorca = new OdbiorcaPodmiotu { PodmiotPodrzedny = oddzial };
            Dane.PodmiotyPodrzedne.Add(odbiorca);
            return odbiorca;
        }

        public void UsunOdbiorce(Podmiot oddzial)
        {
            foreach (OdbiorcaPodmiotu o in Dane.PodmiotyPodrzedne.Where(o => o.PodmiotPodrzedny == oddzial || (o.PodmiotPodrzedny != null && oddzial != null && o.PodmiotPodrzedny.Id == oddzial.Id)).ToList())
                Dane.PodmiotyPodrzedne.Remove(o);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The save rules: a short name within its length, a unique symbol within its length; an
        /// empty symbol gets the next free number.
        /// </summary>
        private bool Sprawdz()
        {
            Dane.WyczyscBledy();
            string nazwa = Dane.NazwaSkrocona ?? "";
            if (nazwa.Trim() == "")
                Dane.DodajBladPola("Nazwa skrócona jest wymagana.", "NazwaSkrocona");
            else if (nazwa.Length > DlugoscNazwySkroconej)
                Dane.DodajBladPola("Nazwa skrócona może mieć najwyżej " + DlugoscNazwySkroconej + " znaków.", "NazwaSkrocona");

            string symbol = (Dane.Sygnatura.PelnaSygnatura ?? "").Trim();
            if (symbol == "")
            {
                if (!Dane.MaBledy)
                    Dane.Sygnatura.PelnaSygnatura = NastepnyWolnySymbol();
            }
            else if (symbol.Length > DlugoscSymbolu)
                Dane.DodajBladPola("Symbol może mieć najwyżej " + DlugoscSymbolu + " znaków.", "Sygnatura");
            else if (firma.Podmioty.Any(p => p != zapisany && string.Equals(p.Sygnatura.PelnaSygnatura, symbol, StringComparison.OrdinalIgnoreCase)))
                Dane.DodajBladPola("Symbol " + symbol + " jest już używany przez innego kontrahenta.", "Sygnatura");
            return !Dane.MaBledy;
        }

        private string NastepnyWolnySymbol()
        {
            int numer = 1;
            while (firma.Podmioty.Any(p => p.Sygnatura.PelnaSygnatura == numer.ToString()))
                numer++;
            return numer.ToString();
        }
    }
}
