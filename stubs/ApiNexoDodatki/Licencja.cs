// Stand-in for the maker's add-on library ApiNexoDodatki: the licence record returned by ApiZenrilor (not the real library).
using System;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Licencja dodatku. Aplikacja uznaje ją za ważną tylko wtedy, gdy Klucz jest równy podanemu kluczowi,
    /// WaznaDo >= DataDzis i licencja nie jest zablokowana. Pusty Klucz oznacza brak licencji.
    /// </summary>
    public class Licencja
    {
        public string Klucz { get; set; }

        public DateTime WaznaDo { get; set; }

        public DateTime DataDzis { get; set; }

        public bool Zablokowana { get; set; }

        public string ZablokowanaPowod { get; set; }

        public bool CzyBezterminowa { get; set; }
    }
}
