// Replacement for the GenericParsing package's GenericParserAdapter (not served here): reads a delimited
// text file into a DataTable by handing the parsing on to CsvHelper (own code, not the real library).
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace GenericParsing
{
    /// <summary>
    /// Odczytuje plik tekstowy z separatorem do DataTable. Wszystkie wartości są tekstami;
    /// brakujące pola rekordu to "", nadmiarowe pola dodają kolumny.
    /// </summary>
    public class GenericParserAdapter : IDisposable
    {
        private string sciezka;
        private Encoding kodowanie = Encoding.UTF8;

        public GenericParserAdapter(string path)
        {
            sciezka = path;
        }

        /// <summary>Rozmiar bufora odczytu; przekazywany do CsvHelper, gdy większy od 0.</summary>
        public int MaxBufferSize { get; set; }

        /// <summary>Największa liczba wierszy danych; 0 = bez ograniczenia.</summary>
        public int MaxRows { get; set; }

        /// <summary>Separator kolumn; null = ','.</summary>
        public char? ColumnDelimiter { get; set; }

        /// <summary>Znak ograniczający tekst; null = pola nie są ujmowane w cudzysłów.</summary>
        public char? TextQualifier { get; set; }

        public bool FirstRowHasHeader { get; set; }

        public void SetDataSource(string path, Encoding encoding)
        {
            sciezka = path;
            kodowanie = encoding ?? Encoding.UTF8;
        }

        public DataTable GetDataTable()
        {
            char ogranicznik = TextQualifier ?? '"';
            CsvConfiguration konfiguracja = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = (ColumnDelimiter ?? ',').ToString(),
                Quote = ogranicznik,
                Escape = ogranicznik,
                Mode = TextQualifier.HasValue ? CsvMode.RFC4180 : CsvMode.NoEscape,
                HasHeaderRecord = FirstRowHasHeader,
                IgnoreBlankLines = true,
                BadDataFound = null,
                MissingFieldFound = null,
                DetectColumnCountChanges = false
            };
            if (MaxBufferSize > 0)
            {
                konfiguracja.BufferSize = MaxBufferSize;
            }

            DataTable tabela = new DataTable();
            using (StreamReader czytnik = new StreamReader(sciezka, kodowanie))
            using (CsvParser parser = new CsvParser(czytnik, konfiguracja))
            {
                bool naglowek = FirstRowHasHeader;
                int liczbaWierszy = 0;
                while (MaxRows <= 0 || liczbaWierszy < MaxRows)
                {
                    if (!parser.Read())
                    {
                        break;
                    }
                    string[] pola = parser.Record;

                    if (naglowek)
                    {
                        for (int i = 0; i < pola.Length; i++)
                        {
                            DodajKolumne(tabela, pola[i]);
                        }
                        naglowek = false;
                        continue;
                    }

                    while (tabela.Columns.Count < pola.Length)
                    {
                        DodajKolumne(tabela, "");
                    }

                    object[] wartosci = new object[tabela.Columns.Count];
                    for (int i = 0; i < wartosci.Length; i++)
                    {
                        wartosci[i] = i < pola.Length ? pola[i] : "";
                    }
                    tabela.Rows.Add(wartosci);
                    liczbaWierszy++;
                }
            }
            return tabela;
        }

        public void Dispose()
        {
            // Plik jest otwierany i zamykany w GetDataTable, więc nie ma czego zwalniać.
        }

        // Nazwy porównywane są bez rozróżniania wielkości liter (jak w DataTable).
        // Pusta nazwa dostaje "ColumnN" (N = numer kolumny), powtórzona - przyrostek "_2", "_3"...
        private static void DodajKolumne(DataTable tabela, string nazwa)
        {
            string podstawa = string.IsNullOrEmpty(nazwa) ? "Column" + (tabela.Columns.Count + 1) : nazwa;
            string unikalna = podstawa;
            int numer = 2;
            while (tabela.Columns.Contains(unikalna))
            {
                unikalna = podstawa + "_" + numer;
                numer++;
            }
            // DefaultValue "" - wiersze dodane przed tą kolumną też dostają "", a nie DBNull.
            DataColumn kolumna = new DataColumn(unikalna, typeof(string));
            kolumna.DefaultValue = "";
            tabela.Columns.Add(kolumna);
        }
    }
}
