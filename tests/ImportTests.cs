/*
 * End-to-end checks of the Subiekt EPP import against the in-memory host. They cover reading the
 * file into sales, purchase and cash lists, placing documents in the chosen registers with VAT
 * rates, payments and JPK markers, and matching or creating contractors. They also cover
 * converting foreign currency, skipping faulty documents with a log entry, and writing to the
 * database only on Save. Most tests call Skonfiguruj, then Importuj, and look up results by
 * document number in the returned session.
 */
using System;
using System.Linq;
using MigratorSubToEnova.BaseClasses;
using MigratorSubToEnova.Import.Extender;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Waluty;
using Xunit;

namespace MigratorSubToEnovaTesty
{
    public class ImportTests : ImportTestBase
    {
        /// <summary>
        /// Every date in these tests is in December 2026, so Dzien(15) is 15 December 2026.
        /// </summary>
        static Date Dzien(int dzien) => (Date)new DateTime(2026, 12, dzien);

        /// <summary>
        /// Percent is a record struct compared by its decimal value, so new Percent(0.23m) finds
        /// the 23% rate the Login seeds.
        /// </summary>
        static DefinicjaStawkiVat Stawka(Session session, StatusStawkiVat status, decimal procent)
            => CoreModule.GetInstance(session).DefStawekVat[status, new Percent(procent), false];

        /// <summary>
        /// GetNext gives the document's first payment row, or null when it has none.
        /// </summary>
        static Platnosc Platnosc(VATEwidencja dokument) => (Platnosc)dokument.Platnosci.GetNext();

        /// <summary>
        /// The contractor is saved in its own session, so it is already in the Login's database
        /// when Importuj opens the import session.
        /// </summary>
        Kontrahent Dodaj(Kontrahent kontrahent)
        {
            var session = login.CreateSession(false, false);
            CRMModule.GetInstance(session).Kontrahenci.AddRow(kontrahent);
            session.Save();
            return kontrahent;
        }

        [Fact]
        public void Odczyt_rozdziela_rodzaje_pomija_wylaczone_i_dopina_znaczniki_JPK()
        {
            // The setting is made through one session and honoured by the reading below, which
            // uses another: with FZ turned off, only the KFZ purchase is read, while the other
            // tests import FV/123/2026 as an FZ.
            Strona().FZField = false;
            var odczyt = new OdczytZPliku();

            // This only reads the file; without SubiektToEnova nothing reaches the registers.
            odczyt.odczyt(Plik("import.epp"), new ImportParam(login.CreateSession(false, false)));

            Assert.Equal(new[] { "FS", "FS", "FS", "FS", "KFS", "ZW" }, odczyt.sprzedaz.Select(d => d.naglowek.Typ_dokumentu));
            Assert.Equal(new[] { "KFZ" }, odczyt.zakup.Select(d => d.naglowek.Typ_dokumentu));
            // Five cash documents are read, but only three survive the import in the cash test
            // below.
            Assert.Equal(new[] { "KP", "KW", "KW", "KP", "KP" }, odczyt.kasowe.Select(d => d.naglowek.Typ_dokumentu));
            var fs = odczyt.sprzedaz[0];
            Assert.Equal(new[] { "01", "12" }, fs.gtu);
            Assert.Equal(new[] { "TP", "IMP" }, fs.procedury);
            // A document with no GTU markers gets null here, not an empty array.
            Assert.Null(odczyt.sprzedaz[1].gtu);
        }

