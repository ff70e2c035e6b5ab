/*
 * Fills an accounting business entity (podmiot) from one spreadsheet row and keeps the user's
 * import profiles on disk. PobierzDanePriorytetowe and PobierzNIPzPliku read row cells from
 * dTable. For each column they look up the field the user picked in the dataGridView1 row at the
 * same index, so the two must stay aligned column for column. The bank account, contact and extra
 * address from the row are validated, added to the podmiot, and problems are appended to the
 * operation's Bledy text instead of being thrown. UstawDanePobraneZGus sends each field of a GUS
 * register response through Wyszukiwacz.znajdzCeche. The profile methods share sciezkaDoProfili,
 * which InicjalizujMenadzerProfili must set before WczytajProfileZDysku or ZapiszProfileNaDysku
 * run.
 */
using GenericParsing;
using GusGetterClient;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.DaneDomyslne;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.Waluty;
using Microsoft.Win32;
using System;
using OfficeOpenXml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Drawing;
using System.Net.Http;
using Microsoft.Web.WebView2.Core;
using System.Web;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Data.SqlClient;
using Microsoft.VisualBasic;
using Button = System.Windows.Controls.Button;
using Color = System.Drawing.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using Microsoft.CSharp.RuntimeBinder;
using static System.Resources.ResXFileRef;

namespace Nexo_Import_Kontrahentow_XLS
{
	public partial class MainWindow : System.Windows.Window
	{
		private bool isProgrammaticChange = false; // Para el combobox
		/// <summary>
		/// Full path of profile.xml inside UstawieniaGlobalne.SciezkaDoDanych, set only by
		/// InicjalizujMenadzerProfili; until then it is null and a save fails inside its own catch
		/// with a message box.
		/// </summary>
		private string sciezkaDoProfili;
		private readonly string _batchProfileName;
		private readonly string _batchAction;

		const string PoleOddzialPodmiot = "Oddział-Podmiot";
		const string PoleOddzialIdWewnetrzne = "Oddział-ID wewnętrzne";
		const string PoleOddzialRodzaj = "Oddział-Rodzaj powiązania";
		const string PoleOddzialPlatnik = "Oddział-Płatnik";
		const string PoleOddzialStosujCeny = "Oddział-Stosuj ceny oddziału";
		const string PoleOddzialUsun = "Oddział-Usuń";

		OleDbConnection excelConn;
		Uchwyt sfera;
		/// <summary>
		/// Supplies the contact kinds (Telefon, Email, GaduGadu and so on) assigned to new contacts
		/// in PobierzDanePriorytetowe, so it must be set before that method runs.
		/// </summary>
		IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager;
		/// <summary>
		/// Supplies the Korespondencyjny and DoWysylki address types used when
		/// PobierzDanePriorytetowe adds an extra address.
		/// </summary>
		ITypyAdresowDaneDomyslne typyAdresow;
		/// <summary>
		/// Searched for an active currency by symbol or name when a bank account from the row names
		/// one.
		/// </summary>
		IWaluty waluty;
		/// <summary>
		/// Searched by province name for the extra address's Wojewodztwo.
		/// </summary>
		IWojewodztwa wojewodztwa;
		bool demo = false;

		public bool bladSubiekta = false;
		public RaportWindow raportWindow;

		private bool czyJestNowszaWersja = false;



		#region Przypisanie rzeczy wczytanych z Nexo

