/*
 * Tests that settings written through the MigratorCfgExtender configuration page are read back by
 * ImportParam and used by the import. The tests cover the document kinds that are switched on, the
 * read-only flags tied to them, the chosen registers and cash desk, descriptions and code options,
 * the 3 to 18 range for the contractor code length, and the folder the file dialog opens in.
 */
using System;
using MigratorSubToEnova.Config;
using MigratorSubToEnova.Import.Extender;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Xunit;

namespace MigratorSubToEnovaTesty
{
    public class KonfiguracjaTests : ImportTestBase
    {
        /// <summary>
        /// Each call opens a new session, so the assertions read the saved configuration rather
        /// than the state of the page object.
        /// </summary>
        ImportParam Parametry() => new ImportParam(login.CreateSession(false, false));

        [Fact]
        public void Wylaczony_rodzaj_znika_z_obslugiwanych_a_pola_tylko_do_odczytu_ida_za_przelacznikami()
        {
            var wszystkie = new[] { "FS", "KFS", "ZW", "KP", "KW", "FZ", "KFZ" };
            foreach (var rodzaj in wszystkie)
            {
                // A fresh Login in each pass means only the one kind switched off in this pass
                // differs from the defaults, where every kind is on.
                var baza = new Login();
                var strona = new MigratorCfgExtender { Session = baza.CreateSession(false, false) };
                // Reflection maps a kind to its property name, so "KFS" switches off KFSField.
                typeof(MigratorCfgExtender).GetProperty(rodzaj + "Field").SetValue(strona, false);
                // The order of the list is kept because Assert.Equal compares sequences. For
                // example, "ZW" gives FS, KFS, KP, KW, FZ, KFZ.
                var oczekiwane = Array.FindAll(wszystkie, r => r != rodzaj);

                Assert.Equal(oczekiwane, strona.Obslugiwane_dokumenty);
                Assert.Equal(oczekiwane, new ImportParam(baza.CreateSession(false, false)).Obslugiwane_dokumenty);
            }

            var przelaczniki = Strona();
            // By default the FS and FZ registers are editable and the correction registers KFS and
            // KFZ are read-only.
            Assert.False(przelaczniki.FSEwidRead || przelaczniki.FZEwidRead || przelaczniki.KasaReadOnly);
            Assert.True(przelaczniki.KFSEwidRead && przelaczniki.KFZEwidRead);
            przelaczniki.FSField = false;
            przelaczniki.FZField = false;
            przelaczniki.KPField = false;
            // Switching off FS and FZ reverses this: their registers lock and the correction
            // registers open.
            Assert.True(przelaczniki.FSEwidRead && przelaczniki.FZEwidRead);
            // With KP off and KW still on, the cash desk stays editable.
            Assert.False(przelaczniki.KFSEwidRead || przelaczniki.KFZEwidRead || przelaczniki.KasaReadOnly);
            przelaczniki.KWField = false;
            Assert.True(przelaczniki.KasaReadOnly);
        }

        [Fact]
        public void Rejestry_i_kasa_wybrane_z_list_wracaja_w_ImportParam()
        {
            var strona = Skonfiguruj();
            var param = Parametry();

            // Assert.Same checks that ImportParam returns the same instances chosen on the page,
            // not copies with equal values.
            Assert.Same(strona.FSEwid, param.FSEwid);
            Assert.Same(strona.KFSEwid, param.KFSEwid);
            Assert.Same(strona.WDTEwid, param.WDTEwid);
            Assert.Same(strona.ZWEwid, param.ZWEwid);
            Assert.Same(strona.ParEwid, param.ParEwid);
            Assert.Same(strona.FZEwid, param.FZEwid);
            Assert.Same(strona.KFZEwid, param.KFZEwid);
            Assert.Same(strona.WNTEwid, param.WNTEwid);
            Assert.Same(strona.KasaEwid, param.KasaEwid);
            Assert.Equal("WDT", param.WDTEwid.ToString());

            // A register chosen again after the first setup is also seen by a new ImportParam.
            strona.ParEwid = Wybierz<DefinicjaDokumentu>(strona.GetListParEwid(), "KFZ");
            Assert.Equal("KFZ", strona.ParEwid.ToString());
            Assert.Same(strona.ParEwid, Parametry().ParEwid);
        }

        [Fact]
        public void Opisy_i_opcje_wracaja_jak_ustawione_i_trafiaja_do_importu()
        {
            var strona = Skonfiguruj();
            strona.OpisFS = "Import FS";
            strona.OpisFZ = "Import FZ";
            strona.KodEnovy = true;
            strona.DodajPrefix = false;
            strona.DlugoscKoduKontrahenta = 18;

            var param = Parametry();
            Assert.Equal("Import FS", param.OpisFS);
            Assert.Equal("Import FZ", param.OpisFZ);
            Assert.True(param.KodEnovy);
            Assert.False(param.DodajPrefix);
            Assert.Equal(18, param.DlugoscKoduKontrahenta);
            var session = Importuj();
            // The FS document "1/12/2026" takes OpisFS, and the purchase document "FV/123/2026"
            // takes OpisFZ.
            Assert.Contains(CoreModule.GetInstance(session).DokEwidencja, d => d.NumerDokumentu == "1/12/2026" && d.Opis == "Import FS");
            Assert.Equal("Import FZ", Dokument(session, "FV/123/2026").Opis);
        }

        [Fact]
        public void Dlugosc_kodu_kontrahenta_tylko_od_3_do_18()
        {
            var strona = Strona();
            strona.DlugoscKoduKontrahenta = 2;
            // A value of 2 is below the range, so the stored value stays at 0.
            Assert.Equal(0, Parametry().DlugoscKoduKontrahenta);
            strona.DlugoscKoduKontrahenta = 3;
            // 3 is accepted and 19 is ignored, so 3 is read back.
            strona.DlugoscKoduKontrahenta = 19;
            Assert.Equal(3, Parametry().DlugoscKoduKontrahenta);
        }

        [Fact]
        public void Plik_zapamietuje_folder_i_okno_wyboru_otwiera_sie_w_nim()
        {
            var context = new Context(login);
            // With no file chosen yet, the dialog opens on the Desktop.
            var pusty = (FileDialogInfo)new ImportSubiektParams(context).GetListPlik();
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), pusty.InitialDirectory);

            // The path is set through one instance and read through another built on the same
            // context, so the folder must be saved.
            new ImportSubiektParams(context).Plik = @"C:\Dane\Subiekt\eksport.epp";

            var okno = (FileDialogInfo)new ImportSubiektParams(context).GetListPlik();
            // The folder is returned with its trailing backslash.
            Assert.Equal(@"C:\Dane\Subiekt\", okno.InitialDirectory);
        }
    }
}
