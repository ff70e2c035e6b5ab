// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): the currency dictionary.
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Waluty
{
    public interface IWaluty
    {
        IDaneEncji<Waluta> Dane { get; }
    }

    internal class Waluty : IWaluty
    {
        public Waluty(Firma firma)
        {
            Dane = new DaneEncji<Waluta>(() => firma.Waluty);
        }

        public IDaneEncji<Waluta> Dane { get; }
    }
}
