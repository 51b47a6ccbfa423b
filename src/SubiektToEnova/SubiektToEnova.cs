/*
 * Imports documents read from an export file into VAT registers, cash reports and the contractor
 * list, all through one session. The constructor does the whole run: it takes sales invoices
 * first, then cash receipts and payments, then purchase invoices, each only when its list is
 * non-empty and its session setting allows it. Each document is written inside its own edit scope
 * from session.Logout(true), and its errors are caught and written to Trace under the logStr
 * category, so one bad document does not stop the others. Sales and purchases share the contractor
 * lookup and creation path, the register choice and the VAT-line filling. Cash failures are
 * gathered in wynikKasa and reported once at the end of the cash step.
 */
using MigratorSubToEnova.BaseClasses;
using MigratorSubToEnova.Import.Extender;
using MigratorSubToEnova.SubiektOdczyt;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Waluty;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Ksiega;
using Soneta.Types;
using Kontrahent = Soneta.CRM.Kontrahent;

namespace MigratorSubToEnova.SubiektToEnova
{
    /// <summary>
    /// All work starts in the constructor, so creating an instance runs the import at once; the
    /// public methods can also be called again later with the same session and settings.
    /// </summary>
    public class SubiektToEnova
    {
        /// <summary>
        /// Pole odpowiadające sesji.
        /// </summary>
        private Session session;

        /// <summary>
        /// Wynik importu dokumentów kasowych.
        /// </summary>
        private string wynikKasa = "";

        /// <summary>
        /// Pole odpowiadające logowi importu.
        /// </summary>
        private String logStr = "Import z Subiekta (*.epp)";

        /// <summary>
        /// Import settings read by almost every method: the supported document types, the target
        /// register definitions (the ...Ewid fields), the cash register, the contractor code
        /// length, the default descriptions and the flags KodEnovy and DodajPrefix.
        /// </summary>
        private ImportParam parametry;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="Parametry">Parametry importu.</param>
        /// <param name="subiekt">Odczyt z pliku.</param>
        /// <param name="ses">Sesja.</param>
        public SubiektToEnova(ImportParam Parametry, OdczytZPliku subiekt, Session ses)
        {
            // Writes a start marker under the logStr category; every later log line in this class
            // uses the same category.
            System.Diagnostics.Trace.Write("SHOWOUTPUT", logStr);
            // The session and settings must be stored before the import calls below, because every
            // import method reads these fields.
            session = ses;
            parametry = Parametry;
            //Funkcja dodaje faktury sprzedaży.
            if (subiekt.sprzedaz.Count > 0 && StaticFunction.GetValue<bool>(session, "FSField", true))
            {
                // Runs only when the sales list has items and the session setting read under the
                // FSField name is true.
                sprzedaz(subiekt.sprzedaz);
            }

            //Funkcja dodaje raporty kasowe.
            if (subiekt.kasowe.Count > 0 && StaticFunction.GetValue<bool>(session, "KPField", true) && StaticFunction.GetValue<bool>(session, "KWField", true))
            {
                // Receipts and payments share one list, so both the KPField and KWField settings
                // must be true; if either is false, no cash document of either kind is imported.
                kasowe(subiekt.kasowe);
            }

            //Funkcja dodaje faktury zakupu.
            if (subiekt.zakup.Count > 0 && StaticFunction.GetValue<bool>(session, "FZField", true))
            {
                // Purchases run last, so any contractor created during the sales step is already
                // there when purchases look contractors up.
                zakup(subiekt.zakup);
            }

            // Always reached once the steps have run, because each step catches the errors of its
            // single documents.
            System.Diagnostics.Trace.WriteLine("Import zakończony", logStr);
        }

