/*
 * Sends a plain-text notification e-mail over SMTP using values from SmtpSettings, with a
 * 60-second limit on each send. While a send is in progress, the process-wide ServicePointManager
 * certificate callback is replaced with one that accepts only certificates without policy errors.
 * A static counter under a lock lets overlapping sends share that callback, and the previous
 * callback is restored when the last send ends. The forceSend flag chooses how errors are
 * reported: with it, a disabled configuration is still sent and failures after the null check are
 * thrown to the caller; without it, failures are logged through LogManager and returned as false.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Nexo_Import_Kontrahentow_XLS  
{  
    public class EmailSender  
    {
        /// <summary>
        /// Guards both _wysylekWTrakcie and _oryginalnyCallbackTls, which are static and so shared
        /// by all EmailSender instances.
        /// </summary>
        private static readonly object _zamekTls = new object();
        private const int TIMEOUT_SMTP_MS = 60000;
        private static int _wysylekWTrakcie;
        private static RemoteCertificateValidationCallback _oryginalnyCallbackTls;

        /// <summary>
        /// Rejestruje na czas jednej wysyłki e-mail walidację certyfikatu TLS,
        /// która przyjmuje wyłącznie certyfikaty bez błędów. Licznik pozwala na
        /// wysyłki współbieżne ze sobą oraz przywraca poprzednią walidację
        /// dopiero po zakończeniu ostatniej z nich.
        /// </summary>
        private static IDisposable ZWalidacjaCertyfikatu()
        {
            lock (_zamekTls)
            {
                // This is a post-increment, so only the send that moves the counter from 0 to 1
                // saves the current callback and installs the strict one; concurrent later sends
                // only raise the count.
                if (_wysylekWTrakcie++ == 0)
                {
                    _oryginalnyCallbackTls = ServicePointManager.ServerCertificateValidationCallback;
                    ServicePointManager.ServerCertificateValidationCallback =
                        delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                        {
                            return sslPolicyErrors == SslPolicyErrors.None;
                        };
                }
            }

            // Each call, including one that did not install the callback, returns a guard whose
            // Dispose decrements the counter, so each call is paired with one Dispose.
            return new PrzywrocWalidacje();
        }

        private sealed class PrzywrocWalidacje : IDisposable
        {
            public void Dispose()
            {
                lock (_zamekTls)
                {
                    // The counter is not decremented below zero, and when it reaches zero the
                    // callback saved by the first send is put back.
                    if (_wysylekWTrakcie > 0 && --_wysylekWTrakcie == 0)
                        ServicePointManager.ServerCertificateValidationCallback = _oryginalnyCallbackTls;
                }
            }
        }

        public async Task<bool> SendEmailAsync(SmtpSettings settings, string subject, string body, bool forceSend = false)  
        {  
            // A null configuration returns false even with forceSend; a disabled one returns false
            // unless forceSend is set.
            if (settings == null || (!settings.IsEnabled && !forceSend))  
            {  
                return false;  
            }  

            if (string.IsNullOrEmpty(settings.Host) ||   
                string.IsNullOrEmpty(settings.SenderEmail) ||   
                string.IsNullOrEmpty(settings.RecipientEmail))  
            {  
                string blad = "BŁĄD E-MAIL: Host, Nadawca lub Odbiorca nie jest skonfigurowany.";
                LogManager.Zaloguj(blad, false);

                if (forceSend)
                {
                    throw new InvalidOperationException("Konfiguracja SMTP jest niekompletna. Uzupełnij pola Host, Nadawca i Odbiorca.");
                }
                return false;  
            }  
 
            try
            {
                // The certificate guard is taken before the client is created and released after
                // the client is disposed, so the strict validation covers the whole connection.
                using (ZWalidacjaCertyfikatu())
                using (SmtpClient smtpClient = new SmtpClient(settings.Host, settings.Port))
                {
                    smtpClient.EnableSsl = settings.EnableSsl;

                    // Without a user name no credentials are set, and the client keeps its default
                    // credential behaviour.
                    if (!string.IsNullOrEmpty(settings.Username))
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential(settings.Username, settings.Password);
                    }

                    using (MailMessage mailMessage = new MailMessage())
                    {
                        mailMessage.From = new MailAddress(settings.SenderEmail);

                        string listaOdbiorcow = settings.RecipientEmail.Trim().TrimEnd(';', ',');

                        if (listaOdbiorcow.IndexOf('<') < 0 && listaOdbiorcow.IndexOf('"') < 0)
                            listaOdbiorcow = listaOdbiorcow.Replace(';', ',');

                        mailMessage.To.Add(listaOdbiorcow);

                        mailMessage.Subject = subject;
                        mailMessage.Body = body;
                        mailMessage.IsBodyHtml = false;

                        // The Message-ID combines a new GUID in 32-digit hex form with the
                        // sender's domain, for example <…@example.com> for a sender at
                        // example.com.
                        mailMessage.Headers.Add("Message-ID", $"<{Guid.NewGuid():N}@{mailMessage.From.Host}>");

                        using (var limitCzasu = new CancellationTokenSource(TIMEOUT_SMTP_MS))
                            await smtpClient.SendMailAsync(mailMessage, limitCzasu.Token).ConfigureAwait(false);
                    }
                }
                return true;  
            }
            catch (OperationCanceledException)
            {
                // This catch is reached when the 60-second token cancels the send, since
                // TaskCanceledException also derives from OperationCanceledException; the text
                // reports 60000 / 1000 = 60 s.
                string opisBledu = $"serwer SMTP {settings.Host}:{settings.Port} nie odpowiedział w ciągu {TIMEOUT_SMTP_MS / 1000} s";
                LogManager.Zaloguj("KRYTYCZNY BŁĄD E-MAIL: " + opisBledu + ".", false);

                if (forceSend)
                {
                    throw new TimeoutException("Nie udało się wysłać wiadomości — " + opisBledu + ".");
                }
                return false;
            }
            catch (Exception ex)
            {
                string opisBledu = "Nie można wysłać wiadomości: " + ex.Message;
                LogManager.Zaloguj("KRYTYCZNY BŁĄD E-MAIL: " + opisBledu, false, ex);  

                if (forceSend)  
                {  
                    // With forceSend the original exception is rethrown with its stack trace, so
                    // the settings window can show its message.
                    throw;  
                }  
                return false;  
            }  
        }   
    }  
}  
