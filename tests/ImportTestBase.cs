/*
 * Shared setup for the import tests, built on one in-memory Login per test object. Skonfiguruj
 * fills the configuration page in its own session, and the tests rely on those choices reaching
 * the later sessions of the same Login. Importuj then opens a fresh session, reads an EPP file
 * from the test data folder and runs the conversion without saving. Dokument and Elementy look up
 * the results in that session, and anything written to Trace during the run lands in log for the
 * asserts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MigratorSubToEnova.BaseClasses;
using MigratorSubToEnova.Config;
using MigratorSubToEnova.Import.Extender;
using MigratorSubToEnova.SubiektToEnova;
using Soneta.Business;
using Soneta.Core;
using Soneta.EwidencjaVat;
using Soneta.Kasa;

namespace MigratorSubToEnovaTesty
{
    /// <summary>Baza stand-inu, log importu i kroki ImportSubiektWorker.start() po sprawdzeniu licencji.</summary>
    public abstract class ImportTestBase : IDisposable
    {
        /// <summary>
        /// xUnit creates a new test object for each test, so every test starts from the database
        /// the stub's Login constructor seeds.
        /// </summary>
        protected readonly Login login = new Login();
        protected readonly StringWriter log = new StringWriter();
        readonly TraceListener sluchacz;

        protected ImportTestBase()
        {
            sluchacz = new TextWriterTraceListener(log);
            // Trace.Listeners is global, so Dispose must remove this listener, or this test's log
            // would also collect Trace output from later tests.
            Trace.Listeners.Add(sluchacz);
        }

        public void Dispose() => Trace.Listeners.Remove(sluchacz);

        protected MigratorCfgExtender Strona() => new MigratorCfgExtender { Session = login.CreateSession(false, false) };

        /// <summary>
        /// The list must really be a T[], or the cast throws, and Single throws when no item or
        /// more than one item prints as nazwa; a DefinicjaDokumentu prints as its symbol.
        /// </summary>
        protected static T Wybierz<T>(object lista, string nazwa) => ((T[])lista).Single(x => x.ToString() == nazwa);

        /// <summary>Rejestry, kasa i długość kodu kontrahenta wybrane na stronie konfiguracji.</summary>
        protected MigratorCfgExtender Skonfiguruj()
        {
            var strona = Strona();
            strona.FSEwid = Wybierz<DefinicjaDokumentu>(strona.GetListFSEwid(), "FV");
            strona.KFSEwid = Wybierz<DefinicjaDokumentu>(strona.GetListKFSEwid(), "KFV");
            strona.WDTEwid = Wybierz<DefinicjaDokumentu>(strona.GetListWDTEwid(), "WDT");
            strona.ZWEwid = Wybierz<DefinicjaDokumentu>(strona.GetListZWEwid(), "ZWR");
            strona.ParEwid = Wybierz<DefinicjaDokumentu>(strona.GetListParEwid(), "PAR");
            strona.FZEwid = Wybierz<DefinicjaDokumentu>(strona.GetListFZEwid(), "FZ");
            strona.KFZEwid = Wybierz<DefinicjaDokumentu>(strona.GetListKFZEwid(), "KFZ");
            strona.WNTEwid = Wybierz<DefinicjaDokumentu>(strona.GetListWNTEwid(), "WNT");
            // The stub's Login seeds exactly one Kasa row, which is why Single succeeds; a second
            // cash register in the base would make it throw.
            strona.KasaEwid = KasaModule.GetInstance(strona.Session).EwidencjeSP.OfType<Kasa>().Single();
            strona.DlugoscKoduKontrahenta = 8;
            return strona;
        }

        protected static string Plik(string nazwa) => Path.Combine(AppContext.BaseDirectory, "dane", nazwa);

        /// <summary>
        /// The session is returned unsaved, so each caller decides whether the import reaches the
        /// database.
        /// </summary>
        protected Session Importuj(string plik = "import.epp")
        {
            var session = login.CreateSession(false, false);
            var odczyt = new OdczytZPliku();
            var param = new ImportParam(session);
            odczyt.odczyt(Plik(plik), param);
            // The import runs inside the constructor, and the object itself is not needed
            // afterwards.
            new SubiektToEnova(param, odczyt, session);
            return session;
        }

        /// <summary>
        /// This gives null when no document has the number and throws when two documents share it.
        /// </summary>
        protected static VATEwidencja Dokument(Session session, string numer)
            => CoreModule.GetInstance(session).DokEwidencja.SingleOrDefault(d => d.NumerDokumentu == numer);

        /// <summary>
        /// Elements come back in the order the table enumerates them, saved rows first and then
        /// this session's new rows in insertion order.
        /// </summary>
        protected static ElemEwidencjiVAT[] Elementy(Session session, VATEwidencja dokument)
            => EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT.Where(e => e.Dokument == dokument).ToArray();
    }
}