        [Fact]
        public void Sprzedaz_trafia_do_ewidencji_z_rejestrem_stawkami_platnoscia_i_znacznikami()
        {
            Skonfiguruj();
            var session = Importuj();

            var fs = Dokument(session, "FS 1/12/2026");
            Assert.Equal("FV", fs.Definicja.ToString());
            Assert.Equal(Dzien(1), fs.DataDokumentu);
            Assert.Equal(Dzien(1), fs.DataOperacji);
            Assert.Equal("KLIENT1", fs.Podmiot.Kod);
            var elementy = Elementy(session, fs);
            // Elements are compared in the order the import adds them: the 23% line first, then
            // the 8% line.
            Assert.Equal(new[] { Stawka(session, StatusStawkiVat.Opodatkowana, 0.23m), Stawka(session, StatusStawkiVat.Opodatkowana, 0.08m) },
                elementy.Select(e => e.DefinicjaStawki));
            Assert.Equal(new[] { 1000m, 100m }, elementy.Select(e => e.Netto.Value));
            Assert.Equal(new[] { 230m, 8m }, elementy.Select(e => e.VAT.Value));
            var naleznosc = Assert.IsType<Naleznosc>(Platnosc(fs));
            Assert.Equal("Przelew", naleznosc.SposobZaplaty.Nazwa);
            // The term is 15 December, not the document date that the stub's own payment in
            // Zdarzenia would use, so the import has to set it.
            Assert.Equal(Dzien(15), naleznosc.Termin);
            // 1338 = 1000 + 230 + 100 + 8, the gross total of the two elements.
            Assert.Equal(1338m, naleznosc.Kwota.Value);
            // IMP is seeded only as a purchase procedure, so the sales lookup finds nothing; the
            // import logs that and keeps just the GTU codes and TP.
            Assert.Equal(new[] { "01", "12", "TP" },
                CoreModule.GetInstance(session).RelProceduryVAT.Where(r => r.Dokument == fs).Select(r => r.Procedura.Kod));
            Assert.Contains("Dla dokumentu sprzedaży FS 1/12/2026 nie można ustawić procedury IMP", log.ToString());

            var kfs = Dokument(session, "KFS 5/12/2026");
            Assert.Equal("KFV", kfs.Definicja.ToString());
            // A correction carries the number of the invoice it corrects.
            Assert.Equal("FS 1/12/2026", kfs.NrDokumentuK);
            // The three lines map, in order, to the exempt rate, the not-subject rate and the
            // reverse-charge rate.
            Assert.Equal(new[] { Stawka(session, StatusStawkiVat.Zwolniona, 0m), CoreModule.GetInstance(session).DefStawekVat.NiePodlega,
                    Stawka(session, StatusStawkiVat.OdwrotneObciazenie, 0m) },
                Elementy(session, kfs).Select(e => e.DefinicjaStawki));
            Assert.Equal("Gotówka", Platnosc(kfs).SposobZaplaty.Nazwa);

            var zw = Dokument(session, "ZW 1/12/2026");
            Assert.Equal("ZWR", zw.Definicja.ToString());
            // A receipt without a buyer goes to the incidental contractor that the Login seeds.
            Assert.Equal("!INCYDENTALNY", zw.Podmiot.Kod);
            Assert.Equal(new[] { Stawka(session, StatusStawkiVat.Opodatkowana, 0.05m), Stawka(session, StatusStawkiVat.Opodatkowana, 0m) },
                Elementy(session, zw).Select(e => e.DefinicjaStawki));
        }

        [Fact]
        public void Zakup_trafia_do_ewidencji_pod_numerem_dostawcy()
        {
            Skonfiguruj();
            var session = Importuj();

            // A purchase is stored under the supplier's document number.
            var fz = Assert.IsType<ZakupEwidencja>(Dokument(session, "FV/123/2026"));
            Assert.Equal("FZ", fz.Definicja.ToString());
            Assert.Equal(615m, Elementy(session, fz).Single().Brutto.Value);
            var zobowiazanie = Assert.IsType<Zobowiazanie>(Platnosc(fz));
            Assert.Equal("Przelew", zobowiazanie.SposobZaplaty.Nazwa);
            Assert.Equal(Dzien(15), zobowiazanie.Termin);
            var kfz = Dokument(session, "KOR/5/2026");
            Assert.Equal("KFZ", kfz.Definicja.ToString());
            Assert.Equal("FV/77/2026", kfz.NrDokumentuK);
            Assert.IsType<Zobowiazanie>(Platnosc(kfz));
        }

        [Fact]
        public void Kasa_trafia_do_raportu_dnia_w_skonfigurowanej_kasie()
        {
            var kasa = Skonfiguruj().KasaEwid;
            var session = Importuj();

            // All cash documents dated 1 December go into one new report in the configured
            // register.
            var raport = KasaModule.GetInstance(session).RaportyESP.Single();
            Assert.Same(kasa, raport.Kasa);
            Assert.Equal(Dzien(1), raport.Okres.From);
            var dokumenty = KasaModule.GetInstance(session).DokumentyKasowe.ToArray();
            Assert.All(dokumenty, d => Assert.Same(raport, d.Raport));
            var kp = Assert.IsType<DokumentWplata>(dokumenty[0]);
            Assert.Equal(200m, kp.Zaplata.Kwota.Value);
            Assert.Equal("!INCYDENTALNY", kp.Zaplata.Podmiot.Kod);
            Assert.Equal("Wpłata za paragon", kp.Zaplata.Opis);
            Assert.Equal(Dzien(1), kp.Data);
            var kw = Assert.IsType<DokumentWyplata>(dokumenty[1]);
            Assert.Equal(50m, kw.Zaplata.Kwota.Value);
            Assert.Equal("KLIENT1", kw.Zaplata.Podmiot.Kod);
            Assert.Equal("wpłata", Assert.IsType<DokumentWplata>(dokumenty[2]).Zaplata.Opis);
            // 5 cash documents were read; KW 2/2026 is skipped and KP 2/2026 fails, which leaves
            // 3.
            Assert.Equal(3, dokumenty.Length);
            Assert.Contains("Dokument KW 2/2026 został pominięty", log.ToString());
            Assert.Contains("Problem podczas wczytywania dokumentów nr: KP 2/2026", log.ToString());
        }

