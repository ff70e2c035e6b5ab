using System;
using System.IO;

namespace Nexo_Import_Kontrahentow_XLS.Tools
{
    /// <summary>
    /// Explains the errors .NET gives when nexo's libraries cannot be loaded, which usually means
    /// the importer is not adapted to the company's nexo version.
    /// </summary>
    public static class BladPlatformyNet
    {
        /// <summary>
        /// The explanation, or null when the exception (and its inner ones) is not such an error.
        /// </summary>
        public static string Opisz(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    return "Nie udało się wczytać bibliotek nexo PRO (" + e.Message + ").\n\nDostosuj importer do wersji podmiotu przyciskiem \"Dostosuj do wersji podmiotu\".";
                if (e is TypeLoadException || e is MissingMethodException || e is MissingFieldException)
                    return "Biblioteki nexo PRO nie pasują do tej wersji importera (" + e.Message + ").\n\nDostosuj importer do wersji podmiotu lub zaktualizuj importer.";
            }
            return null;
        }
    }
}
