// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): advanced custom fields.
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;

namespace InsERT.Moria.PolaWlasne2
{
    public interface IZaawansowanePoleWlasne
    {
        string Nazwa { get; }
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
