using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using ApiNexoDodatki;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Settings and services shared by the whole program: its version, data folder, the maker's
    /// links and the licence checks.
    /// </summary>
    public static class UstawieniaGlobalne
    {
        /// <summary>
        /// Argument with which ElevateApp restarts the program; App then opens StartWindow ready
        /// to adapt the importer.
        /// </summary>
        public const string FlagaDostosuj = "/dostosuj";

        public static string Wersja { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public static string SciezkaDoDanych { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Nexo_Import_Kontrahentow_XLS");

        public static string LinkPobierz { get; } = "http://www.vendor.example/realizacje/programy/subiekt_nexo_import_kh_xls.html";
        public static string LinkKup { get; } = "http://www.vendor.example/sklep/subiekt_nexo_import_kh_xls.html";
        public static string LinkAllInclusive { get; } = "http://www.vendor.example/sklep/all_inclusive_nexo.html";
        public static string PromoLink { get; } = "http://www.vendor.example/promocje/nexo_import_kh_xls.html";

        public static string GusGetterUrl => Properties.Settings.Default.GusGetterUrl;
        public static string GusGetterToken => Properties.Settings.Default.GusGetterToken;

        public static ApiZenrilor ApiZenrilor { get; } = new ApiZenrilor();

        /// <summary>
        /// The newest published version at [0], as the licence server reports it; null until
        /// fetched.
        /// </summary>
        public static string[] InfoOWersji { get; set; }

        /// <summary>
        /// The licence key entered at the start, which CzyWaznaLicencja checks again.
        /// </summary>
        public static string PodanyKlucz { get; set; } = "";

        public static DaneDodatku Pobierz_DaneDodatku()
        {
            return new DaneDodatku("NEXO_IMPORT_KH_XLS", Wersja);
        }

        /// <summary>
        /// Fetches the licence again and checks it as StartWindow does: the key must be the one
        /// entered, in force and not blocked. Any failure counts as no licence.
        /// </summary>
        public static bool CzyWaznaLicencja(string nip)
        {
            try
            {
                Licencja lic = ApiZenrilor.PobierzLicencjeNexo(nip, Pobierz_DaneDodatku().Symbol, PodanyKlucz, true);
                return lic != null && !string.IsNullOrEmpty(lic.Klucz) && lic.Klucz == PodanyKlucz && lic.WaznaDo >= lic.DataDzis && !lic.Zablokowana;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsAdministrator()
        {
            using (WindowsIdentity tozsamosc = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(tozsamosc).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Restarts the program with a request for administrator rights and ends this instance.
        /// </summary>
        public static void ElevateApp()
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath, FlagaDostosuj) { UseShellExecute = true, Verb = "runas" });
            System.Windows.Application.Current.Shutdown();
        }
    }
}