        [Fact]
        public void Kasa_trafia_do_raportu_obejmujacego_dzien_z_data_dokumentu()
        {
            var kasa = Skonfiguruj().KasaEwid;
            var baza = login.CreateSession(false, false);
            // A month-long report is saved before the import, so the import finds it already in
            // the database.
            var miesiac = new RaportESP(kasa, new FromTo(Dzien(1), Dzien(31)));
            KasaModule.GetInstance(baza).RaportyESP.AddRow(miesiac);
            baza.Save();
            var session = Importuj();

            // Single proves the import reused the month report for the 1 December documents
            // instead of opening a daily one.
            Assert.Same(miesiac, KasaModule.GetInstance(session).RaportyESP.Single());
            Assert.All(KasaModule.GetInstance(session).DokumentyKasowe, d => Assert.Equal((miesiac, Dzien(1)), (d.Raport, d.Data)));
        }

        [Fact]
        public void Kontrahent_znaleziony_po_kodzie_NIP_lub_nazwie_albo_zalozony_z_pliku()
        {
            Skonfiguruj();
            // HURT is not the code used in the file, so this contractor can only be matched by its
            // NIP.
            var hurtownia = Dodaj(new Kontrahent { Kod = "HURT", Nazwa = "Hurtownia", EuVAT = "9876543210" });
            // LIPA has no NIP, so it can only be matched by name.
            var lipa = Dodaj(new Kontrahent { Kod = "LIPA", Nazwa = "Sklep Pod Lipą" });
            var session = Importuj();

            Assert.Same(hurtownia, Dokument(session, "FV/123/2026").Podmiot);
            Assert.Same(lipa, Dokument(session, "KOR/5/2026").Podmiot);
            var klient = Dokument(session, "FS 1/12/2026").Podmiot;
            // KLIENT1 is not in the base; it is created once from the file and the later
            // correction gets the same object.
            Assert.Same(klient, Dokument(session, "KFS 5/12/2026").Podmiot);
            Assert.Equal("1234567890", klient.EuVAT);
            Assert.Equal("Firma Handlowa Żuraw Sp. z o.o.", klient.Nazwa);
            Assert.Equal("ul. Długa 1", klient.Adres.Ulica);
            Assert.Equal("Kraków", klient.Adres.Miejscowosc);
            Assert.Equal("PL", klient.Adres.KodKraju);
            var niemiec = CRMModule.GetInstance(session).Kontrahenci.WgKodu["I00BERLIN"];
            Assert.Equal("DE123456789", niemiec.EuVAT);
            // The expected street is exactly 50 characters and the town exactly 26, the lengths
            // beyond which the stub's Adres setters throw ValueToLongException, so longer values
            // from the file must be shortened before assignment.
            Assert.Equal("Kaiser-Friedrich-Straße 123, Hinterhaus, 3. Oberge", niemiec.Adres.Ulica);
            Assert.Equal("Berlin-Charlottenburg-Wilm", niemiec.Adres.Miejscowosc);
            Assert.Equal("DE", niemiec.Adres.KodKraju);
        }

        [Fact]
        public void Kontrahent_bez_NIP_z_Polski_lub_bez_kraju_zalozony_jako_krajowy()
        {
            Skonfiguruj();
            var sklep = Dokument(Importuj(), "KOR/5/2026").Podmiot;

            Assert.Equal("Sklep Pod Lipą", sklep.Nazwa);
            // A contractor without a NIP and with country PL is created as domestic.
            Assert.Equal((RodzajPodmiotu.Krajowy, "PL"), (sklep.RodzajPodmiotu, sklep.Adres.KodKraju));
            // bez_kraju.epp has the same document without a country, and it must also give a
            // domestic contractor.
            Assert.Equal(RodzajPodmiotu.Krajowy, Dokument(Importuj("bez_kraju.epp"), "KOR/5/2026").Podmiot.RodzajPodmiotu);
        }

