using System.Collections.Generic;
using InsERT.Moria.PolaWlasne2;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Options of the current run, set from the main window before a worker starts and read by
    /// Wyszukiwacz.
    /// </summary>
    public static class WyszukiwaczUstawienia
    {
        public static bool aktualizujDaneZGus;
        public static bool skrocNazwyCheckBox;
        public static bool usunBranzeCheckBox;
        public static bool usunCechyCheckBox;
        public static bool usunRachunkiCheckBox;
        public static bool usunZdjeciaCheckBox;
        public static bool usunKontaktyCheckBox;
        public static bool usunOpiekunowCheckBox;
        public static bool usunNotatkiCheckBox;
        public static bool usunAdresyDodatkoweCheckBox;
        public static bool usunOddzialyCheckBox;
        public static ERodzajOperacji RodzajOperacji;

        /// <summary>
        /// The company's advanced custom fields of contractors, read once in GenerujListy.
        /// </summary>
        public static IEnumerable<IZaawansowanePoleWlasne> PolaAdv;
    }
}