        /// <summary>
        /// Funkcja ustawia stawkę VAT.
        /// </summary>
        /// <param name="pozycja">Odczyt z pliku.</param>
        /// <param name="core">Module Core.</param>
        /// <returns>Zwraca DefinicjaStawkiVat IN PL albo wyjatek.</returns>
        /// <exception cref="System.Exception"></exception>
        private Soneta.Core.DefinicjaStawkiVat UstalStawkeVAT(SubiektOdczyt.ZawartoscMagazynowoHandlowy pozycja, Soneta.Core.CoreModule core)
        {
            // Maps the line's VAT symbol to a rate definition: special symbols first, then a
            // numeric rate.
            string str = pozycja.Symbol_stawki_VAT;

            // "NP" and "ZW" are compared after ToUpper, but "oo" and "ue" below are compared
            // exactly, so "OO" falls through to the numeric parse and throws.
            if (str.ToUpper().Equals("NP"))
            {
                return core.DefStawekVat.NiePodlega;
            }
            if (str.ToUpper().Equals("ZW"))
            {
                // Zero-rate exempt definition, looked up by status, percent and the false flag
                // passed to the indexer.
                return core.DefStawekVat[Soneta.Core.StatusStawkiVat.Zwolniona, Percent.Zero, false];
            }
            if (str.Equals("oo"))
            {
                // Reverse-charge status at zero percent.
                return core.DefStawekVat[Soneta.Core.StatusStawkiVat.OdwrotneObciazenie, Percent.Zero, false];
            }
            if (str.Equals("ue"))
            {
                // The "ue" symbol maps to a taxed definition at zero percent, not to an exempt
                // one.
                return core.DefStawekVat[Soneta.Core.StatusStawkiVat.Opodatkowana, Percent.Zero, false];
            }

            // Cuts the symbol at the first dot, so "8.00" becomes "8" and "22.5" becomes "22";
            // only commas are left for the parse below.
            int a = str.IndexOf(".");
            if (-1 != a)
            {
                str = str.Remove(a);
            }

            decimal stawka;
            try
            {
                // Every comma or dot becomes the current culture's currency decimal separator
                // before decimal.Parse, which also uses the current culture; for example "5,5"
                // parses to 5.5 whatever the separator is.
                stawka = decimal.Parse(str.Replace(",", ".").Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
                // Turns the percent into the fraction that Percent takes: "23" gives 23 / 100 =
                // 0.23.
                stawka = stawka / 100;

            }
            catch
            {
                // Any parse error is replaced by an exception whose message holds the symbol as
                // cut above; uzupelnij_vat passes it on, so the whole document fails.
                throw new System.Exception("Błąd podczas ustalania stawki VAT. Prawdopodobnie stawka VAT nie jest liczbą: " + str);
            }
            // The symbol "-1" parses to -1 / 100 = -0.01 and is treated as exempt.
            if (stawka == -0.01m)
            {
                return core.DefStawekVat[Soneta.Core.StatusStawkiVat.Zwolniona, Percent.Zero, false];
            }
            // Every other number is looked up as a taxed rate with that percent.
            return core.DefStawekVat[Soneta.Core.StatusStawkiVat.Opodatkowana, new Percent(stawka), false];
        }

        /// <summary>
        /// Funkcja służąca do ustalania rejestrów na jakie trafiają dokumenty.
        /// </summary>
        /// <param name="nag">Nagłówek dokumentu.</param>
        /// <param name="kontrahent">Kontrahent z dokumentu.</param>
        /// <param name="kraj">Kraj.</param>
        /// <param name="sprzedaz">Prawda jeżeli sprzedaż.</param>
        /// <returns>Zwraca Definicje dokumnetu.</returns>
        private DefinicjaDokumentu ustalRejestr(NaglowekMagazynowoHandlowy nag, Kontrahent kontrahent, string kraj, Boolean sprzedaz)
        {
            // The first matching rule wins, so the order of these checks decides the register. The
            // length check keeps Substring(0, 3) in range: a corrected-document number starting
            // with "PA " in any case, together with an order number containing "Faktura
            // detaliczna", selects the receipt-invoice register.
            if (nag.Numer_dokumentu_korygowanego.Length > 2 && nag.Numer_dokumentu_korygowanego.Substring(0, 3).ToUpper().Equals("PA ") && nag.Numer_zamowienia.Contains("Faktura detaliczna"))
                return parametry.ParEwid;
            // For sales only, a non-EU contractor or a transaction kind equal to 2 selects
            // WDTEwid; the single & evaluates both sides before the sales flag is tested.
            if ((kontrahent.RodzajPodmiotu == RodzajPodmiotu.Pozaunijny || nag.Rodzaj_transakcji.Equals(2))  & sprzedaz)
                return parametry.WDTEwid;
            // Only purchases reach this line with a non-EU contractor, because sales in that case
            // already returned above.
            if ((kontrahent.RodzajPodmiotu == RodzajPodmiotu.Pozaunijny))
                return parametry.WNTEwid;
            // Type comparisons ignore case; the country checks below are exact, so "pl" counts as
            // foreign.
            if (nag.Typ_dokumentu.ToUpper().Equals("ZW"))
                return parametry.ZWEwid;
            if (nag.Typ_dokumentu.ToUpper().Equals("FS"))
            {
                // A sales invoice with a non-empty country other than "PL" goes to WDTEwid; an
                // empty country keeps it in the domestic register.
                if (!string.IsNullOrEmpty(kraj) && !kraj.Equals("PL"))
                {
                    return parametry.WDTEwid;
                }

                return parametry.FSEwid;
            }

            // Sales corrections always go to KFSEwid, whatever the country.
            if (nag.Typ_dokumentu.ToUpper().Equals("KFS"))
            {
                    return parametry.KFSEwid;
                
            }

            if (nag.Typ_dokumentu.ToUpper().Equals("FZ"))
            {
                // Same country rule as for sales: a foreign country sends a purchase invoice to
                // WNTEwid.
                if (!string.IsNullOrEmpty(kraj) && !kraj.Equals("PL"))
                    return parametry.WNTEwid;
                return parametry.FZEwid;
            }

            // Purchase corrections always go to KFZEwid.
            if (nag.Typ_dokumentu.ToUpper().Equals("KFZ"))
                return parametry.KFZEwid;
            // Returns null for any other type; the callers assign the result as it is.
            return null;
        }
        /// <summary>
        /// Funkcja do dodawania faktur sprzedaży.
        /// </summary>
        /// <param name="ewidencjaSprzedazy">Surowe dane z pliku.</param>
        /// <returns>Zwraca true jeżeli wszystko OK.</returns>
        public bool sprzedaz(List<SubiektOdczyt.DokumentMagazynowoHandlowy> ewidencjaSprzedazy)
        {
            // Each invoice is handled on its own, so a failure affects only that document.
            foreach (var surowe_faktury in ewidencjaSprzedazy)
            {
                try
                {
                    // Types missing from Obslugiwane_dokumenty are skipped without any log line.
                    // dodajSprzedaz catches most errors itself; this catch logs whatever still
                    // escapes, with the document number.
                    if (parametry.Obslugiwane_dokumenty.Contains(surowe_faktury.naglowek.Typ_dokumentu))
                        dodajSprzedaz(surowe_faktury);
                }

                catch (System.Exception wynikBledu)
                {
                    // The full document number goes on the first line and the error text on the
                    // next.
                    System.Diagnostics.Trace.WriteLine(surowe_faktury.naglowek.Pelny_numer_dokumentu + "\n" + wynikBledu.Message, logStr);
                }
            }
            // Returns true whatever happened to the single documents.
            return true;
        }

        /// <summary>
        /// Funkcja do dodawania faktur zakupu.
        /// </summary>
        /// <param name="ewidencjaZakup">Surowe dane z pliku.</param>
        /// <returns>Zwraca true jeżeli wszystko OK.</returns>
        private bool zakup(List<SubiektOdczyt.DokumentMagazynowoHandlowy> ewidencjaZakup)
        {
            // Same loop as for sales, applied to purchase documents.
            foreach (var surowe_faktury in ewidencjaZakup)
            {
                try
                {
                    // Uses the same supported-type filter as sales and cash documents.
                    if (parametry.Obslugiwane_dokumenty.Contains(surowe_faktury.naglowek.Typ_dokumentu))
                        dodajZakup(surowe_faktury);
                }

                catch (System.Exception wynikBledu)
                {
                    // Logs errors that escape dodajZakup, with the document number.
                    System.Diagnostics.Trace.WriteLine(surowe_faktury.naglowek.Pelny_numer_dokumentu + "\n" + wynikBledu.Message, logStr);
                }
            }
            // Returns true whatever happened to the single documents.
            return true;
        }

        /// <summary>
        /// Funkcja do dodawania raportów kasowych.
        /// </summary>
        /// <param name="raport">Surowe dane z pliku.</param>
        /// <returns>Zwraca true jeżeli wszystko OK.</returns>
        public bool kasowe(List<SubiektOdczyt.DokumentKasowoBankowy> raport)
        {
            // Each cash document is handled on its own.
            foreach (var surowe_kw in raport)
            {
                try
                {
                    // Every receipt and payment goes to the one cash register set in
                    // parametry.KasaEwid.
                    if (parametry.Obslugiwane_dokumenty.Contains(surowe_kw.naglowek.Typ_dokumentu))
                        DodajKPKW(surowe_kw, parametry.KasaEwid);
                }
                catch (System.Exception wynikBledu)
                {
                    // This catch only sees errors thrown outside DodajKPKW's own try, which
                    // collects its failures in wynikKasa.
                    System.Diagnostics.Trace.WriteLine(surowe_kw.naglowek.Pelny_numer + "\n" + wynikBledu.Message, logStr);
                }
            }
            // Failures gathered by DodajKPKW are logged here in one message. wynikKasa is never
            // cleared, so a second call to kasowe repeats the earlier entries.
            if (!string.IsNullOrWhiteSpace(wynikKasa))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Problem podczas wczytywania dokumentów nr: {0}", wynikKasa), logStr);
            }
            // Returns true whatever happened to the single documents.
            return true;
        }

