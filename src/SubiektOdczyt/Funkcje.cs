/*
 * Shared parsing helpers for the export's text fields. StringToData reads dates written as
 * yyyyMMdd, and StringToDouble reads numbers that use a dot and rounds them to two decimals.
 * czytajLinieNaglowek splits a comma-separated header line, honouring quoted fields and doubled
 * quotes. Both converters report any failure as a plain Exception carrying the input text.
 */
using System;
using System.Collections.Generic;

namespace MigratorSubToEnova.SubiektOdczyt
{
    public static class Funkcje
    {
        public static DateTime StringToData(string temp)
        {
            DateTime dt = new DateTime();
            try
            {
                // An empty string returns the default DateTime, year 1, instead of failing. A null
                // value throws inside the try and is reported through the catch.
                if (temp.Length > 0)
                {
                    // Characters 0-3 are the year, 4-5 the month and 6-7 the day. Anything after
                    // the eighth character is ignored, and a value shorter than eight characters
                    // makes Substring throw.
                    string pierwszaCzesc = temp.Remove(4);
                    string drugaCzesc = temp.Substring(4, 2);
                    string trzeciaCzesc = temp.Substring(6, 2);

                    int rok = int.Parse(pierwszaCzesc);
                    int miesiac = int.Parse(drugaCzesc);
                    int dzien = int.Parse(trzeciaCzesc);

                    dt = new DateTime(rok, miesiac, dzien);
                }
                return dt;
            }
            catch
            {
                // Every failure, including an impossible month or day, becomes a plain Exception
                // with the input text but without the original exception.
                throw new Exception("Bład tworzenia daty z wartości" + temp);
            }
        }
        public static double StringToDouble(string tekst)
        {
            try
            {
                double wartosc = 0.0;

                if (String.IsNullOrEmpty(tekst))
                    return wartosc;

                // The dot becomes a comma before double.Parse, which uses the current culture. The
                // result therefore relies on that culture using a comma as its decimal separator.
                tekst = tekst.Replace(".", ",");
                wartosc = double.Parse(tekst);
                // Uses Math.Round's default round-half-to-even rule, so 2.125 becomes 2.12.
                wartosc = Math.Round(wartosc, 2);
                return wartosc;
            }
            catch
            {
                throw new Exception("błąd tworzenie liczby z wyrażenia" + tekst);
            }
        }
        /// <summary>
        /// Example: a,"b,c",d gives "a", "b,c" and "d" in slots 0 to 2. The comma inside the quotes
        /// is kept, and the closing quote followed by a comma stores the field and skips that
        /// comma.
        /// </summary>
        public static string[] czytajLinieNaglowek(string odczyt)
        {
            int sprawdzany = 0;
            // There are 500 fixed slots. Unused slots stay null, and a line with more than 500
            // fields throws IndexOutOfRangeException.
            string[] tablica = new string[500];
            string sprawdzenie = "";

            bool znalezione = false;
            if (odczyt.Length != 0)
            {
                for (int i = 0; i < odczyt.Length; i++)
                {
                    if (odczyt[i].ToString() == "," && !znalezione)
                    {
                        tablica[sprawdzany] = sprawdzenie;
                        sprawdzenie = "";
                        sprawdzany++;
                    }

                    else if (odczyt[i].ToString() == "," && znalezione != false)
                    {
                        sprawdzenie = sprawdzenie + odczyt[i].ToString();
                    }

                    else if (odczyt[i].ToString() == "\"" && !znalezione)
                    {
                        if (i < (odczyt.Length - 1))
                        {
                            if (odczyt[i + 1].ToString() == "\"")
                            {
                                sprawdzenie = sprawdzenie + "\"";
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
                                sprawdzenie = sprawdzenie + "\"";
                                i++;
                            }

                            else if (odczyt[i + 1].ToString() != ",")
                            {
                                sprawdzenie = sprawdzenie + "\"";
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
                        sprawdzenie = sprawdzenie + odczyt[i].ToString();
                        tablica[sprawdzany] = sprawdzenie;
                        sprawdzenie = "";
                    }
                    else
                    {
                        sprawdzenie = sprawdzenie + odczyt[i].ToString();
                    }
                }
            }
            return tablica;
        }
    }
}
