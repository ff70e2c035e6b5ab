// Stand-in for the maker's add-on library ApiNexoDodatki: the add-on's symbol and version (not the real library).
namespace ApiNexoDodatki
{
    /// <summary>
    /// Symbol i wersja dodatku, przekazywane do usług producenta.
    /// </summary>
    public class DaneDodatku
    {
        public DaneDodatku(string symbol, string wersja)
        {
            Symbol = symbol;
            Wersja = wersja;
        }

        public string Symbol { get; set; }

        public string Wersja { get; set; }
    }
}