        /// <summary>
        /// Funkcja służąca do dodawania dokumentów kasowych.
        /// </summary>
        /// <param name="dok">Dokument.</param>
        /// <param name="ewSP">Definicja.</param>
        /// <returns>Wartość prawda jeżeli dokument został dodany.</returns>
        private bool DodajKPKW(SubiektOdczyt.DokumentKasowoBankowy dok, Kasa ewSP)
        {
            try
            {
                // Cash amounts are always recorded in PLN; the source data gives no currency for
                // them here.
                string waluta = "PLN";

                // The modules come from the session, so the rows added below belong to that
                // session.
                KasaModule kasa = KasaModule.GetInstance(session);
                var crm = CRMModule.GetInstance(session);
                // A one-day period on the issue date, used both to find a covering report and to
                // create one.
                var okres = new FromTo((Date)dok.naglowek.Data_wystawienia, (Date)dok.naglowek.Data_wystawienia);

                // Reports of the chosen cash register whose period fully covers that day.
                var raporty = kasa.RaportyESP.WgKasa[ewSP].Cast<RaportESP>().Where(rap => rap.Okres.From <= okres.From && rap.Okres.To >= okres.To);
                RaportESP raport = null;

                // Takes the first matching report. An error while enumerating is swallowed and
                // leaves raport null, so a new report is created below.
                try
                {
                    foreach (var raport_espK in raporty)
                    {
                        raport = raport_espK;
                        break;
                    }
                }
                catch
                {
                }

                // Everything written for this document is inside this scope and committed only by
                // t.Commit() at its end; an exception before it skips the commit.
                using (var t = session.Logout(true))
                {
                    if (raport == null)
                    {
                        // When no report covers the day, a new report is created for that single
                        // day.
                        raport = new RaportESP(ewSP, okres);
                        kasa.RaportyESP.AddRow(raport);
                    }

                    Kontrahent k = null;
                    // For recipient type "4", compared as a string, the payer is the contractor
                    // with code "!INCYDENTALNY".
                    if (dok.naglowek.Typ_odbiorcy.ToString().Equals("4"))
                    {
                        //Paragon ustaw kontrahenta na incydentalnego.
                        k = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                    }
                    // Equals(1) holds only when Typ_odbiorcy holds the integer 1. For types other
                    // than 1 and 4, k stays null.
                    if (dok.naglowek.Typ_odbiorcy.Equals(1))
                    {
                        //Ekspres.
                        string kod_kontrahenta = Ustal_kod_kontrahenta(dok.naglowek.Kod_identyfikacyjny);
                        // The length check keeps Substring(0, 3) in range. A description starting
                        // with "PA " or "ZW " always gives the incidental contractor, before the
                        // code is looked at.
                        if (dok.naglowek.Opis.Length > 3)
                        {
                            if (dok.naglowek.Opis.Substring(0, 3).Equals("PA ") || dok.naglowek.Opis.Substring(0, 3).Equals("ZW "))
                            {
                                k = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                            }
                            else if (string.IsNullOrEmpty(kod_kontrahenta))
                            {
                                // An empty code also gives the incidental contractor.
                                k = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                            }
                            else if (parametry.KodEnovy)
                            {
                                // With KodEnovy the code is not looked up at all:
                                // ustal_kontrahenta searches by tax number or name and may create
                                // the contractor, with kasowy true so that the header is read as a
                                // cash header.
                                k = ustal_kontrahenta(string.Empty, dok.naglowek.kontrahent, crm, session, dok.naglowek, true);
                            }
                            else
                            {
                                // Without KodEnovy the contractor is only looked up by code and
                                // never created; a missing one is caught by the null check below.
                                k = crm.Kontrahenci.WgKodu[kod_kontrahenta];
                            }
                        }
                        else
                        {
                            // Descriptions of three characters or fewer skip the prefix check; the
                            // rest of the logic is the same as above.
                            if (string.IsNullOrEmpty(kod_kontrahenta))
                            {
                                k = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                            }
                            //Gdy parametr kod enovy zaznaczony to kontrahent o wskazanym kodzie nie jest sprawdzany.
                            else if (parametry.KodEnovy)
                            {
                                k = ustal_kontrahenta(string.Empty, dok.naglowek.kontrahent, crm, session, dok.naglowek, true);
                            }
                            else
                            {
                                k = crm.Kontrahenci.WgKodu[kod_kontrahenta];
                            }
                        }

                        // Any branch that leaves k null ends with the incidental contractor.
                        if (k == null)
                        {
                            k = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                        }
                    }

                    // Recipient type "2" is logged as a document for an employee and skipped. The
                    // return comes before t.Commit(), so a report created above for this document
                    // is not committed.
                    if (dok.naglowek.Typ_odbiorcy.ToString().Equals("2"))
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Dokument {0} został pominięty. Dokument dla pracownika.", dok.naglowek.Pelny_numer), logStr);
                        // The only path on which DodajKPKW returns false.
                        return false;
                    }

                    // Only type "KP" makes a receipt; every other type reaching here makes a
                    // payment.
                    if (dok.naglowek.Typ_dokumentu.Equals("KP"))
                    {
                        // The document is created in the report found or created above and added
                        // to the cash table before its fields are set.
                        var kp = new DokumentWplata(raport);
                        kasa.DokumentyKasowe.AddRow(kp);
                        // The date is set only when the row is still editable.
                        if (!kp.IsReadOnlyData())
                        {
                            kp.Data = (Date)dok.naglowek.Data_wystawienia;
                        }

                        if (!dok.naglowek.Typ_odbiorcy.ToString().Equals("2"))
                        {
                            kp.Zaplata.Podmiot = k;
                        }

                        // The amount comes from the header and is always in PLN.
                        kp.Zaplata.Kwota = new Currency(dok.naglowek.kwota, waluta);

                        // A zero amount throws an exception with an empty message, so wynikKasa
                        // records only the document number with a blank reason.
                        if (kp.Zaplata.Kwota.Value == decimal.Zero)
                        {
                            throw new System.Exception();
                        }

                        // The description is also copied into the document-numbers field of the
                        // payment.
                        kp.Zaplata.NumeryDokumentow = dok.naglowek.Opis;
                        // The source number is stored only if a feature with that name is defined
                        // in the database; otherwise it is dropped without a log line.
                        if (kp.Features.Definitions.Contains("numer Subiekt"))
                        {
                            kp.Features["numer Subiekt"] = dok.naglowek.Numer;
                        }
                        // The description is filled only when it is still empty after creation,
                        // with the header text or a fixed word as a fallback.
                        if (string.IsNullOrEmpty(kp.Zaplata.Opis))
                        {
                            if (!string.IsNullOrEmpty(dok.naglowek.Opis))
                            {
                                kp.Zaplata.Opis = dok.naglowek.Opis;
                            }
                            else
                            {
                                kp.Zaplata.Opis = "wpłata";
                            }
                        }

                        // The receipt is marked as approved before the commit.
                        kp.Zatwierdzony = true;
                    }
                    else
                    {
                        // Payment branch, built the same way as the receipt above.
                        var kw = new DokumentWyplata(raport);
                        kasa.DokumentyKasowe.AddRow(kw);
                        if (!kw.IsReadOnlyData())
                        {
                            kw.Data = (Date)dok.naglowek.Data_wystawienia;
                        }

                        // Unlike the receipt, the payer is set without checking the recipient
                        // type; type "2" has already returned above.
                        kw.Zaplata.Podmiot = k;
                        kw.Zaplata.Kwota = new Currency(dok.naglowek.kwota, waluta);

                        // Same zero-amount rule as for receipts.
                        if (kw.Zaplata.Kwota.Value == decimal.Zero)
                        {
                            throw new System.Exception();
                        }

                        // Same mapping of the description into the document-numbers field.
                        kw.Zaplata.NumeryDokumentow = dok.naglowek.Opis;
                        if (kw.Features.Definitions.Contains("numer Subiekt"))
                        {
                            // Same optional feature as for receipts.
                            kw.Features["numer Subiekt"] = dok.naglowek.Numer;
                        }
                        // A payment whose description starts with "ZW " is marked as settled and
                        // as a refund; the length check keeps Substring in range.
                        if (dok.naglowek.Opis.Length > 3 && dok.naglowek.Opis.Substring(0, 3).Equals("ZW "))
                        {
                            kw.Zaplata.Rozliczana = true;
                            kw.Zaplata.Zwrot = true;
                        }

                        // The same marking applies to descriptions starting with "KFS ", a
                        // four-character prefix.
                        if (dok.naglowek.Opis.Length > 4 && dok.naglowek.Opis.Substring(0, 4).Equals("KFS "))
                        {
                            kw.Zaplata.Rozliczana = true;
                            kw.Zaplata.Zwrot = true;
                        }

                        // Same description fallback as for receipts, with a different fixed word.
                        if (string.IsNullOrEmpty(kw.Zaplata.Opis))
                        {
                            if (!string.IsNullOrEmpty(dok.naglowek.Opis))
                            {
                                kw.Zaplata.Opis = dok.naglowek.Opis;
                            }
                            else
                            {
                                kw.Zaplata.Opis = "wypłata";
                            }
                        }

                        // The payment is marked as approved before the commit.
                        kw.Zatwierdzony = true;
                    }

                    // Commits the report, if one was created, together with the cash document.
                    t.Commit();
                }
            }
            catch (System.Exception mex)
            {
                // Collects the document number and the error text for the summary written by
                // kasowe.
                wynikKasa += string.Format("{0} - {1}\n\n", dok.naglowek.Pelny_numer, mex.Message);
            }
            // Returns true even after a failure; the failure shows only in wynikKasa.
            return true;
        }

