/*
 * Models a trade or warehouse document read from an export file: one header line followed by
 * content lines. The constructor parses the header and wraps any failure with the raw header text.
 * It then builds one ZawartoscMagazynowoHandlowy for each remaining line that is not blank and is
 * not the section marker. The header uses Funkcje.czytajLinieNaglowek and fixed column indexes.
 * Content rows use their own tokenizer, which keeps at most five fields. The JPK property decodes
 * a comma-separated flag string into two code lists, procedury and gtu, which callers read after
 * assigning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MigratorSubToEnova.SubiektOdczyt
{
    public class DokumentMagazynowoHandlowy
    {
        public NaglowekMagazynowoHandlowy naglowek;
        public List<ZawartoscMagazynowoHandlowy> zawartosc;

        string jpk;

        public string JPK
        {
            get { return jpk; }
            set
            {
                jpk = value;
                // Only a non-empty value is decoded. Null or empty is stored as is and leaves
                // procedury and gtu unchanged.
                if (!String.IsNullOrEmpty(jpk))
                {
                    // Both lists are created on first use and afterwards only appended to, so
                    // assigning JPK a second time adds the matching codes again.
                    if (procedury == null) procedury = new List<string>();
                    if (gtu == null) gtu = new List<string>();
                    // Element 0 is never read. Elements 1 to 14 map in order to procedure codes,
                    // and elements 15 to 27 map to GTU codes 01 to 13. At least 28 elements are
                    // therefore needed, or indexing throws. Example: a "1" only in element 15
                    // gives gtu = ["01"] and no procedure.
                    string[] dane = jpk.Split(',');
                    if (dane[1] == "1") procedury.Add("SW");
                    if (dane[2] == "1") procedury.Add("EE");
                    if (dane[3] == "1") procedury.Add("TP");
                    if (dane[4] == "1") procedury.Add("TT_WNT");
                    if (dane[5] == "1") procedury.Add("TT_D");
                    if (dane[6] == "1") procedury.Add("MR_T");
                    if (dane[7] == "1") procedury.Add("MR_UZ");
                    if (dane[8] == "1") procedury.Add("I_42");
                    if (dane[9] == "1") procedury.Add("I_63");
                    if (dane[10] == "1") procedury.Add("B_SPV");
                    if (dane[11] == "1") procedury.Add("B_SPV_DOSTAWA");
                    if (dane[12] == "1") procedury.Add("B_SPV_PROWIZJA");
                    if (dane[13] == "1") procedury.Add("MPP");
                    if (dane[14] == "1") procedury.Add("IMP");
                    if (dane[15] == "1") gtu.Add("01");
                    if (dane[16] == "1") gtu.Add("02");
                    if (dane[17] == "1") gtu.Add("03");
                    if (dane[18] == "1") gtu.Add("04");
                    if (dane[19] == "1") gtu.Add("05");
                    if (dane[20] == "1") gtu.Add("06");
                    if (dane[21] == "1") gtu.Add("07");
                    if (dane[22] == "1") gtu.Add("08");
                    if (dane[23] == "1") gtu.Add("09");
                    if (dane[24] == "1") gtu.Add("10");
                    if (dane[25] == "1") gtu.Add("11");
                    if (dane[26] == "1") gtu.Add("12");
                    if (dane[27] == "1") gtu.Add("13");
                }
            }
        }

        /// <summary>
        /// Both lists stay null until a non-empty JPK is assigned.
        /// </summary>
        public List<string> procedury;
        public List<string> gtu;

        /// <summary>
        /// nag is the raw header line and zawart the lines after it. Content rows keep the input
        /// order.
        /// </summary>
        public DokumentMagazynowoHandlowy(string nag,string[] zawart)
        {
             try
         {
             naglowek = new NaglowekMagazynowoHandlowy(nag);
         }
         catch (Exception ex)
         {
             // The raw line is added to the message so the bad record can be found; the original
             // error stays as the inner exception.
             throw new Exception("Błąd nagłówka: " + nag, ex);
         }

            zawartosc = new List<ZawartoscMagazynowoHandlowy>();
            for (int i = 0; i < zawart.Length; i++)
            {
                // Empty lines and the literal [ZAWARTOSC] marker are skipped. A null element would
                // throw on Length.
                if (zawart[i].Length > 0 && !(zawart[i].Equals("[ZAWARTOSC]")))
                    zawartosc.Add(new ZawartoscMagazynowoHandlowy(zawart[i]));
            }
            
        }
    }

    public class NaglowekMagazynowoHandlowy
    {
        public string Typ_dokumentu { get; set; }

        public string Numer_dokumentu_dostawcy { get; set; }

        public string Pelny_numer_dokumentu { get; set; }

        public string Numer_dokumentu_korygowanego { get; set; }

        public DateTime Data_wystawienia_dokumentu_korygowanego { get; set; }

        public string Numer_zamowienia { get; set; }

        public Kontrahent kontrahent { get; set; }

        public DateTime Data_wystawienia { get; set; }

        public DateTime Data_sprzedaży { get; set; }

        public DateTime Data_otrzymania { get; set; }

        public int Liczba_pozycji { get; set; }

        public double Netto { get; set; }

        public double Brutto { get; set; }

        public double VAT { get; set; }

        public double Koszt { get; set; }

        public string Waluta { get; set; }

        public double Kurs { get; set; }

        public string Uwagi { get; set; }

        public string Komentarz { get; set; }

        public string Podtytuł { get; set; }

        public string Forma_płatności { get; set; }

        public DateTime Termin_płatności { get; set; }

        public int Rodzaj_transakcji { get; set; }

        public string Kraj { get; set; }

        public NaglowekMagazynowoHandlowy(String odczytane)
        {
            // The splitter returns 500 slots, and indexes past the fields actually present are
            // null. String properties take that null as is, while StringToDouble turns it into 0.
            string[] table = Funkcje.czytajLinieNaglowek(odczytane);

            for (int i = 0; i < table.Length; i++)
            {
                // Turns an empty quoted field, which the splitter yields as a lone quote, back
                // into an empty string.
                if (table[i] != null && table[i].Equals("\""))
                {
                    table[i] = String.Empty;
                }
            }

            try
            {
                this.Brutto = Funkcje.StringToDouble(table[29]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Data_otrzymania = Funkcje.StringToData(table[23]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Data_sprzedaży = Funkcje.StringToData(table[22]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Data_wystawienia = Funkcje.StringToData(table[21]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // An empty field here gives the default DateTime instead of failing.
                this.Data_wystawienia_dokumentu_korygowanego = Funkcje.StringToData(table[8]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Numer_zamowienia = table[9];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Forma_płatności = table[33];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Komentarz = table[49];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // The counterparty is created before its fields are filled from indexes 11 to 17
                // and 60.
                this.kontrahent = new Kontrahent();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.kontrahent.Kod_identyfikacyjny = table[11];
            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                this.kontrahent.Kod_pocztowy = table[15];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.kontrahent.Miasto = table[14];
            }
            catch (Exception ex)
            {
                throw ex;
            }

            this.kontrahent.Nazwa_skrócona = table[12];
            this.kontrahent.NIP = table[17].Replace(@"\", "");
            this.kontrahent.NIP = table[17].Replace('"', '-');
            this.kontrahent.pełna_nazwa = table[13];
            this.kontrahent.Ulica_numer = table[16];
            // Index 60 feeds both the counterparty's country and the header's Kraj.
            this.kontrahent.Państwo = table[60];
            this.Kraj = table[60];

            try
            {
                this.Koszt = Funkcje.StringToDouble(table[30]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                Kurs = Funkcje.StringToDouble(table[47]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // The item count has no empty check, so a blank index 24 makes int.Parse throw.
                this.Liczba_pozycji = int.Parse(table[24]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Netto = Funkcje.StringToDouble(table[27]);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            this.Numer_dokumentu_dostawcy = table[4];
            this.Numer_dokumentu_korygowanego = table[7];
            this.Pelny_numer_dokumentu = table[6];
            this.Podtytuł = table[50];
            // A blank index 54 is allowed and leaves Rodzaj_transakcji at 0. Any other value must
            // be an integer.
            if(!String.IsNullOrEmpty(table[54]))
            this.Rodzaj_transakcji = int.Parse(table[54]);
            try
            {
                this.Termin_płatności = Funkcje.StringToData(table[34]);
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            try
            {
                this.Uwagi = table[48];
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            try
            {
                this.VAT = Funkcje.StringToDouble(table[28]);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            this.Waluta = table[46];
            this.Typ_dokumentu = table[0];

        }
    }

    /// <summary>
    /// One content row of the document: a VAT symbol, rate, net, VAT and gross value taken from the
    /// first five comma-separated fields of a line.
    /// </summary>
    public class ZawartoscMagazynowoHandlowy
    {
        public string Symbol_stawki_VAT { get; set; }

        public double Stawka_VAT { get; set; }

        public double Netto { get; set; }

        public double VAT { get; set; }

        public double Brutto { get; set; }

        public ZawartoscMagazynowoHandlowy(string linia)
        {
           // Columns are 0 symbol, 1 rate, 2 net, 3 VAT and 4 gross. Example:
           // 23,23.00,100.00,23.00,123.00 gives symbol "23", rate 23, net 100, VAT 23 and gross
           // 123.
           string[] table = czytajLinieZawartosc(linia);
            this.Brutto = Funkcje.StringToDouble(table[4]);
            this.Netto = Funkcje.StringToDouble(table[2]);
            this.Stawka_VAT = Funkcje.StringToDouble(table[1]);
            this.Symbol_stawki_VAT = table[0];
            this.VAT = Funkcje.StringToDouble(table[3]);
        }

        /// <summary>
        /// Splits a content line into at most five fields, quoting as the header splitter does,
        /// with one difference. Any quote that closes a quoted field ends the field and skips the
        /// next character, which is expected to be the comma. Slots for fields that are not present
        /// stay null.
        /// </summary>
        string[] czytajLinieZawartosc(string odczyt)
        {
        int sprawdzany =0;
        string[] tablica = new string[5];
        string sprawdzenie = "";
        bool znalezione = false;
        if (odczyt.Length != 0)
        {
        for (int i = 0; i < odczyt.Length; i++)
        {
        // The loop stops once five fields are stored, so anything after the fifth field is
        // ignored.
        if (sprawdzany > 4) break;
        if (odczyt[i].ToString() == "," && !znalezione)
        {
        tablica[sprawdzany] = sprawdzenie;
        sprawdzenie = "";
        sprawdzany++;
        }

        else if (odczyt[i].ToString() == "," && znalezione != false)
        {
        sprawdzenie = String.Concat(sprawdzenie, odczyt[i].ToString());
        }

        else if (odczyt[i].ToString() == "\"" && !znalezione)
        {
        // A doubled quote outside a quoted field adds one literal quote and skips the second. A
        // single quote opens a quoted field, inside which commas are kept as text.
        if (i < (odczyt.Length - 1))
        {
        if (odczyt[i + 1].ToString() == "\"")
        {
        sprawdzenie = String.Concat(sprawdzenie, "\"");
        i++;
        }
        else
        {
        znalezione = true;
        }
        }
        else
        {
        znalezione = true;
        }
        }
        else if (odczyt[i].ToString() == "\"" && znalezione != false)
        {
        if (i < (odczyt.Length - 1))
        {
        if (odczyt[i + 1].ToString() == "\"")
        {
        sprawdzenie = String.Concat(sprawdzenie, "\"");
        i++;
        }
        else
        {
        // The field is stored, and i++ together with the loop's own increment steps past the
        // character after the quote.
        tablica[sprawdzany] = sprawdzenie;
        sprawdzenie = "";
        sprawdzany++;
        i++;
        znalezione = false;
        }
        }
        else
        {
        tablica[sprawdzany] = sprawdzenie;
        sprawdzenie = "";
        sprawdzany++;
        i++;
        znalezione = false;
        }
        }
        else if (i == (odczyt.Length - 1))
        {
        // The last character of the line, read outside quotes, completes the final field. A line
        // ending in a comma leaves the next slot null instead.
        sprawdzenie = String.Concat(sprawdzenie, odczyt[i].ToString());
        tablica[sprawdzany] = sprawdzenie;
        sprawdzenie = "";
        }
        else
        {
        sprawdzenie = String.Concat(sprawdzenie, odczyt[i].ToString());
        }
        }
        }
        return tablica;
        }

    }
}
