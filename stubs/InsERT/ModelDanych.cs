// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): the data model entities the
// importer reads and writes. Own code written from the importer's calls; kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.PolaWlasne2;
using InsERT.Moria.Sfera;
using InsERT.Mox.Validation;

namespace InsERT.Moria.ModelDanych
{
    /// <summary>
    /// Base of every entity. Validation errors of the last refused save are kept on the entity,
    /// which is how a business object's InvalidData reports them.
    /// </summary>
    public abstract class Encja : ITypedDataErrorInfo
    {
        public int Id { get; internal set; }

        [PozaStanem]
        private List<KeyValuePair<string, string>> bledyPol = new List<KeyValuePair<string, string>>();

        public IEnumerable<IDataError> Errors
        {
            get { return Enumerable.Empty<IDataError>(); }
        }

        public ILookup<string, string> MemberErrors
        {
            get { return bledyPol.ToLookup(b => b.Key, b => b.Value); }
        }

        internal bool MaBledy
        {
            get { return bledyPol.Count > 0; }
        }

        internal void WyczyscBledy()
        {
            bledyPol = new List<KeyValuePair<string, string>>();
        }

        internal void DodajBladPola(string komunikat, string pole)
        {
            bledyPol.Add(new KeyValuePair<string, string>(komunikat, pole));
        }
    }

    /// <summary>
    /// An entry of a host dictionary (currency, province, contact kind, ...). Entities refer to
    /// entries; saving a contractor never copies them.
    /// </summary>
    public abstract class ElementSlownika : Encja
    {
        public string Nazwa { get; set; } = "";

        public override string ToString()
        {
            return Nazwa;
        }
    }

    public class Waluta : ElementSlownika
    {
        public string Symbol { get; set; } = "";
        public bool Aktywna { get; set; }
    }

    public class Wojewodztwo : ElementSlownika
    {
    }

    public class RodzajKontaktu : ElementSlownika
    {
    }

    public class TypAdresu : ElementSlownika
    {
    }

    public class Panstwo : ElementSlownika
    {
        /// <summary>
        /// The ISO code, e.g. "DE"; also the prefix of the country's EU VAT numbers.
        /// </summary>
        public string Kod { get; set; } = "";
        public bool CzlonekUE { get; set; }
    }

    public class GrupaPodmiotow : ElementSlownika
    {
    }

    public class Region : ElementSlownika
    {
    }

    public class Flaga : ElementSlownika
    {
    }

    public class Cennik : ElementSlownika
    {
    }

    public class Rabat : ElementSlownika
    {
    }

    public class FormaPlatnosci : ElementSlownika
    {
    }

    public class SposobDostawy : ElementSlownika
    {
    }

    /// <summary>
    /// A kind of commercial transaction (domestic, intra-EU, export, ...), for sales or purchases.
    /// </summary>
    public class RodzajTransakcji : ElementSlownika
    {
    }

    public class ZrodloPozyskania : ElementSlownika
    {
    }

    public class Istotnosc : ElementSlownika
    {
    }

    /// <summary>
    /// How the message kept with a contractor is shown when the contractor is picked.
    /// </summary>
    public class FormaKomunikatu : ElementSlownika
    {
    }

    /// <summary>
    /// An employee of the company; employees are the contractors' caretakers (opiekunowie).
    /// </summary>
    public class Pracownik : ElementSlownika
    {
    }

    /// <summary>
    /// The kind of a contractor, chosen when it is created.
    /// </summary>
    public enum RodzajPodmiotu
    {
        Firma,
        Osoba,
        Wspolnik,
        Pracownik,
        OrganPodatkowy,
        Zus,
        FunduszPromocji,
        PodmiotCesyjny,
        InstytucjaFinansowa,
        Komornik,
        InnaInstytucja
    }

    /// <summary>
    /// Whether the contractor's documents are computed from net or gross prices; WedlugFirmy
    /// follows the company's setting.
    /// </summary>
    public enum SposobLiczeniaDokumentu
    {
        WedlugFirmy,
        OdNetto,
        OdBrutto
    }

    public class Sygnatura : Encja
    {
        public string PelnaSygnatura { get; set; } = "";
    }

    public class Podmiot : Encja
    {
        public Podmiot()
        {
            AdresPodstawowy = new Adres();
            AdresPodstawowy.Szczegoly = new AdresSzczegoly { Adres = AdresPodstawowy };
        }

