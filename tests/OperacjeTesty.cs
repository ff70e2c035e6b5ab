/*
 * Drives the import engine end to end against the sphere inherited from TestySfery. Each test
 * builds or finds a contractor and feeds cells through Wiersz, znajdzCeche or PrzypiszOddzial. It
 * then saves with Zapisz or deletes with Usun, and reads the stored Podmiot back by id to check
 * the effect. An empty returned message counts as success throughout. Update tests set
 * wyszukiwacz.kluczUpdatu before handling a row. The grid test checks only the change
 * notifications of SchematRow.
 */
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using Xunit;

namespace Nexo_Import_Kontrahentow_XLS.Tests
{
    /// <summary>
    /// Import, update, delete and branches, through the engine as the workers join it, and the
    /// mapping grid's rows.
    /// </summary>
    public class OperacjeTesty : TestySfery
    {
        [Fact]
        public void Schemat_ZmianaListyIPolaPowiadamiaSiatke()
        {
            // Both setters must raise PropertyChanged with their own names, in the order they are
            // assigned.
            var wiersz = new SchematRow();
            var zmienione = new List<string>();
            wiersz.PropertyChanged += (s, e) => zmienione.Add(e.PropertyName);

            // The options list is set first, so the chosen value "NIP" is already one of them.
            wiersz.ListaPolTw = new List<string> { "---", "NIP" };
            wiersz.WybranePole = "NIP";

            Assert.Equal(new[] { "ListaPolTw", "WybranePole" }, zmienione);
        }

        [Fact]
        public void Import_NowyKontrahentZWiersza()
        {
            IPodmiot podmiot = wyszukiwacz.utworzPodmiot("Firma");
            // Cells come as name/value pairs. The "---" column is an unmapped column, and its
            // value must be ignored without adding a message. The NIP cell "123-456-32-18" must
            // read back as "1234563218" from NIPSformatowany.
            Assert.Equal("", Wiersz(podmiot, true, "Symbol", "ACME", "Nazwa", "Acme", "NIP", "123-456-32-18", "Miejscowość", "Kraków", "Telefon", "600 100 200", "---", "cokolwiek"));
            Assert.True(podmiot.Zapisz());

            // The import test passed true for the freshly created contractor; the update tests
            // below pass false for one found in the store.
            Podmiot zapisany = wyszukiwacz.managerPodmiotow.Dane.WyszukajWgNazwy("Acme").Single();
            Assert.Equal("ACME", zapisany.Sygnatura.PelnaSygnatura);
            Assert.Equal("1234563218", zapisany.NIPSformatowany);
            Assert.Equal("Kraków", zapisany.AdresPodstawowy.Szczegoly.Miejscowosc);
            Assert.Equal("600 100 200", zapisany.Kontakty.Single().Wartosc);
        }

        [Fact]
        public void Aktualizacja_KontrahentZnalezionyPoSymbolu()
        {
            // The import puts the contractor in group "Odbiorcy", so the later "Dostawcy" cell
            // proves the group is reassigned.
            int id = Importuj("Symbol", "ACME", "Nazwa", "Acme", "Grupa", "Odbiorcy").Id;
            // kluczUpdatu names the column that identifies the existing contractor; here the
            // Symbol cell "ACME" matches the imported one.
            wyszukiwacz.kluczUpdatu = "Symbol";

            IPodmiot podmiot = wyszukiwacz.managerPodmiotow.Znajdz("ACME");
            Assert.Equal("", Wiersz(podmiot, false, "Symbol", "ACME", "Nazwa Pełna", "Acme sp. z o.o.", "Grupa", "Dostawcy"));
            Assert.True(podmiot.Zapisz());

            Podmiot zapisany = Odczytaj(id);
            Assert.Equal("Acme sp. z o.o.", zapisany.Nazwa);
            Assert.Equal("Dostawcy", zapisany.Grupa.Nazwa);
            // Single proves the row changed the found record instead of adding a second
            // contractor.
            Assert.Single(wyszukiwacz.managerPodmiotow.Dane.Wszystkie());
        }