        /// <summary>
        /// A code longer than DlugoscKoduKontrahenta keeps only its last characters and gets the
        /// prefix "I".
        /// </summary>
        private string Ustal_kod_kontrahenta(string kod)
        {
            string tmp = kod;
            // Shorter or equal codes are returned unchanged.
            if (tmp.Length > parametry.DlugoscKoduKontrahenta)
            {


                // With a limit of 5, "ABC123456" loses its first 4 characters and becomes
                // "I23456", so the result is one character longer than the limit.
                tmp = "I" + tmp.Remove(0, tmp.Length - parametry.DlugoscKoduKontrahenta);

            }
            // The same shortened code is used for lookup and, in DodajKontrahent, for the new
            // contractor.
            return tmp;
        }

        /// <summary>
        /// Used only for sales entries; purchases take the supplier's number instead.
        /// </summary>
        private string UstalNumerDokumentu(DokumentMagazynowoHandlowy dok)
        {
            // With DodajPrefix, type "FS" and number "12/A" give "FS 12/A".
            if (parametry.DodajPrefix)
            {
                return string.Format("{0} {1}", dok.naglowek.Typ_dokumentu, dok.naglowek.Pelny_numer_dokumentu);
            }

            // Without the prefix the full number is used as it is.
            return dok.naglowek.Pelny_numer_dokumentu;
        }

        /// <summary>
        /// Metoda służąca do dodawania dokumentu magazynowego.
        /// </summary>
        /// <param name="dok">Dokument.</param>
        /// <returns>Wartosc true jeżeli dokument został dodany.</returns>
        private bool dodajSprzedaz(SubiektOdczyt.DokumentMagazynowoHandlowy dok)
        {
            // A zero gross total skips the document, with a log line that has no error text.
            if (dok.naglowek.Brutto != 0)
            {
                try
                {
                    // The document currency decides below whether amounts are converted and
                    // whether the payment amount is set.
                    string waluta = dok.naglowek.Waluta;
                    var crm = CRMModule.GetInstance(session);
                    EwidencjaVatModule vat = EwidencjaVatModule.GetInstance(session);

                    //utworz kontrahenta jezeli nie istnieje
                    Soneta.CRM.Kontrahent kontrahent;
                    // The code is computed even for receipts and returns, which do not use it.
                    string kod_kontrahenta = Ustal_kod_kontrahenta(dok.naglowek.kontrahent.Kod_identyfikacyjny);
                    // "PA" is compared exactly, while "ZW" ignores case; both use the incidental
                    // contractor.
                    if (dok.naglowek.Typ_dokumentu.Equals("PA") || dok.naglowek.Typ_dokumentu.ToUpper().Equals("ZW"))
                    {
                        kontrahent = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                    }
                    else
                    {
                        // Without KodEnovy, an empty code means the incidental contractor.
                        if (!parametry.KodEnovy && string.IsNullOrEmpty(kod_kontrahenta))
                        {
                            kontrahent = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                        }
                        else if (!parametry.KodEnovy)
                        {
                            // Without KodEnovy, a non-empty code is looked up first and, if it is
                            // missing, the contractor is searched for or created with that code.
                            kontrahent = ustal_kontrahenta(kod_kontrahenta, dok.naglowek.kontrahent, crm, session, dok.naglowek, false);
                        }
                        else
                        {
                            // With KodEnovy an empty code is passed, so the contractor is found by
                            // tax number or name, or created without a code of its own.
                            kontrahent = ustal_kontrahenta(string.Empty, dok.naglowek.kontrahent, crm, session, dok.naglowek, false);
                        }
                    }

                    // The contractor was resolved before this scope, and DodajKontrahent commits
                    // its own scope, so a newly created contractor remains even if this invoice
                    // later fails.
                    using (var t = session.Logout(true))
                    {
                        var core = CoreModule.GetInstance(session);

                        // The new sales entry is added to the register table before its fields are
                        // set.
                        var ewidencjaSP = new SprzedazEwidencja();
                        core.DokEwidencja.AddRow(ewidencjaSP);

                        // Number built with or without the type prefix, as the settings say.
                        ewidencjaSP.NumerDokumentu = UstalNumerDokumentu(dok);

                        // An error while choosing the register is swallowed, and the entry
                        // continues with the definition it has at that point.
                        try
                        {
                            // true marks the call as sales, which affects the non-EU rule in
                            // ustalRejestr.
                            ewidencjaSP.Definicja = ustalRejestr(dok.naglowek, kontrahent, dok.naglowek.Kraj, true);
                        }
                        catch { }

                        // Document and receipt dates are both the issue date.
                        ewidencjaSP.DataDokumentu = (Date)dok.naglowek.Data_wystawienia;
                        ewidencjaSP.DataWplywu = ewidencjaSP.DataDokumentu;

                        // The operation date is the sale date, and the register date follows the
                        // receipt date, that is, the issue date.
                        ewidencjaSP.DataOperacji = (Date)dok.naglowek.Data_sprzedaży;
                        ewidencjaSP.DataEwidencji = ewidencjaSP.DataWplywu;
                        ewidencjaSP.Podmiot = kontrahent;
                        // The default description can be replaced below for corrections, returns
                        // and receipt invoices.
                        ewidencjaSP.Opis = parametry.OpisFS;


                        // VAT lines are filled before the payment step below, which reads the
                        // entry's payments after session.Events.Invoke().
                        uzupelnij_vat(dok, ewidencjaSP, core, waluta, vat, session);

                        // Payment terms are adjusted only outside the receipt-invoice and return
                        // registers.
                        if (ewidencjaSP.Definicja != parametry.ParEwid && ewidencjaSP.Definicja != parametry.ZWEwid)
                        {
                            // A sales correction stores the corrected number and gets a fixed
                            // description.
                            if (dok.naglowek.Typ_dokumentu.Equals("KFS"))
                            {
                                // The corrected number is copied as read from the file, with no
                                // prefix added.
                                string numer_dokumentu_korygowanego = dok.naglowek.Numer_dokumentu_korygowanego;
                                ewidencjaSP.NrDokumentuK = numer_dokumentu_korygowanego;
                                ewidencjaSP.Opis = "korekta sprzedaży towarów";
                                // Runs pending session events before the entry's payments are
                                // read.
                                session.Events.Invoke();
                                var kasa = KasaModule.GetInstance(session);
                                // The payment row is read without a cast, so the code below first
                                // treats it as Zobowiazanie and, when that cast fails, as
                                // Naleznosc.
                                var naleznosc = ewidencjaSP.Platnosci.GetNext();
                                // For a foreign currency, a gross that gives a zero Currency value
                                // throws; the outer catch logs it and the commit is skipped.
                                if (waluta != "PLN")
                                {
                                    if (new Currency(dok.naglowek.Brutto, waluta).Value == decimal.Zero)
                                    {
                                        throw new System.Exception("Błąd podczas wprowadzania dokumentu w obcej walucie.");
                                    }
                                }
                                // The payment method is "Gotówka" when the due date equals the
                                // sale date and "Przelew" otherwise; the due date is copied in
                                // both cases.
                                try
                                {
                                    ((Zobowiazanie)naleznosc).SposobZaplaty = dok.naglowek.Termin_płatności == dok.naglowek.Data_sprzedaży ? kasa.SposobyZaplaty.WgNazwy["Gotówka"] : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                    ((Platnosc)naleznosc).Termin = (Date)dok.naglowek.Termin_płatności;
                                    // Only foreign-currency payments get their amount set, to the
                                    // gross in the document currency, because the VAT lines hold
                                    // amounts converted to PLN.
                                    if (waluta != "PLN")
                                    {
                                        ((Zobowiazanie)naleznosc).Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                    }
                                }
                                catch
                                {
                                    ((Naleznosc)naleznosc).SposobZaplaty = dok.naglowek.Termin_płatności == dok.naglowek.Data_sprzedaży ? kasa.SposobyZaplaty.WgNazwy["Gotówka"] : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                    ((Platnosc)naleznosc).Termin = (Date)dok.naglowek.Termin_płatności;
                                    // Same foreign-currency amount rule on the fallback path.
                                    if (waluta != "PLN")
                                    {
                                        ((Naleznosc)naleznosc).Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                    }
                                }
                            }
                            // A sales invoice casts its first payment straight to Naleznosc and
                            // leaves it alone when there is none.
                            if (dok.naglowek.Typ_dokumentu.Equals("FS"))
                            {
                                // Runs pending session events before the first payment is read.
                                session.Events.Invoke();
                                var kasa = KasaModule.GetInstance(session);
                                // The direct cast means a payment of another type fails here and
                                // the whole invoice is logged as failed.
                                var naleznosc = (Naleznosc)ewidencjaSP.Platnosci.GetNext();
                                // Same foreign-currency zero check as for corrections.
                                if (waluta != "PLN")
                                {
                                    if (new Currency(dok.naglowek.Brutto, waluta).Value == decimal.Zero)
                                    {
                                        throw new System.Exception("Błąd podczas wprowadzania dokumentu w obcej walucie.");
                                    }
                                }
                                // Skips the payment settings when the entry has no payment.
                                if (naleznosc != null)
                                {
                                    // Same method rule: the same due and sale dates give
                                    // "Gotówka", otherwise "Przelew".
                                    naleznosc.SposobZaplaty = dok.naglowek.Termin_płatności == dok.naglowek.Data_sprzedaży ? kasa.SposobyZaplaty.WgNazwy["Gotówka"] : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                    naleznosc.Termin = (Date)dok.naglowek.Termin_płatności;
                                    // Foreign-currency payments get the gross in the document
                                    // currency.
                                    if (waluta != "PLN")
                                    {
                                        naleznosc.Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                    }
                                }

                            }
                        }
                        // A return takes its description and corrected number from the order
                        // number, replacing any text set above.
                        if (dok.naglowek.Typ_dokumentu == "ZW")
                        {
                            // The order number is added to the end of the fixed return
                            // description.
                            ewidencjaSP.Opis = "Zwrot ze sprzedaży detalicznej " + dok.naglowek.Numer_zamowienia;
                            ewidencjaSP.NrDokumentuK = dok.naglowek.Numer_zamowienia;
                        }
                        else if (ewidencjaSP.Definicja == parametry.ParEwid)
                        {
                            ewidencjaSP.Opis = "Faktura do Paragonu " + dok.naglowek.Numer_dokumentu_korygowanego;
                        }

                        // GTU codes and procedures are attached only to VAT entries that are
                        // neither receipts nor returns.
                        if (ewidencjaSP.PodlegaVAT && !dok.naglowek.Typ_dokumentu.Equals("PA") && !dok.naglowek.Typ_dokumentu.ToUpper().Equals("ZW"))
                        {

                            #region GTU

                            // GTU codes of the document are used only when the list is present and
                            // non-empty.
                            if (dok.gtu != null && dok.gtu.Count() > 0)
                            {
                                foreach (var gtu in dok.gtu)
                                {
                                    // Each GTU code is looked up among procedures of type GTU; an
                                    // unknown code is only logged, and the entry is still saved.
                                    ProceduraVAT procedura = core.ProceduryVAT.WgTypu[TypProceduryVAT.GTU, gtu];
                                    if (procedura != null)
                                    {
                                        // The relation row is created for the entry and added
                                        // before its procedure is set.
                                        RelProceduraVAT rel = new RelProceduraVAT(ewidencjaSP);
                                        core.RelProceduryVAT.AddRow(rel);
                                        rel.Procedura = procedura;
                                    }
                                    else
                                    {
                                        // The log line names the entry number and the code that
                                        // has no matching procedure.
                                        System.Diagnostics.Trace.WriteLine(string.Format("Dla dokumentu sprzedaży {0} nie można ustawić procedury {1} ", ewidencjaSP.NumerDokumentu, gtu), logStr);
                                    }
                                }
                            }
                            #endregion

                            #region Procedury

                            // Sales procedures are used only when the list is present and
                            // non-empty.
                            if (dok.procedury != null && dok.procedury.Count() > 0)
                            {
                                foreach (var procedura in dok.procedury)
                                {
                                    // Sales procedures are looked up under the sales invoice type,
                                    // so a code known only for purchases is not found here.
                                    ProceduraVAT proceduraVAT = core.ProceduryVAT.WgTypu[TypProceduryVAT.SprzedazEwidencjaFaktura, procedura];
                                    if (proceduraVAT != null)
                                    {
                                        // Same relation pattern as for GTU codes.
                                        RelProceduraVAT rel = new RelProceduraVAT(ewidencjaSP);
                                        core.RelProceduryVAT.AddRow(rel);
                                        rel.Procedura = proceduraVAT;
                                    }
                                    else
                                    {
                                        // Logs the procedure code that could not be matched; the
                                        // entry is still saved.
                                        System.Diagnostics.Trace.WriteLine(string.Format("Dla dokumentu sprzedaży {0} nie można ustawić procedury {1} ", ewidencjaSP.NumerDokumentu, procedura), logStr);
                                    }
                                }
                            }
                            #endregion

                        }
                        
                        // Commits the entry, its VAT lines, payment changes and procedure links
                        // together.
                        t.Commit();
                    }
                }
                catch (System.Exception mex)
                {

                    // Any failure above skips the commit, so the entry is not saved; the number
                    // and the reason are logged.
                    System.Diagnostics.Trace.WriteLine(string.Format("Problem podczas wczytywania dokumentu sprzedaży nr: {0}\n{1}", dok.naglowek.Pelny_numer_dokumentu, mex.Message), logStr);
                }
            }
            else
            {
                // Log line for the zero-gross case, with no reason text.
                System.Diagnostics.Trace.WriteLine(string.Format("Problem podczas wczytywania dokumentu sprzedaży nr: {0}", dok.naglowek.Pelny_numer_dokumentu), logStr);
            }
            // Returns true in every case.
            return true;
        }

