// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): advanced custom fields.
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;

namespace InsERT.Moria.PolaWlasne2
{
    public enum TypPolaWlasnego
    {
        Tekst,
        Liczba,
        Data,
        TakNie
    }

    public interface IZaawansowanePoleWlasne
    {
        string Nazwa { get; }
        TypPolaWlasnego Typ { get; }
    }

    /// <summary>
    /// An advanced custom field defined in the company; contractors refer to it, never copy it.
    /// </summary>
    internal class ZaawansowanePoleWlasne : ElementSlownika, IZaawansowanePoleWlasne
    {
        public TypPolaWlasnego Typ { get; set; }
    }

    public interface IZaawansowanePolaWlasne
    {
        /// <summary>
        /// The advanced custom fields defined in the company for entities of type TEncja; false
        /// when there are none.
        /// </summary>
        bool SprobujPobracZaawansowanePolaWlasne<TEncja>(out IEnumerable<IZaawansowanePoleWlasne> pola);
    }

    internal class ZaawansowanePolaWlasne : IZaawansowanePolaWlasne
    {
        private readonly Firma firma;

        public ZaawansowanePolaWlasne(Firma firma)
        {
            this.firma = firma;
        }

        public bool SprobujPobracZaawansowanePolaWlasne<TEncja>(out IEnumerable<IZaawansowanePoleWlasne> pola)
        {
            pola = firma.PolaWlasneZaawansowane.ToList();
            return pola.Any();
        }
    }
}
