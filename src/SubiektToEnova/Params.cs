/*
 * Gathers the import settings into one object. These cover which document kinds to process, which
 * document definition or cash register each kind is recorded with, description texts and
 * counterparty-code options. Every value is read through StaticFunction from the session, under
 * keys that mostly match the property names. Definitions are looked up in lists of registered
 * definitions of the matching kind, with a new definition of that kind passed as the final
 * argument. Importer builds one instance per run and shares it between the file reader and the
 * converter.
 */
using System.Collections.Generic;
using System.Linq;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Business;


namespace MigratorSubToEnova.Import.Extender
{
    public class ImportParam
    {
        public DefinicjaDokumentu FSEwid { get; set; }

        public Kasa KasaEwid { get; set; }

        public DefinicjaDokumentu ParEwid { get; set; }

        public string OpisFS { get; set; }

        /// <summary>
        /// Definicja Korekty faktury sprzedaży 
        /// </summary>
        public DefinicjaDokumentu KFSEwid { get; set; }

        public DefinicjaDokumentu WDTEwid { get; set; }

        public DefinicjaDokumentu ZWEwid { get; set; }

        public DefinicjaDokumentu FZEwid { get; set; }

        public DefinicjaDokumentu KFZEwid { get; set; }

        public string OpisFZ { get; set; }

        public DefinicjaDokumentu WNTEwid { get; set; }

        public int DlugoscKoduKontrahenta { get; set; }

        public bool KodEnovy { get; set; }

        public bool DodajPrefix { get; set; }

        public List<string> Obslugiwane_dokumenty { get; set; }

        public ImportParam(Session session)
        {
            // Holds the short codes of the document kinds to import. Each code is added only when
            // its flag reads true, in the order FS, KFS, ZW, KP, KW, FZ, KFZ.
            Obslugiwane_dokumenty = new List<string>();
            if (StaticFunction.GetValue<bool>(session, "FSField", true))
            {
                Obslugiwane_dokumenty.Add("FS");
            }
            if (StaticFunction.GetValue<bool>(session, "KFSField", true))
            {
                Obslugiwane_dokumenty.Add("KFS");
            }
            if (StaticFunction.GetValue<bool>(session, "ZWField", true))
            {
                Obslugiwane_dokumenty.Add("ZW");
            }
            if (StaticFunction.GetValue<bool>(session, "KPField", true))
            {
                Obslugiwane_dokumenty.Add("KP");
            }
            if (StaticFunction.GetValue<bool>(session, "KWField", true))
            {
                Obslugiwane_dokumenty.Add("KW");
            }
            if (StaticFunction.GetValue<bool>(session, "FZField", true))
            {
                Obslugiwane_dokumenty.Add("FZ");
            }
            if (StaticFunction.GetValue<bool>(session, "KFZField", true))
            {
                Obslugiwane_dokumenty.Add("KFZ");
            }
            // The FS, KFS, WDT and ZW definitions are matched against sales definitions. FZ, KFZ
            // and WNT further down are matched against purchase definitions.
            FSEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, session), StaticFunction.GetValue<string>(session, "FSEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            // The cash-register setting is matched against the list of cash registers, not against
            // document definitions.
            KasaEwid = StaticFunction.GetObjectFromList<Kasa>((Kasa[])StaticFunction.GetListKasaEwid(session), StaticFunction.GetValue<string>(session, "KasaEwid", ""), new Kasa());
            // ParEwid may name either a sales or a purchase definition, so both lists are joined
            // into one candidate array before the lookup.
            ParEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>(((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, session)).Concat((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, session)).ToArray(), StaticFunction.GetValue<string>(session, "ParEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            OpisFS = StaticFunction.GetValue<string>(session, "OpisFS", "");
            KFSEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, session), StaticFunction.GetValue<string>(session, "KFSEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            WDTEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, session), StaticFunction.GetValue<string>(session, "WDTEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            ZWEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, session), StaticFunction.GetValue<string>(session, "ZWEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            FZEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, session), StaticFunction.GetValue<string>(session, "FZEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            KFZEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, session), StaticFunction.GetValue<string>(session, "KFZEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            OpisFZ = StaticFunction.GetValue<string>(session, "OpisFZ", "");
            WNTEwid = StaticFunction.GetObjectFromList<DefinicjaDokumentu>((DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, session), StaticFunction.GetValue<string>(session, "WNTEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            // The three counterparty-code options come last. Only DodajPrefix is read with true as
            // its final argument; the others get 0 and false.
            DlugoscKoduKontrahenta = StaticFunction.GetValue<int>(session, "KonrahentIloscCyfr", 0);
            KodEnovy = StaticFunction.GetValue<bool>(session, "KodEnovy", false);
            DodajPrefix = StaticFunction.GetValue<bool>(session, "DodajPrefix", true);
        }
       
    }
}
