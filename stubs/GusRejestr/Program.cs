// Stand-in for the company-register (GUS) service asked by stubs/GusGetterClient: answers
// GET /api/podmiot?nip=... with the company of that NIP from firmy.json, or 404 (not the real service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GusRejestr
{
    public static class Program
    {
        // Adres, który domyślnie wskazuje ustawienie GusGetterUrl programu.
        private const string Adres = "http://127.0.0.1:5187";

        public static void Main(string[] args)
        {
            // Klucz pliku to NIP z samych cyfr, wartość to pola DanePodmiotu tej firmy.
            Dictionary<string, JsonElement> firmy = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "firmy.json")));

            WebApplication app = WebApplication.CreateBuilder(args).Build();
            app.MapGet("/api/podmiot", (string nip) =>
            {
                string cyfry = new string((nip ?? "").Where(char.IsDigit).ToArray());
                return firmy.TryGetValue(cyfry, out JsonElement dane) ? Results.Json(dane) : Results.NotFound();
            });
            app.Run(Adres);
        }
    }
}
