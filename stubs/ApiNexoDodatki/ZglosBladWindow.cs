// Stand-in for the maker's add-on library ApiNexoDodatki: the "report a bug" window (not the real library).
using System.Windows;

namespace ApiNexoDodatki
{
    public class ZglosBladWindow : Window
    {
        public ZglosBladWindow(string nip, DaneDodatku dodatek, string tekst)
        {
            OknoZgloszenia.Zbuduj(this, "Zgłoś błąd", "błąd", nip, dodatek, tekst);
        }
    }
}
