/*
 * Loads and saves SmtpSettings as smtp_settings.xml in the application data folder. A missing or
 * unreadable file makes Load return default settings, which leaves notifications disabled. Save
 * logs a failure and rethrows it so the calling window can report it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Nexo_Import_Kontrahentow_XLS  
{  
    public class SmtpSettingsManager  
    {  
        private readonly string _settingsFilePath;  

        public SmtpSettingsManager()  
        {  
            string folderDanych = UstawieniaGlobalne.SciezkaDoDanych;  
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folderDanych); // Upewnij się, że katalog istnieje  
            _settingsFilePath = Path.Combine(folderDanych, "smtp_settings.xml");  
        }  

        public SmtpSettings Load()  
        {  
            if (!File.Exists(_settingsFilePath))  
            {  
                return new SmtpSettings();  
            }  

            try  
            {  
                var serializer = new XmlSerializer(typeof(SmtpSettings));  
                using (var fs = new FileStream(_settingsFilePath, FileMode.Open, FileAccess.Read))  
                {  
                    return (SmtpSettings)serializer.Deserialize(fs);  
                }  
            }  
            catch (Exception ex)  
            {  
                string blad = "BŁĄD: Nie można wczytać ustawień SMTP: " + ex.Message;
                // Logged as non-critical because Load is itself called from LogManager's critical
                // path, where a critical entry would start another send.
                LogManager.Zaloguj(blad, false, ex); 
                return new SmtpSettings();  
            }  
        }  

        public void Save(SmtpSettings settings)  
        {  
            try  
            {  
                var serializer = new XmlSerializer(typeof(SmtpSettings));  
                // FileMode.Create replaces any existing file completely.
                using (var fs = new FileStream(_settingsFilePath, FileMode.Create, FileAccess.Write))  
                {  
                    serializer.Serialize(fs, settings);  
                }  
            }  
            catch (Exception ex)  
            {  
                string blad = "BŁĄD: Nie można zapisać ustawień SMTP: " + ex.Message;
                LogManager.Zaloguj(blad, false, ex); 
                // The original exception is kept as InnerException.
                throw new Exception("Błąd zapisu ustawień SMTP: " + ex.Message, ex); // Rzucamy dalej, by UI mógł wyświetlić błąd  
            }  
        }  
    }  
}
