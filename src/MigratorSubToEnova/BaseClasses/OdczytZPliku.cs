/*
 * Reads a Windows-1250 export file and cuts it into blocks at the [NAGLOWEK] and [INFO] marker
 * lines. Each header block whose type code is enabled in the import parameters becomes a document
 * object in one of the public lists. odczyt streams the lines and hands each finished block, with
 * the marker that opened it, to analizaOdczytanegoPliku. That method passes only [NAGLOWEK] blocks
 * on to analizaDokumentu. Blocks are handled in file order, so a JPK marking block can only update
 * sales documents that appeared before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using MigratorSubToEnova.SubiektOdczyt;

namespace MigratorSubToEnova.BaseClasses
{
    public class OdczytZPliku
    {
        public string[] Rodzaje_Dok_sprzedaz = new string[] { "FS", "KFS", "ZW" };
        public string[] Rodzaje_Dok_zakup = new string[] { "FZ", "KFZ" };
        /// <summary>
        /// Codes parsed as warehouse-trade documents; a code here that is in neither the sales nor
        /// the purchase list is parsed and then dropped.
        /// </summary>
        public string[] Rodzaje_DokumentMagazynowoHandlowy = new string[] { "FZ", "FR", "FS", "RZ", "RS", "KFZ", "KFS", "KRZ", "KRS", "MMW", "PZ", "WZ", "VPZ", "VWZ", "PW", "RW", "ZW", "ZD", "ZK", "PA", "FWN", "FWO", "KWN", "KWO" , "FM" };
        public string[] Rodzaje_DokumentKasowoBankowy = new string[] { "KP", "KW", "BP", "BW" };

        /// <summary>
        /// Filled by odczyt and never cleared, so a second call appends to the same lists.
        /// </summary>
        public List<DokumentKasowoBankowy> kasowe = new List<DokumentKasowoBankowy>();
        public List<DokumentMagazynowoHandlowy> zakup = new List<DokumentMagazynowoHandlowy>();
        public List<DokumentMagazynowoHandlowy> sprzedaz = new List<DokumentMagazynowoHandlowy>();

        public bool odczyt(string path, MigratorSubToEnova.Import.Extender.ImportParam param)
        {
            // The StreamReader below takes over this stream and closes it when its using block
            // ends; a missing file throws here.
            FileStream sourceStream = new FileStream(path, FileMode.Open);
            string line;
            string dokument = "";
            string[] separator = new string[] { "[NAGLOWEK]", "[INFO]" };
            string aktualny_separator = "";
            using (StreamReader strumien = new StreamReader(sourceStream, Encoding.GetEncoding("windows-1250")))
            {
                while ((line = strumien.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        dokument += "\n";
                        continue;
                    }
                    // The first line after a marker is appended with no line break, except
                    // [ZAWARTOSC], which gets one.
                    if (!separator.Contains(line))
                    {
                        dokument += line;
                        if (line == "[ZAWARTOSC]")
                            dokument += "\n";
                    }
                    else
                    {
                        dokument = "";
                        aktualny_separator = line;
                    }

                    // Collects the rest of the block until the next marker or end of file; a
                    // marker analyses the finished block, then control returns to the outer loop
                    // to read the new block's first line.
                    while ((line = strumien.ReadLine()) != null)
                    {
                        if (line.Length == 0)
                        {
                            dokument += "\n";
                            continue;
                        }
                        if (!separator.Contains(line))
                        {
                            dokument = dokument + line + "\n";
                        }
                        else
                        {
                            analizaOdczytanegoPliku(dokument, aktualny_separator, param);
                            dokument = "";
                            aktualny_separator = line;
                            break;
                        }
                    }
                }
                // Flushes the last block, which has no closing marker; text read before any marker
                // carries an empty separator and is ignored.
                analizaOdczytanegoPliku(dokument, aktualny_separator, param);
            }
            return true;
        }

        private void analizaOdczytanegoPliku(string dokument, string separator, MigratorSubToEnova.Import.Extender.ImportParam param)
        {
            if (separator == "[NAGLOWEK]")
                analizaDokumentu(dokument, param);


        }

        private void analizaDokumentu(string dokument, MigratorSubToEnova.Import.Extender.ImportParam param)
        {
            // Everything before the first [ZAWARTOSC] is the header; when the marker is missing or
            // starts the block, the whole block counts as header.
            int pos_naglowek = dokument.IndexOf("[ZAWARTOSC]");
            string naglowek = "";
            if (pos_naglowek > 0)
                naglowek = dokument.Substring(0, pos_naglowek);
            else
                naglowek = dokument;
            string zawartosc = dokument.Replace(naglowek, "");
            // The type code is the first comma field without quotes, e.g. a header beginning
            // "FS",... gives FS.
            string rodzajDokumentu = naglowek.Split(',')[0].Replace("\"", "");
            if (param.Obslugiwane_dokumenty.Contains(rodzajDokumentu))
            {
                if (Rodzaje_DokumentMagazynowoHandlowy.Contains(rodzajDokumentu))
                {
                    MigratorSubToEnova.SubiektOdczyt.DokumentMagazynowoHandlowy dok = new SubiektOdczyt.DokumentMagazynowoHandlowy(naglowek, zawartosc.Split('\n'));
                    if (Rodzaje_Dok_sprzedaz.Contains(rodzajDokumentu))
                        sprzedaz.Add(dok);
                    else if (Rodzaje_Dok_zakup.Contains(rodzajDokumentu))
                        zakup.Add(dok);
                    // Returning here means a warehouse-trade code never reaches the JPK check
                    // below.
                    return;
                }
                else if (Rodzaje_DokumentKasowoBankowy.Contains(rodzajDokumentu))
                {
                    MigratorSubToEnova.SubiektOdczyt.DokumentKasowoBankowy dok = new SubiektOdczyt.DokumentKasowoBankowy(naglowek);
                    kasowe.Add(dok);
                }
            }
            if (rodzajDokumentu.Contains("DOKUMENTYZNACZNIKIJPKVAT"))
            {
                foreach (string linia in zawartosc.Split('\n'))
                {
                    // Takes the first field, cuts everything up to its first space and strips
                    // quotes, e.g. "X 1/A" becomes 1/A. The whole line is then stored on the first
                    // sales document with that full number; lines with no match are ignored.
                    string nr_full_dok = linia.Split(',')[0];
                    int pozycja_spacji = nr_full_dok.IndexOf(' ');
                    if (pozycja_spacji > 0)
                        nr_full_dok = nr_full_dok.Substring(pozycja_spacji + 1);
                    nr_full_dok = nr_full_dok.Replace("\"", "");
                    DokumentMagazynowoHandlowy dok = sprzedaz.Where(p => p.naglowek.Pelny_numer_dokumentu.Equals(nr_full_dok)).FirstOrDefault();
                    if (dok != null)
                        dok.JPK = linia;
                }
            }

        }
    }
}