        public RodzajPodmiotu Rodzaj { get; set; }
        public string NazwaSkrocona { get; set; } = "";

        /// <summary>
        /// The full name.
        /// </summary>
        public string Nazwa { get; set; } = "";

        /// <summary>
        /// First name and surname of a natural person.
        /// </summary>
        public string Imie { get; set; } = "";
        public string Nazwisko { get; set; } = "";

        public string NIP { get; set; } = "";
        public string NIPUE { get; set; } = "";

        /// <summary>
        /// The EU country of NIPUE.
        /// </summary>
        public Panstwo NIPUEPanstwo { get; set; }

        public string REGON { get; set; } = "";
        public string PESEL { get; set; } = "";
        public string KRS { get; set; } = "";
        public string GLN { get; set; } = "";
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();

        /// <summary>
        /// The main address (with its country).
        /// </summary>
        public Adres AdresPodstawowy { get; set; }

        public bool Aktywny { get; set; } = true;
        public string Uwagi { get; set; } = "";
        public Flaga Flaga { get; set; }
        public Region Region { get; set; }
        public GrupaPodmiotow Grupa { get; set; }

        public bool ZgodaPrzetwarzanieDanychOsobowych { get; set; }
        public bool ZgodaPrzetwarzanieDanychWCelachMarketingowych { get; set; }
        public bool ZgodaKomunikacjaElektroniczna { get; set; }
        public bool ZgodaNewsletterVendero { get; set; }
        public bool NieWysylajInformacji { get; set; }

        // Sale terms.
        public Cennik CennikGlowny { get; set; }
        public Cennik CennikDodatkowy { get; set; }
        public Rabat DomyslnyRabat { get; set; }
        public decimal DomyslnyRabatProcent { get; set; }
        public bool NegocjacjaCeny { get; set; }
        public bool MetodaKasowa { get; set; }
        public FormaPlatnosci FormaPlatnosci { get; set; }
        public Waluta DomyslnaWaluta { get; set; }
        public SposobDostawy SposobDostawy { get; set; }
        public SposobLiczeniaDokumentu DokumentLiczony { get; set; }
        public RodzajTransakcji TransakcjaSprzedazy { get; set; }
        public RodzajTransakcji TransakcjaZakupu { get; set; }
        public bool OplataCukrowa { get; set; }

        // Merchant credit; terms are in days.
        public bool KredytKupieckiZezwalaj { get; set; }
        public FormaPlatnosci KredytKupieckiForma { get; set; }
        public bool KredytKupieckiDomyslny { get; set; }
        public int KredytKupieckiMaksTerminPlatnosci { get; set; }
        public int KredytKupieckiTerminPlatnosciSprzedaz { get; set; }
        public int KredytKupieckiTerminPlatnosciZakup { get; set; }
        public decimal MaksWartoscKredytu { get; set; }
        public int MaksLiczbaNiesplaconychDokumentow { get; set; }
        public int MaksLiczbaDniSpoznien { get; set; }

        // Relations.
        public DateTime? DataPozyskania { get; set; }
        public ZrodloPozyskania ZrodloPozyskania { get; set; }
        public Istotnosc Istotnosc { get; set; }

        // The message shown when the contractor is picked.
        public bool KomunikatWyswietlaj { get; set; }
        public string KomunikatTekst { get; set; } = "";
        public FormaKomunikatu KomunikatForma { get; set; }
        public DateTime? KomunikatWyswietlajOd { get; set; }

        // Loyalty programme.
        public bool UczestnikProgramuLojalnosciowego { get; set; }
        public string NumerKartyLojalnosciowej { get; set; } = "";
        public decimal PunktyLojalnosciowe { get; set; }
        public DateTime? DataWydaniaKarty { get; set; }
        public DateTime? DataWaznosciKarty { get; set; }

        public ICollection<Przedstawiciel> Przedstawiciele { get; set; } = new List<Przedstawiciel>();

        /// <summary>
        /// The eight plain custom fields (Pole własne 1..8), by index 0..7.
        /// </summary>
        public IList<string> PolaWlasne { get; set; } = Enumerable.Repeat("", 8).ToList();

        public ICollection<WartoscPolaWlasnego> PolaWlasneZaawansowane { get; set; } = new List<WartoscPolaWlasnego>();