        /// <summary>
        /// Metoda służaca do dodawania dokumentów zakupu.
        /// </summary>
        /// <param name="dok">Dokument.</param>
        /// <returns>Zwraca wartosc true jeżeli dokument został dodany.</returns>
        private bool dodajZakup(SubiektOdczyt.DokumentMagazynowoHandlowy dok)
        {
            // Unlike sales, contractor resolution runs inside the document's edit scope.
            try
            {
                // The whole purchase, including contractor resolution, is committed only by
                // t.Commit() at the end of this scope.
                using (var t = session.Logout(true))
                {

                    // The document currency decides below whether amounts are converted and
                    // whether the payment amount is set.
                    string waluta = dok.naglowek.Waluta;
                    var core = CoreModule.GetInstance(session);
                    var crm = CRMModule.GetInstance(session);
                    var ksiega = KsiegaModule.GetInstance(session);

                    var vat = EwidencjaVatModule.GetInstance(session);
                    // The same code shortening as for sales, applied to the purchase contractor.
                    string kod_kontrahenta = Ustal_kod_kontrahenta(dok.naglowek.kontrahent.Kod_identyfikacyjny);
                    Soneta.CRM.Kontrahent kontrahent;
                    // KodEnovy is checked first here, so with it set an empty code is passed even
                    // when the file has a code; there is no receipt or return special case for
                    // purchases.
                    if (parametry.KodEnovy)
                    {
                        kontrahent = ustal_kontrahenta(string.Empty, dok.naglowek.kontrahent, crm, session, dok.naglowek, false);
                    }
                    else if (!string.IsNullOrEmpty(kod_kontrahenta))
                    {
                        // A non-empty code is looked up and, if missing, the contractor is
                        // searched for or created with that code.
                        kontrahent = ustal_kontrahenta(kod_kontrahenta, dok.naglowek.kontrahent, crm, session, dok.naglowek, false);
                    }
                    else
                    {
                        // Without KodEnovy and without a code, the incidental contractor is used.
                        kontrahent = crm.Kontrahenci.WgKodu["!INCYDENTALNY"];
                    }

                    // The new purchase entry is added to the register table before its fields are
                    // set.
                    var ewidencjaZP = new ZakupEwidencja();
                    core.DokEwidencja.AddRow(ewidencjaZP);

                    // The supplier's own number is preferred; DodajPrefix does not apply to
                    // purchases.
                    ewidencjaZP.NumerDokumentu =
                        !string.IsNullOrEmpty(dok.naglowek.Numer_dokumentu_dostawcy) ? dok.naglowek.Numer_dokumentu_dostawcy : dok.naglowek.Pelny_numer_dokumentu;

                    // An error while choosing the register is swallowed, and the entry continues
                    // with the definition it has at that point.
                    try
                    {
                        // false marks the call as a purchase, so a non-EU contractor selects
                        // WNTEwid.
                        ewidencjaZP.Definicja = ustalRejestr(dok.naglowek, kontrahent, dok.naglowek.Kraj, false);
                    }
                    catch { }

                    // Same date mapping as for sales: document and receipt dates are the issue
                    // date.
                    ewidencjaZP.DataDokumentu = (Date)dok.naglowek.Data_wystawienia;
                    ewidencjaZP.DataWplywu = ewidencjaZP.DataDokumentu;

                    // The operation date is the sale date, and the register date follows the
                    // receipt date.
                    ewidencjaZP.DataOperacji = (Date)dok.naglowek.Data_sprzedaży;
                    ewidencjaZP.DataEwidencji = ewidencjaZP.DataWplywu;
                    ewidencjaZP.Podmiot = kontrahent;
                    // The default purchase description can be replaced below for corrections.
                    ewidencjaZP.Opis = parametry.OpisFZ;
                    // VAT lines are filled before the payment step below, which reads the entry's
                    // payments after session.Events.Invoke().
                    uzupelnij_vat(dok, ewidencjaZP, core, waluta, vat, session);

                    // Payment terms are adjusted only outside the receipt-invoice and return
                    // registers.
                    if (ewidencjaZP.Definicja != parametry.ParEwid && ewidencjaZP.Definicja != parametry.ZWEwid)
                    {
                        // A purchase correction stores the corrected number and gets a fixed
                        // description.
                        if (dok.naglowek.Typ_dokumentu.Equals("KFZ"))
                        {
                            string numer_dokumentu_korygowanego = dok.naglowek.Numer_dokumentu_korygowanego;
                            ewidencjaZP.NrDokumentuK = numer_dokumentu_korygowanego;
                            ewidencjaZP.Opis = "korekta zakupu towarów";
                            // Runs pending session events before the entry's payments are read.
                            session.Events.Invoke();
                            var kasa = KasaModule.GetInstance(session);
                            // The payment row is read without a cast, so the code below first
                            // treats it as Naleznosc and, when that cast fails, as Zobowiazanie,
                            // the reverse of the sales order.
                            var zobowiazanie = ewidencjaZP.Platnosci.GetNext();
                            // For a foreign currency, a zero Currency value of the gross throws,
                            // and the outer catch logs it.
                            if (waluta != "PLN")
                            {
                                if (new Currency(dok.naglowek.Brutto, waluta).Value == decimal.Zero)
                                {
                                    throw new System.Exception("Błąd podczas wprowadzania dokumentu w obcej walucie.");
                                }
                            }
                            // Same method rule: equal due and sale dates give "Gotówka", otherwise
                            // "Przelew".
                            try
                            {
                                ((Naleznosc)zobowiazanie).SposobZaplaty = dok.naglowek.Termin_płatności == dok.naglowek.Data_sprzedaży ? kasa.SposobyZaplaty.WgNazwy["Gotówka"] : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                ((Naleznosc)zobowiazanie).Termin = (Date)dok.naglowek.Termin_płatności;
                                if (waluta != "PLN")
                                {
                                    ((Naleznosc)zobowiazanie).Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                }
                            }
                            catch
                            {
                                ((Zobowiazanie)zobowiazanie).SposobZaplaty = dok.naglowek.Termin_płatności == dok.naglowek.Data_sprzedaży ? kasa.SposobyZaplaty.WgNazwy["Gotówka"] : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                ((Zobowiazanie)zobowiazanie).Termin = (Date)dok.naglowek.Termin_płatności;
                                // Only foreign-currency payments get the gross in the document
                                // currency.
                                if (waluta != "PLN")
                                {
                                    ((Zobowiazanie)zobowiazanie).Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                }
                            }
                        }
                        // A purchase invoice casts its first payment straight to Zobowiazanie and
                        // leaves it alone when there is none.
                        if (dok.naglowek.Typ_dokumentu.Equals("FZ"))
                        {
                            // Runs pending session events before the first payment is read.
                            session.Events.Invoke();
                            var kasa = KasaModule.GetInstance(session);
                            // The direct cast means a payment of another type fails here and the
                            // purchase is logged as failed.
                            var zobowiazanie = (Zobowiazanie)ewidencjaZP.Platnosci.GetNext();

                            // Same foreign-currency zero check as for corrections.
                            if (waluta != "PLN")
                            {
                                if (new Currency(dok.naglowek.Brutto, waluta).Value == decimal.Zero)
                                {
                                    throw new System.Exception("Błąd podczas wprowadzania dokumentu w obcej walucie.");
                                }
                            }
                            // Skips the payment settings when the entry has no payment.
                            if (zobowiazanie != null)
                            {
                                // Equal due and sale dates give "Gotówka", otherwise "Przelew".
                                zobowiazanie.SposobZaplaty = dok.naglowek.Termin_płatności
                                                               == dok.naglowek.Data_sprzedaży
                                    ? kasa.SposobyZaplaty.WgNazwy["Gotówka"]
                                    : kasa.SposobyZaplaty.WgNazwy["Przelew"];
                                zobowiazanie.Termin = (Date)dok.naglowek.Termin_płatności;
                                // Foreign-currency payments get the gross in the document
                                // currency.
                                if (waluta != "PLN")
                                {
                                    zobowiazanie.Kwota = new Currency(dok.naglowek.Brutto, waluta);
                                }
                            }

                        }
                    }

                    //migracja dotycząca procedur zakupowych, dlatego musi być zakupem a nie sprzedażą
                    if (ewidencjaZP.PodlegaVAT && dok.procedury != null && dok.procedury.Count() > 0)
                    {
                        // Purchases attach only procedures, looked up under the purchase invoice
                        // type; GTU codes are not used for them.
                        foreach (var procedura in dok.procedury)
                        {
                            ProceduraVAT proceduraVAT = core.ProceduryVAT.WgTypu[TypProceduryVAT.ZakupEwidencjaFaktura, procedura];
                            if (proceduraVAT != null)
                            {
                                // The relation row is created for the entry and added before its
                                // procedure is set.
                                RelProceduraVAT rel = new RelProceduraVAT(ewidencjaZP);
                                core.RelProceduryVAT.AddRow(rel);
                                rel.Procedura = proceduraVAT;
                            }
                            else
                            {
                                // An unknown procedure is only logged, and the entry is still
                                // saved.
                                System.Diagnostics.Trace.WriteLine(string.Format("Dla dokumentu zakupu {0} nie można ustawić procedury {1} ", ewidencjaZP.NumerDokumentu, procedura), logStr);
                            }
                        }
                    }

                    // Commits the entry, its VAT lines, payment changes and procedure links
                    // together.
                    t.Commit();
                }
            }
            catch (System.Exception mex)
            {
                // Any failure above skips the commit; the number and the reason are logged.
                System.Diagnostics.Trace.WriteLine(string.Format("Problem podczas wszytywania dokumentu zakupu nr: {0}\n{1}", dok.naglowek.Pelny_numer_dokumentu, mex.Message), logStr);
            }
            // Returns true in every case.
            return true;
        }

