/*
 * Holds the SMTP configuration that SmtpSettingsManager serializes to XML. The password is stored
 * only as EncryptedPassword, the Base64 text of Windows DPAPI output for the current user made
 * with a fixed entropy string. Password is excluded from serialization and encrypts or decrypts
 * that value on every access.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;  

namespace Nexo_Import_Kontrahentow_XLS  
{  
    [XmlType("SmtpSettings")]  
    public class SmtpSettings  
    {  
        // Publiczne właściwości, które będą serializowane  
        public bool IsEnabled { get; set; } = false;  
        public string Host { get; set; }
        /// <summary>
        /// These defaults apply when the XML omits an element or no file exists: disabled, port 587
        /// and SSL on.
        /// </summary>
        public int Port { get; set; } = 587;  
        public bool EnableSsl { get; set; } = true;  
        public string Username { get; set; }    
        public string SenderEmail { get; set; }  
        public string RecipientEmail { get; set; }
        public string EncryptedPassword { get; set; }  

        // Właściwość używana w kodzie, ale ignorowana w serializacji  
        [XmlIgnore]  
        public string Password  
        {  
            get  
            {  
                try  
                {  
                    if (string.IsNullOrEmpty(EncryptedPassword)) return "";  
                                
                    byte[] entropy = Encoding.UTF8.GetBytes("NexoImporterSalt");  
                    // CurrentUser scope means only the same Windows account can decrypt, so a
                    // settings file copied to another account yields an empty password.
                    byte[] odszyfrowane = ProtectedData.Unprotect(Convert.FromBase64String(EncryptedPassword), entropy, DataProtectionScope.CurrentUser);  
                    return Encoding.UTF8.GetString(odszyfrowane);  
                }  
                catch   
                {  
                    // Any failure, including malformed Base64, is reported as an empty password.
                    return ""; // Zwróć puste, jeśli odszyfrowanie się nie uda  
                }  
            }  
            set  
            {  
                try  
                {  
                    if (string.IsNullOrEmpty(value))  
                    {  
                        // Clearing the password removes the stored value, so the XML then omits
                        // it.
                        EncryptedPassword = null;  
                        return;  
                    }  
                                
                    byte[] entropy = Encoding.UTF8.GetBytes("NexoImporterSalt");  
                    byte[] zaszyfrowane = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), entropy, DataProtectionScope.CurrentUser);  
                    EncryptedPassword = Convert.ToBase64String(zaszyfrowane);  
                }  
                catch  
                {  
                    // W przypadku błędu szyfrowania hasło nie jest zapisywane  
                    EncryptedPassword = null;   
                }  
            }  
        }  
    }  
}
