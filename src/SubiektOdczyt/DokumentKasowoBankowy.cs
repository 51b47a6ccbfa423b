/*
 * Reads one header line of a cash or bank document and turns it into typed fields.
 * DokumentKasowoBankowy only wraps a NaglowekKasowoBankowy built from the raw line. The header
 * constructor splits the line with Funkcje.czytajLinieNaglowek and clears fields that hold a lone
 * quote. It then copies fixed column positions into its properties: the date from index 4, the
 * amount from 42 and the integer type from 5. It fills a Kontrahent from indexes 7 to 12. Any
 * parse error leaves the constructor, so no partial header is returned.
 */
using System;

namespace MigratorSubToEnova.SubiektOdczyt
{
    public class DokumentKasowoBankowy
    {
        public NaglowekKasowoBankowy naglowek;
        public DokumentKasowoBankowy(string nag)
        {
            naglowek = new NaglowekKasowoBankowy(nag);
        }
    }

    public class NaglowekKasowoBankowy
    {
        public string Typ_dokumentu { get; set; }

        public string Numer { get; set; }

        public string Pelny_numer { get; set; }

        public DateTime Data_wystawienia { get; set; }

        public int Typ_odbiorcy { get; set; }

        public string Kod_identyfikacyjny { get; set; }

        public Kontrahent kontrahent { get; set; }

        public string Opis { get; set; }

        public double kwota { get; set; }

        public NaglowekKasowoBankowy(string nag)
        {
            string[] table = Funkcje.czytajLinieNaglowek(nag);

            for (int i = 0; i < table.Length; i++)
            {
                // An empty quoted field "" comes out of the splitter as a single quote character,
                // because the doubled quote is read as an escaped one. It is turned back into an
                // empty string here, so the assignments and parsers below see no value.
                if (table[i] != null && table[i].Equals("\""))
                {
                    table[i] = String.Empty;
                }
            }

            try
            {
                // Index 4 holds the issue date as yyyyMMdd. An empty field gives the default
                // DateTime rather than an error.
                this.Data_wystawienia = Funkcje.StringToData(table[4]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Kod_identyfikacyjny = table[6];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.kwota = Funkcje.StringToDouble(table[42]);
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Numer = table[2];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Opis = table[36];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Pelny_numer = table[3];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                this.Typ_dokumentu = table[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // int.Parse has no empty-value guard here, so a blank or missing index 5 aborts
                // the whole header.
                this.Typ_odbiorcy = int.Parse(table[5]);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                this.kontrahent = new Kontrahent();
                this.kontrahent.Kod_identyfikacyjny = table[7];
                this.kontrahent.Kod_pocztowy = table[10];
                this.kontrahent.Miasto = table[9];
                // The short name reuses index 7, the same column as the counterparty's
                // identification code.
                this.kontrahent.Nazwa_skrócona = table[7];
                this.kontrahent.NIP = table[12];
                this.kontrahent.pełna_nazwa = table[8];
                this.kontrahent.Ulica_numer = table[11];

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
