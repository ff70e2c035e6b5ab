using System;
using System.Text;

namespace Nexo_Import_Kontrahentow_XLS.Tools
{
    public static class OpisWyjatku
    {
        /// <summary>
        /// The message of the exception followed by the messages of its inner exceptions.
        /// </summary>
        public static string Pelny(Exception ex)
        {
            var opis = new StringBuilder(ex.Message);
            for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                opis.Append("\n--> ").Append(e.Message);
            return opis.ToString();
        }
    }
}