		/// <summary>
		/// Parameter k is the dTable row index and wdBG collects the error text. The method assumes
		/// dataGridView1.Items holds one DGVRow per dTable column. Defaults apply when a column is
		/// absent or blank: contact kind telefon, address type korespondencyjny, and both primary
		/// flags true.
		/// </summary>
		private void PobierzDanePriorytetowe(
		  IPodmiot podmiot,
		  WynikOperacji wdBG,
		  int k)
		{
			string rachunekNumer = null;
			string rachunekNazwa = null;
			string rachunekWaluta = null;
			bool czyRachunekPodstawowy = true;
			string kontaktRodzaj = "telefon";
			string kontaktWartosc = null;
			bool kontaktPodstawowy = true;
			string kontaktKomentarz = null;
			string dodAdrNazwa = null;
			string dodAdrUlica = null;
			string dodAdrNrDomu = null;
			string dodAdrNrLokalu = null;
			string dodAdrKodPocztowy = null;
			string dodAdrMiejscowosc = null;
			string dodAdrPoczta = null;
			string dodAdrWoj = null;
			string dodAdrTyp = "korespondencyjny";
			// Every column is tested against the field names in turn, and columns mapped to no
			// known field are ignored. If two columns map to the same field, the later column's
			// value wins.
			for (int index = 0; index < dTable.Columns.Count; ++index)
			{
				if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Rachunek Numer"))
				{
					// A DBNull cell turns into "" through ToString, so a mapped but empty cell
					// gives an empty string, not null; later null checks rely on this difference.
					rachunekNumer = dTable.Rows[k].ItemArray[index].ToString();
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Rachunek Nazwa"))
				{
					rachunekNazwa = dTable.Rows[k].ItemArray[index].ToString();
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Rachunek Waluta"))
				{
					rachunekWaluta = dTable.Rows[k].ItemArray[index].ToString();
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Rachunek Czy Podstawowy"))
				{
					string val = dTable.Rows[k].ItemArray[index].ToString();
					if (!string.IsNullOrWhiteSpace(val))
					{
						// Only these spellings are accepted, compared case-insensitively except
						// the digits. For example, "TAK" gives true and "0" gives false. " 1" with
						// a space falls to the error branch and keeps the default true.
						if (val.ToLower() == "tak" || val.ToLower() == "true" || val == "1")
							czyRachunekPodstawowy = true;
						else if (val.ToLower() == "nie" || val.ToLower() == "false" || val == "0")
							czyRachunekPodstawowy = false;
						else
							wdBG.Bledy += "Nieprawidłowa wartość Rachunek Czy Podstawowy. Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0).\n";
					}
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Kontakt Wartość"))
				{
					kontaktWartosc = dTable.Rows[k].ItemArray[index].ToString();
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Kontakt Komentarz"))
				{
					kontaktKomentarz = dTable.Rows[k].ItemArray[index].ToString();
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Kontakt Czy Podstawowy"))
				{
					string val = dTable.Rows[k].ItemArray[index].ToString();
					if (!string.IsNullOrWhiteSpace(val))
					{
						if (val.ToLower() == "tak" || val.ToLower() == "true" || val == "1")
							kontaktPodstawowy = true;
						else if (val.ToLower() == "nie" || val.ToLower() == "false" || val == "0")
							kontaktPodstawowy = false;
						else
							wdBG.Bledy += "Nieprawidłowa wartość Kontakt Czy Podstawowy. Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0).\n";
					}
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("Kontakt Rodzaj"))
				{
					string rodzaj = dTable.Rows[k].ItemArray[index].ToString();
					if (!string.IsNullOrWhiteSpace(rodzaj))
					{
						// Normalises the spelling to one of six canonical names, so "Email" or
						// "MAIL" become "e-mail". An unknown value adds an error and keeps the
						// default "telefon".
						if (rodzaj.ToLower() == "telefon")
							kontaktRodzaj = "telefon";
						else if (rodzaj.ToLower() == "e-mail" || rodzaj.ToLower() == "email" || rodzaj.ToLower() == "mail")
							kontaktRodzaj = "e-mail";
						else if (rodzaj.ToLower() == "gg" || rodzaj.ToLower() == "gadugadu")
							kontaktRodzaj = "gg";
						else if (rodzaj.ToLower() == "fax")
							kontaktRodzaj = "fax";
						else if (rodzaj.ToLower() == "skype")
							kontaktRodzaj = "skype";
						else if (rodzaj.ToLower() == "strona internetowa" || rodzaj.ToLower() == "www")
							kontaktRodzaj = "strona internetowa";
						else
							wdBG.Bledy += "Nieprawidłowa wartość Kontakt Rodzaj. Dopuszczalne wartości sprawdź w instrukcji.\n";
					}
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresNazwa"))
				{
					dodAdrNazwa = dTable.Rows[k].ItemArray[index].ToString();
					// Extra-address values are cut to fixed lengths: name 128, street, town,
					// province and post office 64, house number 9, flat number and postcode 10. A
					// 130-character name keeps its first 128 characters.
					if (dodAdrNazwa.Length > 128)
						dodAdrNazwa = dodAdrNazwa.Substring(0, 128);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresUlica"))
				{
					dodAdrUlica = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrUlica.Length > 64)
						dodAdrUlica = dodAdrUlica.Substring(0, 64);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresNrDomu"))
				{
					dodAdrNrDomu = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrNrDomu.Length > 9)
						dodAdrNrDomu = dodAdrNrDomu.Substring(0, 9);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresNrLokalu"))
				{
					dodAdrNrLokalu = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrNrLokalu.Length > 10)
						dodAdrNrLokalu = dodAdrNrLokalu.Substring(0, 10);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresKodPocztowy"))
				{
					dodAdrKodPocztowy = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrKodPocztowy.Length > 10)
						dodAdrKodPocztowy = dodAdrKodPocztowy.Substring(0, 10);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresMiejscowość"))
				{
					dodAdrMiejscowosc = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrMiejscowosc.Length > 64)
						dodAdrMiejscowosc = dodAdrMiejscowosc.Substring(0, 64);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresWojewództwo"))
				{
					dodAdrWoj = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrWoj.Length > 64)
						dodAdrWoj = dodAdrWoj.Substring(0, 64);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresPoczta"))
				{
					dodAdrPoczta = dTable.Rows[k].ItemArray[index].ToString();
					if (dodAdrPoczta.Length > 64)
						dodAdrPoczta = dodAdrPoczta.Substring(0, 64);
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresTypAdresu"))
				{
					string val = dTable.Rows[k].ItemArray[index].ToString();
					if (!string.IsNullOrWhiteSpace(val))
					{
						// Only a "korespondencyjny" value or one of the four shipping spellings,
						// case-insensitive, is accepted. Anything else adds an error and leaves
						// the type korespondencyjny.
						if (val.ToLower() == "korespondencyjny")
							dodAdrTyp = "korespondencyjny";
						else if (val.ToLower() == "do wysyłki" || val.ToLower() == "do wysylki" || val.ToLower() == "wysylkowy" || val.ToLower() == "wysyłkowy")
							dodAdrTyp = "do wysyłki";
						else
							wdBG.Bledy += "Nieprawidłowa wartość DodatkowyAdresTypAdresu. Dopuszczalne wartości, to: korespondencyjny, do wysyłki, wysylkowy.\n";
					}
				}
				else if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("DodatkowyAdresPocztaCzyPodstawowy"))
				{
					string val = dTable.Rows[k].ItemArray[index].ToString();
					if (!string.IsNullOrWhiteSpace(val) && !(val.ToLower() == "tak") && !(val.ToLower() == "true") && !(val == "1") && !(val.ToLower() == "nie") && !(val.ToLower() == "false") && !(val == "0"))
						wdBG.Bledy += "Nieprawidłowa wartość DodatkowyAdresPocztaCzyPodstawowy. Dopuszczalne wartości, to: Tak, True, 1, Nie, False, 0).\n";
				}
			}
			// An account is created only when both name and number are non-blank. When only one is
			// given, one of the two messages below is written instead.
			if (!string.IsNullOrWhiteSpace(rachunekNazwa) && !string.IsNullOrWhiteSpace(rachunekNumer))
			{
				RachunekBankowy rachunek = new RachunekBankowy();
				// Duplicate test against the entity's existing accounts: the same name
				// case-insensitively, or the same number once spaces and hyphens are removed. For
				// example, a cell "12 3456-78" matches a stored NumerBezSeparatorow of "12345678".
				if (podmiot.Dane.Rachunki.FirstOrDefault(x =>
				   {
					   if (x.Nazwa.ToLower() == rachunekNazwa.ToLower())
						   return true;
					   return x.NumerBezSeparatorow.ToLower() == rachunekNumer.ToLower().Replace(" ", "").Replace("-", "");
				   }) == null)
				{
					// The account object exists from the line above, but it joins the collection
					// only here, when no duplicate was found.
					podmiot.Dane.Rachunki.Add(rachunek);
					rachunek.Nazwa = rachunekNazwa;
					rachunek.Numer = rachunekNumer;
					if (!string.IsNullOrWhiteSpace(rachunekWaluta))
					{
						// Only active currencies are considered, matched on Symbol or Nazwa
						// without regard to case. On no match the account keeps whatever currency
						// it has and a message is added.
						Waluta waluta = waluty.Dane.Wszystkie().FirstOrDefault<Waluta>(x => x.Aktywna && (x.Symbol.ToLower() == rachunekWaluta.ToLower() || x.Nazwa.ToLower() == rachunekWaluta.ToLower()));
						if (waluta != null)
							rachunek.Waluta = waluta;
						else
							wdBG.Bledy = wdBG.Bledy + "Nie znaleziono takiej waluty dla rachunku (" + rachunekWaluta + "). Przypisano domyślną.\n";
					}
					// Because the flag defaults to true, a new account becomes the primary one
					// unless a Rachunek Czy Podstawowy column says otherwise.
					if (czyRachunekPodstawowy)
					{
						podmiot.Dane.RachunekPodstawowy = rachunek;
					}
				}
				else
					wdBG.Bledy += "Istnieje już rachunek bankowy o takiej nazwie lub numerze, przypisany do tego podmiotu.\n";
			}
			else if (!string.IsNullOrEmpty(rachunekNazwa) && string.IsNullOrWhiteSpace(rachunekNumer))
				wdBG.Bledy += "Podano nazwę rachunku bankowego, ale nie wskazano numeru rachunku lub jest on pusty.\n";
			else if (string.IsNullOrEmpty(rachunekNazwa) && !string.IsNullOrWhiteSpace(rachunekNumer))
				wdBG.Bledy += "Podano numer rachunku bankowego, ale nie wskazano nazwy rachunku lub jest ona pusta.\n";
			if (!string.IsNullOrWhiteSpace(kontaktWartosc))
			{
				// An existing contact is reused when its value matches after trimming and
				// lowercasing and its kind's Nazwa equals the normalised kind string. In that case
				// only its value, primary flag and comment are updated below.
				Kontakt kontakt = podmiot.Dane.Kontakty.Where(x =>
				{
					if (x.Wartosc.ToLower().Trim() == kontaktWartosc.ToLower().Trim())
						return x.Rodzaj.Nazwa.ToLower() == kontaktRodzaj.ToLower();
					return false;
				}).FirstOrDefault();
				if (kontakt == null)
				{
					// A new contact is linked both ways, with Podmiot set and added to Kontakty,
					// and its kind is taken from rodzajeKontaktuManager by the normalised name.
					kontakt = new Kontakt();
					kontakt.Podmiot = podmiot.Dane;
					podmiot.Dane.Kontakty.Add(kontakt);
					if (kontaktRodzaj == "telefon")
						kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
					else if (kontaktRodzaj == "e-mail")
						kontakt.Rodzaj = rodzajeKontaktuManager.Email;
					else if (kontaktRodzaj == "gg")
						kontakt.Rodzaj = rodzajeKontaktuManager.GaduGadu;
					else if (kontaktRodzaj == "fax")
						kontakt.Rodzaj = rodzajeKontaktuManager.Fax;
					else if (kontaktRodzaj == "skype")
						kontakt.Rodzaj = rodzajeKontaktuManager.Skype;
					else if (kontaktRodzaj == "strona internetowa")
						kontakt.Rodzaj = rodzajeKontaktuManager.StronaInternetowa;
					else
					{
						kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
						wdBG.Bledy += "Nie wybrano rodzaju kontaktu, dlatego przypisano domyślny (telefon).\n";
					}
				}
				// The raw cell text is stored, untrimmed, even on a matched contact whose stored
				// value differed only in case or surrounding spaces.
				kontakt.Wartosc = kontaktWartosc;
				kontakt.Podstawowy = kontaktPodstawowy;
				// A blank comment cell leaves any existing comment on a matched contact untouched.
				if (!string.IsNullOrWhiteSpace(kontaktKomentarz))
				{
					kontakt.Komentarz = kontaktKomentarz;
				}
			}
			// An extra address is added whenever any one of its fields is non-blank. Each call
			// adds a new address, with no search for an existing one.
			if (!string.IsNullOrWhiteSpace(dodAdrNazwa) || !string.IsNullOrWhiteSpace(dodAdrUlica) || !string.IsNullOrWhiteSpace(dodAdrNrDomu) || !string.IsNullOrWhiteSpace(dodAdrNrLokalu) || !string.IsNullOrWhiteSpace(dodAdrKodPocztowy) || !string.IsNullOrWhiteSpace(dodAdrMiejscowosc) || !string.IsNullOrWhiteSpace(dodAdrWoj) || !string.IsNullOrWhiteSpace(dodAdrPoczta))
			{
				AdresPodmiotu adres = dodAdrTyp == "korespondencyjny" ? podmiot.DodajAdres(typyAdresow.Korespondencyjny) : podmiot.DodajAdres(typyAdresow.DoWysylki);
				// These tests are null tests, not blank tests. A mapped but empty column writes ""
				// over the new address's value, while an unmapped field is left alone.
				if (dodAdrNazwa != null)
					adres.Szczegoly.Adres.Nazwa = dodAdrNazwa;
				if (dodAdrUlica != null)
					adres.Szczegoly.Ulica = dodAdrUlica;
				if (dodAdrNrDomu != null)
					adres.Szczegoly.NrDomu = dodAdrNrDomu;
				if (dodAdrNrLokalu != null)
					adres.Szczegoly.NrLokalu = dodAdrNrLokalu;
				if (dodAdrKodPocztowy != null)
					adres.Szczegoly.KodPocztowy = dodAdrKodPocztowy;
				if (dodAdrMiejscowosc != null)
					adres.Szczegoly.Miejscowosc = dodAdrMiejscowosc;
				if (dodAdrPoczta != null)
					adres.Szczegoly.Poczta = dodAdrPoczta;
				if (!string.IsNullOrWhiteSpace(dodAdrWoj))
				{
					// The province is matched by exact name without regard to case. On no match
					// only a message is added and the address keeps no province.
					Wojewodztwo wojewodztwo = wojewodztwa.Dane.Wszystkie().Where<Wojewodztwo>(w => w.Nazwa.ToLower() == dodAdrWoj.ToLower()).FirstOrDefault<Wojewodztwo>();
					if (wojewodztwo != null)
					{
						adres.Szczegoly.Wojewodztwo = wojewodztwo;
						// Province assignment is the method's final step, so returning here skips
						// only the not-found message.
						return;
					}
					wdBG.Bledy = wdBG.Bledy + "Nie znaleziono województwa (" + dodAdrWoj + ").\n";
				}
			}
		}

		/// <summary>
		/// Returns the cell of the given row from the column mapped to NIP. If no column is mapped
		/// it returns "", and if several are mapped it returns the last one's value.
		/// </summary>
		private string PobierzNIPzPliku(int row)
		{
			string str = "";
			for (int index = 0; index < dTable.Columns.Count; ++index)
			{
				if ((dataGridView1.Items[index] as DGVRow).schemat.WybranePole.Equals("NIP"))
					str = dTable.Rows[row].ItemArray[index].ToString();
			}
			return str;
		}

		/// <summary>
		/// Writes GUS register data into pozRap.podmiot field by field. importOrZap is true only
		/// for an Import operation and is passed on to every znajdzCeche call. Each call sits in
		/// its own try, so one failing field adds a message and the rest are still set.
		/// </summary>
		private void UstawDanePobraneZGus(
		  Wyszukiwacz wyszukiwacz,
		  WynikOperacji wynikOperacji,
		  DanePodmiotu gusResp,
		  PozycjaRaportu pozRap)
		{
			bool importOrZap = wynikOperacji.RodzajOperacji == ERodzajOperacji.Import;
			try
			{
				// pozRap is replaced by each call's result, and the next call uses that result's
				// podmiot. If a call throws, the previous pozRap stays. The reassignment is not
				// visible to the caller.
				pozRap = wyszukiwacz.znajdzCeche("Nazwa", gusResp.Nazwa, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Nazwa\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				// The full name is filled from the same gusResp.Nazwa as the short name.
				pozRap = wyszukiwacz.znajdzCeche("Nazwa Pełna", gusResp.Nazwa, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Nazwa Pełna\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Ulica", gusResp.Ulica, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Ulica\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Nr Domu", gusResp.NrNieruchomosci, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Nr Domu\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Nr Lokalu", gusResp.NrLokalu, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Nr Lokalu\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Kod pocztowy", gusResp.KodPocztowy, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Kod pocztowy\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Miejscowość", gusResp.Miejscowosc, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Miejscowość\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Poczta", gusResp.MiejscowoscPoczty, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Poczta\" z GUS: " + ex.Message + "\n";
			}
			try
			{
				pozRap = wyszukiwacz.znajdzCeche("Województwo", gusResp.Wojewodztwo, pozRap.podmiot, importOrZap);
			}
			catch (Exception ex)
			{
				wynikOperacji.Bledy = wynikOperacji.Bledy + "Błąd ustawiania pola \"Województwo\" z GUS: " + ex.Message + "\n";
			}
		}
		#endregion

		#region Sekcja do zapisu i zaladowania profili uzytkownika

		/// <summary>
		/// Order matters here: the directory must exist and the path be set before loading, and the
		/// list box is bound only after loading. Any exception shows a critical message, and the
		/// list box may then stay unbound.
		/// </summary>
		private void InicjalizujMenadzerProfili() // Tato metoda inicjalizuje liste wszystkich profili
		{
			try
			{
				// CreateDirectory does nothing when the folder already exists, so this is safe to
				// repeat on each start.
				Directory.CreateDirectory(UstawieniaGlobalne.SciezkaDoDanych);

				// Definiujemy ścieżkę do pliku profili
				sciezkaDoProfili = System.IO.Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "profile.xml");

				// Wczytujemy profile używając już poprawnej ścieżki
				WczytajProfileZDysku();

				// Ustawiamy listę dla ComboBoxa
				listBoxProfile.ItemsSource = ListaProfili;
				listBoxProfile.DisplayMemberPath = "NazwaProfilu"; // Pokazuje tylko nazwę, nie całą ścieżkę
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Błąd inicjalizacji menedżera profili: {ex.Message}", "Błąd krytyczny", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void WczytajProfileZDysku()
		{
			// With no profile file yet, ListaProfili is left as it was and nothing is reported.
			if (!System.IO.File.Exists(sciezkaDoProfili)) return;

			try
			{
				var serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
				using (var fs = new FileStream(sciezkaDoProfili, FileMode.Open, FileAccess.Read))
				{
					var profileList = (List<ProfilUstawien>)serializer.Deserialize(fs);
					// A new collection instance replaces ListaProfili. listBoxProfile.ItemsSource
					// holds the instance it was given, so a reload after binding would need the
					// list box to be bound again.
					ListaProfili = new ObservableCollection<ProfilUstawien>(profileList);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Błąd odczytu profili: {ex.Message}", "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
				// After a read error the list is empty in memory while the file stays as it was. A
				// later ZapiszProfileNaDysku would then write this empty list over that file.
				ListaProfili = new ObservableCollection<ProfilUstawien>(); // W razie błędu czysta lista
			}
		}

		private void ZapiszProfileNaDysku()
		{
			try
			{
				var serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
				// FileMode.Create empties an existing file before the serializer writes the whole
				// list again, so each save replaces every stored profile.
				using (var fs = new FileStream(sciezkaDoProfili, FileMode.Create, FileAccess.Write))
				{
					// ToList() tworzy snapshot aktualnego stanu kolekcji
					serializer.Serialize(fs, ListaProfili.ToList());
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Błąd zapisu profili: {ex.Message}", "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion
	}
}