        /// <summary>
        /// The digits of NIP, e.g. "123-456-32-18" gives "1234563218".
        /// </summary>
        public string NIPSformatowany
        {
            get { return new string((NIP ?? "").Where(char.IsDigit).ToArray()); }
        }

        public ICollection<RachunekBankowy> Rachunki { get; set; } = new List<RachunekBankowy>();
        public RachunekBankowy RachunekPodstawowy { get; set; }
        public ICollection<Kontakt> Kontakty { get; set; } = new List<Kontakt>();

        /// <summary>
        /// Additional addresses (correspondence, shipping).
        /// </summary>
        public ICollection<AdresPodmiotu> Adresy { get; set; } = new List<AdresPodmiotu>();

        /// <summary>
        /// This contractor's branches (odbiorcy).
        /// </summary>
        public ICollection<OdbiorcaPodmiotu> PodmiotyPodrzedne { get; set; } = new List<OdbiorcaPodmiotu>();

        public ICollection<Branza> Branze { get; set; } = new List<Branza>();
        public ICollection<Cecha> Cechy { get; set; } = new List<Cecha>();
        public ICollection<MediumPodmiotu> MediaDokumenty { get; set; } = new List<MediumPodmiotu>();
        public ICollection<Notatka> Notatki { get; set; } = new List<Notatka>();
        public ICollection<OpiekunPodmiotu> Opiekunowie { get; set; } = new List<OpiekunPodmiotu>();

        public override string ToString()
        {
            return NazwaSkrocona;
        }
    }

    public class RachunekBankowy : Encja
    {
        public string Nazwa { get; set; } = "";
        public string Numer { get; set; } = "";
        public Waluta Waluta { get; set; }

        public string NumerBezSeparatorow
        {
            get { return new string((Numer ?? "").Where(char.IsLetterOrDigit).ToArray()); }
        }
    }

    public class Kontakt : Encja
    {
        public Podmiot Podmiot { get; set; }
        public RodzajKontaktu Rodzaj { get; set; }
        public string Wartosc { get; set; } = "";
        public string Komentarz { get; set; } = "";
        public bool Podstawowy { get; set; }
    }

    public class Adres : Encja
    {
        public string Nazwa { get; set; } = "";
        public AdresSzczegoly Szczegoly { get; set; }
    }

    public class AdresSzczegoly : Encja
    {
        public Adres Adres { get; set; }
        public string Ulica { get; set; } = "";
        public string NrDomu { get; set; } = "";
        public string NrLokalu { get; set; } = "";
        public string KodPocztowy { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
        public string Poczta { get; set; } = "";
        public Wojewodztwo Wojewodztwo { get; set; }
        public Panstwo Panstwo { get; set; }
    }

    public class AdresPodmiotu : Adres
    {
        public Podmiot Podmiot { get; set; }
        public TypAdresu Typ { get; set; }
    }

    /// <summary>
    /// The relation between a contractor and one of its branches.
    /// </summary>
    public class OdbiorcaPodmiotu : Encja
    {
        public Podmiot PodmiotPodrzedny { get; set; }
        public string IdentyfikatorWewnetrzny { get; set; } = "";

        /// <summary>
        /// The main contractor pays for the branch's documents.
        /// </summary>
        public bool Platnik { get; set; }
        public bool StosujCenyOddzialu { get; set; }
        public RodzajPowiazaniaPodmiotu Rodzaj { get; set; }
    }

    public class Branza : ElementSlownika
    {
    }

    public class Cecha : ElementSlownika
    {
    }

    /// <summary>
    /// A picture kept with the contractor; Glowne marks its main picture.
    /// </summary>
    public class MediumPodmiotu : Encja
    {
        public string Sciezka { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public bool Glowne { get; set; }
    }

    public class Notatka : Encja
    {
        public string Tresc { get; set; } = "";
    }

    public class OpiekunPodmiotu : Encja
    {
        public Pracownik Pracownik { get; set; }
    }

    public class Przedstawiciel : Encja
    {
        public string Imie { get; set; } = "";
        public string Nazwisko { get; set; } = "";
    }

    /// <summary>
    /// The contractor's value of one advanced custom field: a string, decimal, DateTime or bool
    /// as the field's Typ says.
    /// </summary>
    public class WartoscPolaWlasnego : Encja
    {
        public IZaawansowanePoleWlasne Pole { get; set; }
        public object Wartosc { get; set; }
    }
}
