using InsERT.Moria.Klienci;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// The "Oddział-*" cells of one row; null values leave the relation as it is.
    /// </summary>
    public class DaneOddzialu
    {
        public string Podmiot { get; set; }
        public string IdentyfikatorWewnetrzny { get; set; }
        public bool? Platnik { get; set; }
        public bool? StosujCenyOddzialu { get; set; }
        public RodzajPowiazaniaPodmiotu? RodzajPowiazania { get; set; }
    }
}
