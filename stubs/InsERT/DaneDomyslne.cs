// Stand-in for InsERT nexo PRO's Sfera SDK (not the real library): the default entries of host
// dictionaries that the importer uses by name.
using InsERT.Moria.ModelDanych;

namespace InsERT.Moria.DaneDomyslne
{
    public interface IRodzajeKontaktuDaneDomyslne
    {
        RodzajKontaktu Telefon { get; }
        RodzajKontaktu Email { get; }
        RodzajKontaktu GaduGadu { get; }
        RodzajKontaktu Fax { get; }
        RodzajKontaktu Skype { get; }
        RodzajKontaktu StronaInternetowa { get; }
    }

    public interface ITypyAdresowDaneDomyslne
    {
        TypAdresu Korespondencyjny { get; }
        TypAdresu DoWysylki { get; }
    }
}
