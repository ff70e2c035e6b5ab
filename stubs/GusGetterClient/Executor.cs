// Replacement for the maker's GUS company-register client GusGetterClient: asks a configured HTTP service
// for a company by NIP and reads the JSON answer (own code, not the real library).
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace GusGetterClient
{
    /// <summary>
    /// Klient usługi rejestru GUS: GET url?nip=... z nagłówkiem "Authorization: Bearer token".
    /// 404 daje null, inne błędne statusy zgłaszają wyjątek, odpowiedź JSON jest mapowana na DanePodmiotu.
    /// </summary>
    public class Executor
    {
        private static readonly HttpClient Klient = new HttpClient();

        private static readonly JsonSerializerOptions OpcjeJson = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        private readonly string url;
        private readonly string token;

        public Executor(string url, string token)
        {
            this.url = url;
            this.token = token;
        }

        public async Task<DanePodmiotu> GetByNIP(string nip)
        {
            string separator = url.Contains("?") ? "&" : "?";
            string adres = url + separator + "nip=" + Uri.EscapeDataString(nip);

            using (HttpRequestMessage zadanie = new HttpRequestMessage(HttpMethod.Get, adres))
            {
                if (!string.IsNullOrEmpty(token))
                {
                    zadanie.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                using (HttpResponseMessage odpowiedz = await Klient.SendAsync(zadanie).ConfigureAwait(false))
                {
                    if (odpowiedz.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    odpowiedz.EnsureSuccessStatusCode();

                    string tresc = await odpowiedz.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(tresc))
                    {
                        return null;
                    }
                    return JsonSerializer.Deserialize<DanePodmiotu>(tresc, OpcjeJson);
                }
            }
        }
    }
}