        [Fact]
        public void Aktualizacja_KomorkaKluczaNieJestZapisywanaPonownie()
        {
            int id = Importuj("Nazwa", "Acme", "NIP", "123-456-32-18").Id;
            wyszukiwacz.kluczUpdatu = "NIP";

            // The key cell holds the digits-only form, while the import stored the dashed form.
            // The stored NIP still reads "123-456-32-18" afterwards, so the cell named by
            // kluczUpdatu is skipped rather than rewritten.
            string nip = "1234563218";
            Podmiot znaleziony = wyszukiwacz.managerPodmiotow.Dane.Wszystkie().Single(x => x.NIPSformatowany == nip);
            IPodmiot podmiot = wyszukiwacz.managerPodmiotow.Znajdz(znaleziony);
            Assert.Equal("", Wiersz(podmiot, false, "NIP", nip, "Nazwa", "Acme Polska"));
            Assert.True(podmiot.Zapisz());

            Assert.Equal("123-456-32-18", Odczytaj(id).NIP);
            Assert.Equal("Acme Polska", Odczytaj(id).NazwaSkrocona);
        }

        [Fact]
        public void Usuwanie_UsunOznaczaAUsunUsuwa()
        {
            int id = Importuj("Nazwa", "Acme", "NIPUE", "DE123456789").Id;

            Podmiot znaleziony = wyszukiwacz.managerPodmiotow.Dane.Wszystkie().ToList().FirstOrDefault(p => p.NIPUE == "DE123456789");
            IPodmiot podmiot = wyszukiwacz.managerPodmiotow.Znajdz(znaleziony);
            // The "Usuń" cell only flags the report item with usun and leaves the entity
            // unmodified. The caller performs the deletion, after which Odczytaj returns null.
            PozycjaRaportu pozycja = wyszukiwacz.znajdzCeche("Usuń", "Tak", podmiot, false);
            Assert.True(pozycja.usun);
            Assert.False(podmiot.Zmodyfikowany);
            Assert.True(podmiot.Usun());

            Assert.Null(Odczytaj(id));
        }

        [Fact]
        public void Oddzialy_PrzypiszOddzialAPotemOddzialUsun()
        {
            // The branch is found once by its NIP digits "5260001246" and once by the lower-case
            // symbol "filia". Both calls end in a single relation carrying F1, Platnik, JST and
            // StosujCenyOddzialu together.
            Importuj("Symbol", "FILIA", "Nazwa", "Filia", "NIP", "526-000-12-46");
            int id = Importuj("Symbol", "CENTRALA", "Nazwa", "Centrala").Id;
            IPodmiot centrala = wyszukiwacz.managerPodmiotow.Znajdz("CENTRALA");

            Assert.Equal("", wyszukiwacz.PrzypiszOddzial(centrala, new DaneOddzialu { Podmiot = "5260001246", IdentyfikatorWewnetrzny = "F1", Platnik = true, RodzajPowiazania = RodzajPowiazaniaPodmiotu.JST }));
            Assert.Equal("", wyszukiwacz.PrzypiszOddzial(centrala, new DaneOddzialu { Podmiot = "filia", StosujCenyOddzialu = true }));
            // An unknown branch yields this message, ending in a newline, and adds no relation.
            Assert.Equal("Nie znaleziono podmiotu oddziału (BRAK).\n", wyszukiwacz.PrzypiszOddzial(centrala, new DaneOddzialu { Podmiot = "BRAK" }));
            Assert.True(centrala.Zapisz());

            OdbiorcaPodmiotu relacja = Odczytaj(id).PodmiotyPodrzedne.Single();
            Assert.Same(wyszukiwacz.managerPodmiotow.Dane.WyszukajWgNazwy("Filia").Single(), relacja.PodmiotPodrzedny);
            Assert.Equal("F1", relacja.IdentyfikatorWewnetrzny);
            Assert.True(relacja.Platnik);
            Assert.True(relacja.StosujCenyOddzialu);
            Assert.Equal(RodzajPowiazaniaPodmiotu.JST, relacja.Rodzaj);

            // The contractor is fetched again after saving, then the branch is removed by its
            // symbol through the "Oddział-Usuń" cell.
            centrala = wyszukiwacz.managerPodmiotow.Znajdz("CENTRALA");
            Assert.Equal("", wyszukiwacz.znajdzCeche("Oddział-Usuń", "FILIA", centrala, false).wiadomosc);
            Assert.True(centrala.Zapisz());
            Assert.Empty(Odczytaj(id).PodmiotyPodrzedne);
        }
    }
}
