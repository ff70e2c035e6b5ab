using System.Collections.Generic;
using System.Windows;

namespace Nexo_Import_Kontrahentow_XLS
{
    // TYMCZASOWE: sygnatury dla budowania (issue 6).
    public class KreatorSkrotuWindow : Window
    {
        public KreatorSkrotuWindow(IEnumerable<ProfilUstawien> profile) { }
    }
}
