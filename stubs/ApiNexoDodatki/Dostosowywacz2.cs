// Stand-in for the maker's add-on library ApiNexoDodatki: the adapter that would fetch nexo's own libraries
// for the company's version; here it only reads the company's version and compares it (not the real library).
using System;
using System.Globalization;
using Microsoft.Data.SqlClient;

namespace ApiNexoDodatki
{
    public delegate void PostepPracHandler(int idx, int suma, string opis);

    /// <summary>
    /// Odczytuje wersję podmiotu nexo z bazy i porównuje ją z PorzadanaWersja.
    /// Niczego nie pobiera, więc BledyPobierania zawsze pozostaje puste. Nigdy nie zgłasza wyjątku:
    /// błąd trafia do BladDostosowywania ("" = brak błędu).
    /// </summary>
    public static class Dostosowywacz2
    {
        public static event PostepPracHandler OnPostepPrac;

        /// <summary>Oczekiwana wersja podmiotu w postaci "a.b.c.d".</summary>
        public static string PorzadanaWersja { get; set; }

        public static string BladDostosowywania { get; private set; } = "";

        public static string BledyPobierania { get; private set; } = "";

        // nazwaProcesu nie jest w zastępniku używany.
        public static void Dostosuj(string nazwaProcesu, string baza, string serwer, string bazaUser, string bazaPassword, bool autentykacja)
        {
            BladDostosowywania = "";
            BledyPobierania = "";

            try
            {
                Postep(1, 3, "Łączenie z serwerem");

                SqlConnectionStringBuilder budowniczy = new SqlConnectionStringBuilder
                {
                    DataSource = serwer,
                    IntegratedSecurity = autentykacja,
                    TrustServerCertificate = true,
                    Encrypt = true
                };
                if (!autentykacja)
                {
                    budowniczy.UserID = bazaUser;
                    budowniczy.Password = bazaPassword;
                }

                string wersja = null;
                using (SqlConnection polaczenie = new SqlConnection(budowniczy.ConnectionString))
                {
                    polaczenie.Open();
                    Postep(2, 3, "Odczyt wersji podmiotu");

                    // Nazwa bazy to identyfikator: ujęta w nawiasy kwadratowe, z podwojonym "]".
                    string sql = "select VersionMajor, VersionMinor, VersionBuild, VersionRevision from ["
                        + baza.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]";
                    using (SqlCommand polecenie = new SqlCommand(sql, polaczenie))
                    using (SqlDataReader czytnik = polecenie.ExecuteReader())
                    {
                        if (czytnik.Read())
                        {
                            wersja = string.Join(".",
                                Convert.ToString(czytnik.GetValue(0), CultureInfo.InvariantCulture),
                                Convert.ToString(czytnik.GetValue(1), CultureInfo.InvariantCulture),
                                Convert.ToString(czytnik.GetValue(2), CultureInfo.InvariantCulture),
                                Convert.ToString(czytnik.GetValue(3), CultureInfo.InvariantCulture));
                        }
                    }
                }

                if (wersja == null)
                {
                    BladDostosowywania = "Nie udało się odczytać wersji podmiotu: brak wiersza w tabeli InsLauncher.InstalledProducts.";
                }
                else if (!string.Equals(wersja, (PorzadanaWersja ?? "").Trim(), StringComparison.Ordinal))
                {
                    BladDostosowywania = "Wersja podmiotu (" + wersja + ") różni się od oczekiwanej (" + PorzadanaWersja + ").";
                }

                Postep(3, 3, "Zakończono");
            }
            catch (Exception ex)
            {
                BladDostosowywania = "Nie udało się odczytać wersji podmiotu: " + ex.Message;
            }
        }

        private static void Postep(int idx, int suma, string opis)
        {
            PostepPracHandler obsluga = OnPostepPrac;
            if (obsluga != null)
            {
                obsluga(idx, suma, opis);
            }
        }
    }
}
