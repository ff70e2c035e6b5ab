using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// The start: StartWindow for the user, or the batch run when the command line holds
    /// "-key" arguments.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Batch keys that take no value.
        /// </summary>
        private static readonly string[] FlagiWsadowe = { "-autentykacja", "-enc" };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Windows-1250 and ISO-8859-2 files are read through the code-page encodings.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The settings of an earlier version are carried over once, before anything reads them.
            if (Nexo_Import_Kontrahentow_XLS.Properties.Settings.Default.wymagaAktualizacji)
            {
                Nexo_Import_Kontrahentow_XLS.Properties.Settings.Default.Upgrade();
                Nexo_Import_Kontrahentow_XLS.Properties.Settings.Default.wymagaAktualizacji = false;
                Nexo_Import_Kontrahentow_XLS.Properties.Settings.Default.Save();
            }

            if (e.Args.Any(a => a.StartsWith("-")))
            {
                StartWindow startWsadowy = new StartWindow(ArgumentyWsadowe(e.Args));
                if (!startWsadowy.UruchomionoWsadowo)
                    Shutdown();
                return;
            }

            LogManager.InicjalizujLogowanieDoPliku();
            new StartWindow(e.Args.Contains(UstawieniaGlobalne.FlagaDostosuj, StringComparer.OrdinalIgnoreCase)).Show();
        }

        /// <summary>
        /// "-klucz wartość" pairs; a flag without a value maps to "".
        /// </summary>
        private static Dictionary<string, string> ArgumentyWsadowe(string[] args)
        {
            var wynik = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                    continue;
                bool maWartosc = !FlagiWsadowe.Contains(args[i], StringComparer.OrdinalIgnoreCase) && i + 1 < args.Length;
                wynik[args[i]] = maWartosc ? args[++i] : "";
            }
            return wynik;
        }
    }
}