        /// <summary>
        /// Metoda sprawdza podane dane i ustala kontrahenta.
        /// </summary>
        /// <param name="kod_kontrahenta">Wybrany kod kontrahenta.</param>
        /// <param name="k">Odczytany z pliku kontrahent.</param>
        /// <param name="crm">Moduł obsługujący kontrahentów.</param>
        /// <param name="session">Bierząca sesja.</param>
        /// <param name="o">Dokument w którym znajduje się kontrahent.</param>
        /// <param name="kasowy">Dokument kasowo bankowy.</param>
        private Soneta.CRM.Kontrahent ustal_kontrahenta(string kod_kontrahenta, SubiektOdczyt.Kontrahent k, Soneta.CRM.CRMModule crm, Session session, Object o, Boolean kasowy)
        {
            // Order of lookup: by code, then by tax number or name, then creation from the file
            // data, then the incidental contractor.
            Soneta.CRM.Kontrahent tmpKontr = null;
            try
            {
                // Any exception from the code lookup, for example on an empty code, is treated as
                // not found.
                tmpKontr = crm.Kontrahenci.WgKodu[kod_kontrahenta];
            }
            catch
            {
                //Nie wystąpił błąd. Tylko kontrahent nie istnieje.
            }
            // Everything below runs only when the code gave no contractor.
            if (tmpKontr == null)
            {
                //Szukaj w bazie kontrahenta o podobnym nipie lub podobnej nazwie.
                string tNip = k.NIP.Replace("-", "");
                // Hyphens are dropped before searching, so "123-456" is searched as "123456". The
                // name is tried only when the tax number is empty, so a non-empty number with no
                // match goes straight to creation.
                if (!string.IsNullOrEmpty(tNip))
                {
                    // Returns the first match at once and creates nothing.
                    foreach (Kontrahent kont in crm.Kontrahenci.WgEuVAT[tNip])
                    {
                        return kont;
                    }
                }
                else
                {
                    // With no tax number, the first contractor with the same full name is
                    // returned.
                    foreach (Kontrahent kont in crm.Kontrahenci.WgNazwy[k.pełna_nazwa])
                    {
                        return kont;
                    }
                }
                // kasowy must match the type of o, because o is cast to the header type chosen
                // here.
                if (!kasowy)
                {
                    NaglowekMagazynowoHandlowy dok2 = ((NaglowekMagazynowoHandlowy)o);
                    //Jeżeli nie znaleziono kontrahenta wczyta go z pliku miast domyślnego.
                    try
                    {
                        // Creates the contractor from the file data, with the given code.
                        tmpKontr = DodajKontrahent(session, k, kod_kontrahenta, dok2.Typ_dokumentu);
                    }
                    catch (System.Exception ec)
                    {
                        // A failed creation is wrapped with the document's type and number and
                        // rethrown, so the calling document is logged as failed.
                        throw new System.Exception("Nie można dopisać kontrahenta z dokumentu " + dok2.Typ_dokumentu + " nr " + dok2.Pelny_numer_dokumentu + ". \n Import zostanie przerwany.", ec);
                    }
                }
                else
                {
                    // Cash headers are cast to their own type; the error message names their
                    // number and description.
                    NaglowekKasowoBankowy dok1 = ((NaglowekKasowoBankowy)o);
                    try
                    {
                        // Creates the contractor from the file data for a cash document.
                        tmpKontr = DodajKontrahent(session, k, kod_kontrahenta, dok1.Typ_dokumentu);
                    }
                    catch (System.Exception ec)
                    {
                        // A failed creation is wrapped with the cash document's number and
                        // description and rethrown.
                        throw new System.Exception("Nie można dopisać kontrahenta z dokumentu " + dok1.Numer + " " + dok1.Opis + ". \n Import zostanie przerwany.", ec);
                    }
                }

                //Gdy oba przypadki zawiodą w ostateczności ustawi na INCYDENTALNY.
                if (tmpKontr == null)
                {
                    // Falls back to crm.Kontrahenci.Incydentalny when creation returned nothing.
                    tmpKontr = crm.Kontrahenci.Incydentalny;
                }
                // Returns the created contractor or that fallback.
                return tmpKontr;
            }
            else
            {
                // A contractor found by code is returned without further checks.
                return tmpKontr;
            }
        }

