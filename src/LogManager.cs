/*
 * Central logger: once InicjalizujLogowanieDoPliku has set a path, each entry is appended to a
 * per-run log file with a timestamp. Critical entries also show a tray balloon through
 * NotificationManager and send an e-mail through EmailSender, using settings read from disk at
 * that moment. Failures in these secondary channels are logged again as non-critical entries, so
 * Zaloguj recurses only one level and never raises a second notification. SmtpSettingsManager and
 * EmailSender also log through Zaloguj with czyKrytyczny set to false, which keeps the e-mail path
 * from re-entering itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;

namespace Nexo_Import_Kontrahentow_XLS
{
    public static class LogManager
    {
        public static string SciezkaDoLogow { get; private set; }
        /// <summary>
        /// Null means file logging is off; Zaloguj then skips the file write but still handles
        /// notifications.
        /// </summary>
        private static string sciezkaPlikuLoga;
        private static readonly object _logLock = new object();

        /// <summary>
        /// Created during type initialization, and its constructor creates the data directory.
        /// </summary>
        private static readonly SmtpSettingsManager _smtpSettingsManager = new SmtpSettingsManager();
        private static readonly EmailSender _emailSender = new EmailSender();

        /// <summary>
        /// Created lazily on the first critical entry, because its constructor uses the WPF
        /// dispatcher.
        /// </summary>
        private static NotificationManager _notificationManager = null;

        static LogManager()
        {
            SciezkaDoLogow = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "logi");
        }

        public static void InicjalizujLogowanieDoPliku(string prefix = "Log")
        {
            try
            {
                Directory.CreateDirectory(SciezkaDoLogow);

                // Each call creates one file named from the prefix and the local start time to the
                // second, following the pattern Prefix_yyyy-MM-dd_HH-mm-ss.log; two calls with the
                // same prefix in the same second append to the same file.
                string nazwaPliku = $"{prefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";
                sciezkaPlikuLoga = Path.Combine(SciezkaDoLogow, nazwaPliku);

                Zaloguj("--- Rozpoczęto logowanie (Tryb: " + prefix + ") ---", false);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Application",
                    "Błąd krytyczny loggera Nexo_Import_Kontrahentow_XLS: Nie można utworzyć pliku logu: " + ex.Message,
                    EventLogEntryType.Error);
                // This catch is reached on directory or path errors, because file write errors are
                // swallowed inside Zaloguj; the error goes to the Windows Event Log and file
                // logging is switched off.
                sciezkaPlikuLoga = null;
            }
        }

        public static void ZakonczLogowanieDoPliku()
        {
            sciezkaPlikuLoga = null;
        }

        public static void Zaloguj(string wiadomosc, bool czyKrytyczny = false, Exception ex = null)
        {
            SmtpSettings settings;
            // pelnaWiadomosc carries the timestamp and the exception message and is used for the
            // critical file entry and the e-mail body; a non-critical entry writes only the bare
            // text, without the exception details.
            string pelnaWiadomosc = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {wiadomosc}";
            string wiadomoscDoLogu = wiadomosc;
            if (ex != null)
            {
                pelnaWiadomosc += Environment.NewLine + "Szczegóły: " + ex.Message;
            }

            if (czyKrytyczny)
            {
                wiadomoscDoLogu = "!!! BŁĄD KRYTYCZNY !!! " + Environment.NewLine + pelnaWiadomosc;
            }

            // Zapis do pliku logu
            if (!string.IsNullOrEmpty(sciezkaPlikuLoga))
            {
                try
                {
                    string wpisDoPliku = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {wiadomoscDoLogu}{Environment.NewLine}";
                    // The lock serializes appends to the shared file from concurrent threads.
                    lock (_logLock)
                    {
                        File.AppendAllText(sciezkaPlikuLoga, wpisDoPliku);
                    }
                }
                catch (Exception) { /* Ignorujemy, by nie powodować pętli przy błędach logowania */ }
            }

            // Logika powiadomień TYLKO dla błędów krytycznych
            if (czyKrytyczny)
            {
                // 1. Wyślij powiadomienie systemowe (Tray)
                try
                {
                    if (_notificationManager == null)
                    {
                        _notificationManager = new NotificationManager();
                    }
                    // The balloon gets the bare message, without the timestamp or exception
                    // details.
                    _notificationManager.ShowNotification("Błąd importera kontrahentów do Subiekta nexo PRO", wiadomosc, ToolTipIcon.Error);
                }
                catch (Exception ex_toast)
                {
                    Zaloguj($"BŁĄD: Nie można pokazać powiadomienia systemowego: {ex_toast.Message}", false, ex_toast);
                }

                // 2. Wyślij e-mail
                try
                {
                    // Settings are reloaded for each critical entry, so changes saved in the
                    // settings window take effect without a restart. The send runs on the thread
                    // pool and this method blocks on it, which keeps it synchronous. Because
                    // forceSend is false, send failures come back as false rather than as
                    // exceptions.
                    settings = _smtpSettingsManager.Load();
                    
                    // Używamy Task.Run i blokowania dla asynchronicznej metody w synchronicznym kontekście
                    bool sent = Task.Run(async () => 
                        await _emailSender.SendEmailAsync(settings, "Błąd - Log z importera kontrahentów do Subiekta nexo PRO", pelnaWiadomosc, false))
                        .GetAwaiter().GetResult();

                    if (sent)
                    {
                        // This message and the warning below are logged as non-critical, so they
                        // reach only the file.
                        Zaloguj($"INFO: Wysłano e-mail z powiadomieniem o błędzie krytycznym na adres: {settings.RecipientEmail}");
                    }
                    else if (settings.IsEnabled)
                    {
                        // Jeśli settings.IsEnabled ale sent=false, wysyłka się nie powiodła
                        Zaloguj($"UWAGA: E-mail z powiadomieniem o błędzie krytycznym NIE został wysłany.");
                    }
                }
                catch (Exception ex_email)
                {
                    // Innerexception jest kluczowy dla diagnozowania błędów w Task.Run/GetResult
                    Exception realEx = ex_email.InnerException ?? ex_email;
                    Zaloguj($"BŁĄD: Nie można wysłać e-maila: {realEx.Message}", false, realEx);
                }
            }
        }
    }
}