        [Fact]
        public void Z_KodEnovy_kod_nowego_kontrahenta_nadaje_enova()
        {
            // With KodEnovy, the code comes from Kontrahenci.AddRow as the largest numeric code
            // plus one; for example, if only !INCYDENTALNY exists, it counts as 0 and the first
            // new contractor gets "1".
            Skonfiguruj().KodEnovy = true;
            var session = Importuj();

            var klient = Dokument(session, "FS 1/12/2026").Podmiot;
            Assert.Equal("1234567890", klient.EuVAT);
            Assert.True(int.TryParse(klient.Kod, out _));
            Assert.Null(CRMModule.GetInstance(session).Kontrahenci.WgKodu["KLIENT1"]);
        }

        [Fact]
        public void Waluta_obca_przeliczona_po_kursie_NBP_z_dnia_dokumentu()
        {
            Skonfiguruj();
            // The NBP table is a row the Login seeds into its database, so rates added to it here
            // need no Save to be seen by the import session.
            var nbp = WalutyModule.GetInstance(login.CreateSession(false, false)).TabeleKursowe.NBP;
            nbp.DodajKurs("EUR", (Date)new DateTime(2026, 11, 30), 4.25m);
            nbp.DodajKurs("EUR", Dzien(2), 5m);
            var session = Importuj();

            var fs = Dokument(session, "FS 4/12/2026");
            Assert.Equal("WDT", fs.Definicja.ToString());
            var element = Elementy(session, fs).Single();
            // 425 = 100 × 4.25: the 30 November rate is the latest one not later than the document
            // date, while the 2 December rate, 5, would have given 500.
            Assert.Equal(new Currency(425m, "PLN"), element.Netto);
            // 97.75 = 23 × 4.25, and 425 + 97.75 gives the gross 522.75.
            Assert.Equal(new Currency(97.75m, "PLN"), element.VAT);
            Assert.Equal(new Currency(522.75m, "PLN"), element.Brutto);
            // The payment stays in euro: 123 = 100 + 23, so only the elements are converted to
            // PLN.
            Assert.Equal(new Currency(123m, "EUR"), Platnosc(fs).Kwota);
        }

        [Fact]
        public void Bledny_dokument_pominiety_z_logiem_bez_polowy_a_reszta_zaimportowana()
        {
            // No NBP rates are added here, so the euro document FS 4 fails with the missing-rate
            // exception from TabelaKursowa.Przelicz.
            Skonfiguruj();
            var session = Importuj();

            Assert.Null(Dokument(session, "FS 2/12/2026"));
            Assert.Contains("Problem podczas wczytywania dokumentu sprzedaży nr: 2/12/2026", log.ToString());
            Assert.Null(Dokument(session, "FS 3/12/2026"));
            // The log entry gives the document number, then a newline, then the reason.
            Assert.Contains("nr: 3/12/2026\nBłąd podczas ustalania stawki VAT. Prawdopodobnie stawka VAT nie jest liczbą: x7", log.ToString());
            Assert.Null(Dokument(session, "FS 4/12/2026"));
            Assert.Contains("nr: 4/12/2026\nBrak kursu EUR", log.ToString());
            var dokumenty = CoreModule.GetInstance(session).DokEwidencja.ToArray();
            // 6 sales documents minus FS 2, FS 3 and FS 4 leaves 3; with the purchases FZ and KFZ
            // that makes 5.
            Assert.Equal(5, dokumenty.Length);
            // Each remaining element belongs to a kept document, so a failed document leaves no
            // stray elements behind.
            Assert.All(EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT, e => Assert.Contains(e.Dokument, dokumenty));
        }

        [Fact]
        public void Tak_zapisuje_import_a_Nie_zostawia_baze_bez_zmian()
        {
            Skonfiguruj();
            Importuj();
            // The unsaved import session is simply dropped, and a fresh session sees only the
            // Login's database.
            Assert.Null(Dokument(login.CreateSession(false, false), "FS 1/12/2026"));

            // Save moves the session's new rows into the database, so the next fresh session finds
            // the invoice.
            Importuj().Save();

            Assert.NotNull(Dokument(login.CreateSession(false, false), "FS 1/12/2026"));
        }
    }
}