        /// <summary>
        /// Metoda uzupełnia VAT.
        /// </summary>
        /// <param name="dok">Wybrany dokument.</param>
        /// <param name="ewidencja">Ewidencja sprzedaży lub zakupu.</param>
        /// <param name="core">Moduł Core.</param>
        /// <param name="waluta">Waluta dokumentu.</param>
        /// <param name="vat">Moduł Vat.</param>
        /// <param name="session">Sesja.</param>
        private void uzupelnij_vat(SubiektOdczyt.DokumentMagazynowoHandlowy dok, VATEwidencja ewidencja, CoreModule core, string waluta, EwidencjaVatModule vat, Session session)
        {
            // Exchange-rate table used to convert foreign-currency lines at the issue date.
            TabelaKursowa tk = WalutyModule.GetInstance(session).TabeleKursowe.NBP;
            // Adds one VAT element for each line of the document, in file order.
            foreach (SubiektOdczyt.ZawartoscMagazynowoHandlowy zaw in dok.zawartosc)
            {
                try
                {
                    ElemEwidencjiVAT eles;

                    // The element kind follows the entry type: a type name containing "Sprzeda"
                    // gives a sales element, any other gives a purchase element.
                    if (ewidencja.Typ.ToString() == "SprzedazEwidencja" || ewidencja.Typ.ToString().Contains("Sprzeda"))
                    {
                        eles = new ElemEwidencjiVATSprzedaz(ewidencja);
                    }
                    else
                    {
                        eles = new ElemEwidencjiVATZakup(ewidencja);

                    }
                    // The element is added before its values are set.
                    vat.EleEwidencjiVATT.AddRow(eles);
                    // For the symbol "23" no rate is set and the element keeps the rate it has
                    // when created; every other symbol goes through UstalStawkeVAT, which may
                    // throw.
                    if (zaw.Symbol_stawki_VAT != "23")
                    {
                        ((EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow)eles).DefinicjaStawki = UstalStawkeVAT(zaw, core);
                    }

                    // Net and VAT are each converted at the issue-date rate and gross is their
                    // sum: 100 EUR net and 23 EUR VAT at 4.5 give 450 + 103.50 = 553.50. A line
                    // with zero gross is deleted.
                    if (waluta != "PLN")
                    {
                        ((ElemEwidencjiVATAkcyzy)eles).Netto = tk.Przelicz(new Currency(zaw.Netto, waluta), (Date)dok.naglowek.Data_wystawienia);
                        ((ElemEwidencjiVATAkcyzy)eles).VAT = tk.Przelicz(new Currency(zaw.VAT, waluta), (Date)dok.naglowek.Data_wystawienia);
                        ((ElemEwidencjiVATAkcyzy)eles).Brutto = ((ElemEwidencjiVATAkcyzy)eles).Netto + ((ElemEwidencjiVATAkcyzy)eles).VAT;
                        // Deleting lines with zero gross keeps empty lines out of the entry.
                        if (((ElemEwidencjiVATAkcyzy)eles).Brutto == (Currency)0)
                        {
                            eles.Delete();
                        }
                    }
                    else
                    {
                        ((ElemEwidencjiVATAkcyzy)eles).Netto = new Currency(zaw.Netto, dok.naglowek.Waluta);
                        ((ElemEwidencjiVATAkcyzy)eles).VAT = new Currency(zaw.VAT, waluta);
                        // The PLN branch does not set Brutto itself; the check reads it as the
                        // element holds it after Netto and VAT are set.
                        if (((ElemEwidencjiVATAkcyzy)eles).Brutto == (Currency)0)
                        {
                            eles.Delete();
                        }
                    }
                }
                catch (Exception mex)
                {
                    // Any error stops the loop and goes to the calling method, which logs the
                    // document and skips its commit.
                    throw mex;
                }
            }

        }

