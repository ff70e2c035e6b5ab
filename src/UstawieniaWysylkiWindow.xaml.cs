/*
 * Settings dialog for e-mail notifications. It loads SmtpSettings through the injected
 * SmtpSettingsManager when shown and copies field values into that same object before testing or
 * saving. It closes with DialogResult true only after a successful save. Testing sends a real
 * message with forceSend, so it works even when notifications are disabled and reports any failure
 * in a message box.
 */
using System;
using System.Windows;

namespace Nexo_Import_Kontrahentow_XLS
{
    public partial class UstawieniaWysylkiWindow : Window
    {
        private readonly SmtpSettingsManager _settingsManager;
        /// <summary>
        /// Null until Window_Loaded runs, and the button handlers rely on it.
        /// </summary>
        private SmtpSettings _settings;
        
        public UstawieniaWysylkiWindow(SmtpSettingsManager settingsManager)
        {
            InitializeComponent();
            this._settingsManager = settingsManager;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _settings = _settingsManager.Load();

            LoadSettingsToUi();
            btnTest.IsEnabled = true;
        }

        private void LoadSettingsToUi()
        {
            chkIsEnabled.IsChecked = _settings.IsEnabled;
            txtHost.Text = _settings.Host;
            txtPort.Text = _settings.Port.ToString();
            chkSsl.IsChecked = _settings.EnableSsl;
            txtUsername.Text = _settings.Username;
            // The password is decrypted here, and a value that cannot be decrypted shows as an
            // empty box.
            txtPassword.Password = _settings.Password;
            txtSenderEmail.Text = _settings.SenderEmail;
            txtRecipientEmail.Text = _settings.RecipientEmail;
        }

        private void SaveSettingsFromUi()
        {
            // An indeterminate checkbox state (null) counts as unchecked.
            _settings.IsEnabled = chkIsEnabled.IsChecked ?? false;
            _settings.Host = txtHost.Text;
            _settings.EnableSsl = chkSsl.IsChecked ?? false;
            _settings.Username = txtUsername.Text;
            _settings.Password = txtPassword.Password;
            _settings.SenderEmail = txtSenderEmail.Text;
            _settings.RecipientEmail = txtRecipientEmail.Text;

            // A port that is not an integer, for example "abc" or an empty box, falls back to 587.
            if (int.TryParse(txtPort.Text, out int port))
            {
                _settings.Port = port;
            }
            else
            {
                _settings.Port = 587;
            }
        }

        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            btnTest.IsEnabled = false;
            btnTest.Content = "Wysyłanie...";

            try
            {
                // Field values are copied into _settings before the test, so unsaved edits are
                // tested; the object changes in memory, but only Zapisz writes the file.
                SaveSettingsFromUi();

                // Checked here as well as in EmailSender so the user sees a warning instead of the
                // exception EmailSender would throw.
                if (string.IsNullOrEmpty(_settings.Host) ||
                    string.IsNullOrEmpty(_settings.SenderEmail) ||
                    string.IsNullOrEmpty(_settings.RecipientEmail))
                {
                    MessageBox.Show("Aby przetestować wysyłkę, musisz uzupełnić pola: Host, E-mail nadawcy oraz E-mail odbiorcy.", "Brak danych", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnTest.IsEnabled = true;
                    btnTest.Content = "Testuj wysyłkę";
                    return;
                }

                EmailSender emailSender = new EmailSender();
                // The returned bool can be ignored, because with forceSend and non-null settings
                // SendEmailAsync either returns true or throws.
                await emailSender.SendEmailAsync(
                    _settings,
                    "Wiadomość testowa z importera kontrahentów do Subiekta nexo PRO",
                    "To jest testowa wiadomość wysłana z importera kontrahentów do Subiekta nexo PRO.",
                    forceSend: true);

                MessageBox.Show("Wiadomość testowa wysłana pomyślnie!", "Test OK", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                string blad = "BŁĄD: Test wysyłki e-mail nie powiódł się: " + ex.Message;
                LogManager.Zaloguj(blad, false, ex);
                MessageBox.Show("Wysyłka nie powiodła się:\n\n" + ex.Message, "Błąd testu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path, so the button is re-enabled after success, failure or the
                // early return.
                btnTest.IsEnabled = true;
                btnTest.Content = "Testuj wysyłkę";
            }
        }

        private void btnZapisz_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveSettingsFromUi();

                // Save failures arrive as exceptions, are caught below and leave the window open.
                _settingsManager.Save(_settings);

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd zapisu ustawień: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnAnuluj_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; edits copied during a test stay only in this window's
            // settings object.
            DialogResult = false;
            Close();
        }
    }
}
