/*
 * Looks up a key, returning the supplied default when the dictionary is null or lacks the key; a
 * null key still throws.
 */
using System.Collections.Generic;

namespace Nexo_Import_Kontrahentow_XLS.Tools
{
    public static class DictionaryExtensions
    {
        public static string GetValueOrDefault(this Dictionary<string, string> slownik, string klucz, string wartoscDomyslna)
        {
            return slownik != null && slownik.TryGetValue(klucz, out string wartosc) ? wartosc : wartoscDomyslna;
        }
    }
}