        /// <summary>
        /// Metoda służąca do dodawania Kontrahenta.
        /// </summary>
        /// <param name="session">Bierząca sesja.</param>
        /// <param name="s_kontrahent">Odczytany z pliku kontrahent.</param>
        /// <param name="kod">Kod kontrahenta.</param>
        /// <returns>Dodany kontrahent.</returns>
        private Kontrahent DodajKontrahent(Session session, SubiektOdczyt.Kontrahent s_kontrahent, string kod, string typ_dokumentu)
        {
            // Creates the contractor in its own edit scope, committed before this method returns.
            var crm = CRMModule.GetInstance(session);
            Kontrahent noweKontr;
            // The new contractor is committed by t.Commit() at the end of this scope; an exception
            // from the wrapping catches skips it.
            using (var t = session.Logout(true))
            {
                try
                {
                    // The new contractor is added to the table before its fields are set.
                    noweKontr = new Kontrahent();
                    crm.Kontrahenci.AddRow(noweKontr);
                    // The code is set only when one is given and KodEnovy is off; otherwise the
                    // new row keeps its default code.
                    if (!string.IsNullOrEmpty(kod) && !parametry.KodEnovy)
                    {
                        noweKontr.Kod = kod;
                    }
                    // The name is the full name read from the file.
                    noweKontr.Nazwa = s_kontrahent.pełna_nazwa;
                    // This also changes the source object, so later uses of the same contractor
                    // data see the tax number without hyphens.
                    s_kontrahent.NIP = s_kontrahent.NIP.Replace("-", "");
                    noweKontr.EuVAT = s_kontrahent.NIP;
                    // The street is cut to 50 characters.
                    if (s_kontrahent.Ulica_numer.Length > 50)
                    {
                        noweKontr.Adres.Ulica = s_kontrahent.Ulica_numer.Remove(50);
                    }
                    else
                    {
                        noweKontr.Adres.Ulica = s_kontrahent.Ulica_numer;
                    }
                    // The city is cut to 26 characters.
                    if (s_kontrahent.Miasto.Length > 26)
                    {
                        noweKontr.Adres.Miejscowosc = s_kontrahent.Miasto.Remove(26);
                    }
                    else
                    {
                        noweKontr.Adres.Miejscowosc = s_kontrahent.Miasto;
                    }
                    //Pobranie Kodu UE.
                    string ueKod = UE(s_kontrahent.NIP);

                    // UE gives "" for an empty tax number, "-" when it starts with a digit, and
                    // otherwise its first two characters, for example "DE" for "DE123".
                    string kod_kraju = ueKod;

                    // A digit-first tax number takes the country from the address; an empty or
                    // "PL" country is not set here but is set to "PL" by the check at the end.
                    if (ueKod.Equals("-"))//jeżeli pierwsze liczby to reszta nie jest brana pod uwagę.
                    {
                        kod_kraju = s_kontrahent.Państwo.ToUpper();
                        if (!(kod_kraju.Trim() == "" || kod_kraju.Trim() == "PL"))
                        {
                            noweKontr.Adres.KodKraju = kod_kraju;
                        }
                    }
                    else if (ueKod.Equals("PL"))
                    {

                        // A "PL" prefix sets the postal code and the country code "PL".
                        noweKontr.Adres.KodPocztowyS = s_kontrahent.Kod_pocztowy;
                        noweKontr.Adres.KodKraju = "PL";
                    }
                    else if (ueKod.Equals(""))
                    {
                        // With no tax number, the address country decides the kind of entity.
                        kod_kraju = s_kontrahent.Państwo.ToUpper();
                        //Dla paragonu i rachunku nie zerujemy nazwy kontrahenta bo idzie na incydetalnego.
                        if (string.IsNullOrEmpty(noweKontr.EuVAT) && (typ_dokumentu.Equals("ZW") || typ_dokumentu.Equals("PA")))
                        {
                            // With no tax number, types "ZW" and "PA" make a domestic final entity
                            // before the country is checked.
                            noweKontr.RodzajPodmiotu = RodzajPodmiotu.Krajowy;
                            noweKontr.StatusPodmiotu = StatusPodmiotu.Finalny;
                        }
                        else if (kod_kraju.Trim() == "PL")
                        {
                            // A "PL" country with no tax number makes a domestic entity.
                            noweKontr.RodzajPodmiotu = RodzajPodmiotu.Krajowy;
                        }
                        else if (!string.IsNullOrEmpty(kod_kraju) && !kod_kraju.Trim().Equals("PL"))
                        {
                            // Any other non-empty country is stored with a foreign postal code as
                            // an EU entity.
                            noweKontr.Adres.ZagranicznyKodPocztowy = s_kontrahent.Kod_pocztowy;
                            noweKontr.RodzajPodmiotu = RodzajPodmiotu.Unijny;
                        }
                    }
                    else
                    {
                        // Any other two-letter prefix stores only a foreign postal code, and the
                        // prefix becomes the country code below.
                        noweKontr.Adres.ZagranicznyKodPocztowy = s_kontrahent.Kod_pocztowy;
                    }
                    // Fills the country code only when it is still empty, so "DE" from the prefix
                    // or "PL" from the address ends up here, while an empty address country leaves
                    // it blank.
                    if (string.IsNullOrEmpty(noweKontr.Adres.KodKraju) && !string.IsNullOrEmpty(kod_kraju))
                    {
                        noweKontr.Adres.KodKraju = kod_kraju;
                    }
                }
                catch (ValueToLongException mex)
                {
                    // Both catches wrap the error with the contractor's name and tax number and
                    // rethrow, skipping the commit.
                    throw new System.Exception("Błąd podczas dodawania kontrahenta. \n \n Nie można dodać kontrahenta " + s_kontrahent.pełna_nazwa + " NIP:" + s_kontrahent.NIP + " \n Proszę sprawdzić dane źródłowe.\n " + mex.Message, mex);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Błąd podczas dodawania kontrahenta. \n \n Nie można dodać kontrahenta " + s_kontrahent.pełna_nazwa + " NIP:" + s_kontrahent.NIP + " \n Proszę sprawdzić dane źródłowe.\n " + ex.Message, ex);
                }
                // Commits the new contractor before the calling document's own scope commits.
                t.Commit();
            }
            // Returns the contractor created and committed above.
            return noweKontr;
        }

        /// <summary>
        /// Funkcja szuka UE dla kontrahenta.
        /// </summary>
        /// <param name="nip">NIP kontrahenta.</param>
        /// <returns>Zwraca Kod UE.</returns>
        private string UE(string nip)
        {
            // An empty or null tax number gives "", which DodajKontrahent handles with the address
            // country.
            if (string.IsNullOrEmpty(nip))
            {
                return "";
            }
            // Takes the first two characters; a one-character tax number throws here, and
            // DodajKontrahent wraps that error.
            string tmp = nip.Substring(0, 2);
            // A leading digit means the number has no country prefix, so the rest is not examined.
            if (Char.IsDigit(tmp.ToCharArray()[0]))
            {
                return "-";
            }
            // The prefix is returned as written, without changing its case.
            return tmp;


        }
    }
}
