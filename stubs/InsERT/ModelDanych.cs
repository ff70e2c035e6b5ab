// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): the data model entities the
// importer reads and writes. Own code written from the importer's calls; kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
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
        private List<IDataError> bledy = new List<IDataError>();
        [PozaStanem]
        private List<KeyValuePair<string, string>> bledyPol = new List<KeyValuePair<string, string>>();

        public IEnumerable<IDataError> Errors
        {
            get { return bledy; }
        }

        public ILookup<string, string> MemberErrors
        {
            get { return bledyPol.ToLookup(b => b.Key, b => b.Value); }
        }

        internal bool MaBledy
        {
            get { return bledy.Count > 0 || bledyPol.Count > 0; }
        }

        internal void WyczyscBledy()
        {
            bledy = new List<IDataError>();
            bledyPol = new List<KeyValuePair<string, string>>();
        }

        internal void DodajBlad(string komunikat)
        {
            bledy.Add(new DataError(komunikat));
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

    public class Sygnatura : Encja
    {
        public string PelnaSygnatura { get; set; } = "";
    }

    public class Podmiot : Encja
    {
        public string NazwaSkrocona { get; set; } = "";
        public string NIP { get; set; } = "";
        public string NIPUE { get; set; } = "";
        public Sygnatura Sygnatura { get; set; } = new Sygnatura();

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
        public Podmiot PodmiotNadrzedny { get; set; }
        public Podmiot PodmiotPodrzedny { get; set; }
    }

    public class Branza : ElementSlownika
    {
    }

    public class Cecha : ElementSlownika
    {
    }

    public class MediumPodmiotu : Encja
    {
        public string Sciezka { get; set; } = "";
    }

    public class Notatka : Encja
    {
        public string Tresc { get; set; } = "";
    }

    public class OpiekunPodmiotu : Encja
    {
    }
}
