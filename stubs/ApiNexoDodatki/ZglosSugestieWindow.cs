// Stand-in for the maker's add-on library ApiNexoDodatki: the "send a suggestion" window (not the real library).
using System.Windows;

namespace ApiNexoDodatki
{
    public class ZglosSugestieWindow : Window
    {
        public ZglosSugestieWindow(string nip, DaneDodatku dodatek, string tekst)
        {
            OknoZgloszenia.Zbuduj(this, "Wyślij sugestię", "sugestia", nip, dodatek, tekst);
        }
    }
}
