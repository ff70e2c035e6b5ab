namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// The connection chosen in StartWindow (or given on the batch command line), which
    /// MainWindow uses to open Sfera. Program: 0 Subiekt, 1 Rewizor, 2 Rachmistrz, 3 adapting.
    /// </summary>
    public static class DanePolaczeniaZeStartu
    {
        public static string Serwer { get; private set; }
        public static string Baza { get; private set; }
        public static int Program { get; private set; }
        public static string LoginNexo { get; private set; }
        public static string HasloNexo { get; private set; }
        public static bool Autentykacja { get; private set; }
        public static string BazaUser { get; private set; }
        public static string BazaPassword { get; private set; }

        public static void Ustaw(string serwer, string baza, int program, string loginNexo, string hasloNexo, bool autentykacja, string bazaUser, string bazaPassword)
        {
            Serwer = serwer;
            Baza = baza;
            Program = program;
            LoginNexo = loginNexo;
            HasloNexo = hasloNexo;
            Autentykacja = autentykacja;
            BazaUser = bazaUser;
            BazaPassword = bazaPassword;
        }
    }
}
