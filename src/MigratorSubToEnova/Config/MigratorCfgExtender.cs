/*
 * Exposes migration settings stored through StaticFunction under fixed string keys in the current
 * Session. These cover import flags for seven document types, the register definition and cash
 * register chosen for them, description texts and contractor code options. Each flag setter
 * persists its value and also updates the cached list of enabled type codes returned by
 * Obslugiwane_dokumenty, through the private write-only dokument property. The *Ewid getters
 * resolve a stored name against a list from StaticFunction.GetListEwid or GetListParEwid, and the
 * matching GetList* methods expose those same lists. The *Read properties are derived from the
 * flags.
 */
using System;
using System.Collections.Generic;

using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.CRM;

namespace MigratorSubToEnova.Config
{
    public class MigratorCfgExtender
    {

        /// <summary>
        /// Injected through the [Context] attribute; every getter and setter goes through it, so it
        /// must be set before any of them are used.
        /// </summary>
        [Context]
        public Session Session { get; set; }

        /// <summary>
        /// Fills the list lazily from the seven flags, each defaulting to true, on any read that
        /// finds it empty. If every flag is off, the list stays empty and is rebuilt on each read.
        /// If a flag setter adds a code before the first read, the list is no longer empty and the
        /// other flags are not loaded.
        /// </summary>
        public List<string> Obslugiwane_dokumenty
        {
            get
            {
                if (obslugiwane_dokumenty.Count == 0)
                {
                    dokument = new KeyValuePair<string, bool>("FS", FSField);
                    dokument = new KeyValuePair<string, bool>("KFS", KFSField);
                    dokument = new KeyValuePair<string, bool>("ZW", ZWField);
                    dokument = new KeyValuePair<string, bool>("KP", KPField);
                    dokument = new KeyValuePair<string, bool>("KW", KWField);
                    dokument = new KeyValuePair<string, bool>("FZ", FZField);
                    dokument = new KeyValuePair<string, bool>("KFZ", KFZField);

                }

                return obslugiwane_dokumenty;
            }
        }

        /// <summary>
        /// Keeps obslugiwane_dokumenty in step with one flag: true adds the code once, false
        /// removes it, and a code already in the wanted state is left as is.
        /// </summary>
        private KeyValuePair<string, bool> dokument
        {
            set
            {
                if (value.Value == true)
                {
                    if (!obslugiwane_dokumenty.Contains(value.Key))
                    {
                        obslugiwane_dokumenty.Add(value.Key);
                    }
                }
                else
                {
                    if (obslugiwane_dokumenty.Contains(value.Key))
                    {
                        obslugiwane_dokumenty.Remove(value.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Cache shared by Obslugiwane_dokumenty and the flag setters; callers receive this same
        /// list object, not a copy.
        /// </summary>
        private List<string> obslugiwane_dokumenty = new List<String>();

        #region WDR

        /// <summary>
        /// Defaults to true when nothing is stored. Setting it updates the cached code list before
        /// persisting, and the other six flags follow the same pattern with their own codes.
        /// </summary>
        public bool FSField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "FSField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("FS", value);
                StaticFunction.SetValue<bool>(Session, "FSField", value, AttributeType._boolean);
            }
        }
        
        public bool KFSField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "KFSField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("KFS", value);
                StaticFunction.SetValue<bool>(Session, "KFSField", value, AttributeType._boolean);
            }
        }

        public bool ZWField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "ZWField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("ZW", value);
                StaticFunction.SetValue<bool>(Session, "ZWField", value, AttributeType._boolean);
            }
        }

        public bool KPField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "KPField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("KP", value);
                StaticFunction.SetValue<bool>(Session, "KPField", value, AttributeType._boolean);
            }
        }

        public bool KWField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "KWField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("KW", value);
                StaticFunction.SetValue<bool>(Session, "KWField", value, AttributeType._boolean);
            }
        }

        public bool FZField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "FZField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("FZ", value);
                StaticFunction.SetValue<bool>(Session, "FZField", value, AttributeType._boolean);
            }
        }

        public bool KFZField
        {
            get
            {
                return StaticFunction.GetValue<bool>(Session, "KFZField", true);
            }
            set
            {
                dokument = new KeyValuePair<string, bool>("KFZ", value);
                StaticFunction.SetValue<bool>(Session, "KFZField", value, AttributeType._boolean);
            }
        }

        public DefinicjaDokumentu FSEwid
        {
            get
            {
                // Looks up the stored FSEwid name among the sales register definitions, passing a
                // new sales-register definition as the third argument to GetObjectFromList.
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session), StaticFunction.GetValue<string>(Session, "FSEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            }
            // Stores value.ToString() as the name for later lookup, so a null value throws.
            set { StaticFunction.SetValue<string>(Session, "FSEwid", value.ToString(), AttributeType._string); }
        }

        /// <summary>
        /// Returns the same list FSEwid searches, typed as object.
        /// </summary>
        public object GetListFSEwid()
        {

            return StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session);
        }

        /// <summary>
        /// True when FS import is off.
        /// </summary>
        public bool FSEwidRead
        {
            get
            {
                return !FSField;
            }
        }

        public Kasa KasaEwid
        {
            get
            {
                // Resolves the stored KasaEwid name against StaticFunction.GetListKasaEwid, in the
                // same way as the register definitions.
                return StaticFunction.GetObjectFromList<Kasa>(
  (Kasa[])StaticFunction.GetListKasaEwid(Session), StaticFunction.GetValue<string>(Session, "KasaEwid", ""), new Kasa());
            }
            set
            {
                StaticFunction.SetValue<string>(Session, "KasaEwid", value.ToString(), AttributeType._string);
            }
        }

        /// <summary>
        /// True only when both KP and KW imports are off; e.g. KP on and KW off gives false.
        /// </summary>
        public bool KasaReadOnly
        {
            get
            {
                return !KPField && !KWField;
            }
        }

        /// <summary>
        /// Unlike the other *Ewid properties, searches the combined list from GetListParEwid, so a
        /// purchase register can be chosen too; the third argument is still a sales definition.
        /// </summary>
        public DefinicjaDokumentu ParEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])GetListParEwid(), StaticFunction.GetValue<string>(Session, "ParEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "ParEwid", value.ToString(), AttributeType._string); }
        }

        /// <summary>
        /// Lists sales register definitions first, then purchase ones, from the session's
        /// CoreModule. The result is a DefinicjaDokumentu array typed as object, which ParEwid
        /// casts back.
        /// </summary>
        public object GetListParEwid()
        {
            List<DefinicjaDokumentu> ret = new List<DefinicjaDokumentu>();
            foreach (DefinicjaDokumentu dfSprzedaz in CoreModule.GetInstance(this.Session).DefDokumentow.WgTypu[TypDokumentu.SprzedażEwidencja])
            {
                ret.Add(dfSprzedaz);
            }
            foreach (DefinicjaDokumentu dfZakup in CoreModule.GetInstance(this.Session).DefDokumentow.WgTypu[TypDokumentu.ZakupEwidencja])
            {
                ret.Add(dfZakup);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Free description text, empty by default; OpisFZ works the same way for purchases.
        /// </summary>
        public string OpisFS
        {
            get
            {
                return StaticFunction.GetValue<string>(Session, "OpisFS", "");
            }
            set
            {
                StaticFunction.SetValue<string>(Session, "OpisFS", value, AttributeType._string);
            }
        }

        public DefinicjaDokumentu KFSEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session), StaticFunction.GetValue<string>(Session, "KFSEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "KFSEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListKFSEwid()
        {
            return StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session);
        }

        public bool KFSEwidRead
        {
            get
            {
                // Unlike FSEwidRead, true only when both FS and KFS are on; e.g. FS on and KFS off
                // gives false.
                return FSField && KFSField;
            }
        }

        /// <summary>
        /// WDTEwid and ZWEwid draw from the sales register list like FSEwid, while WNTEwid draws
        /// from the purchase list.
        /// </summary>
        public DefinicjaDokumentu WDTEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session), StaticFunction.GetValue<string>(Session, "WDTEwid", ""), new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "WDTEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListWDTEwid()
        {
            return StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session);
        }

        public DefinicjaDokumentu ZWEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session), 
                  StaticFunction.GetValue<string>(Session, "ZWEwid", ""),
                  new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "ZWEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListZWEwid()
        {
            return StaticFunction.GetListEwid(TypDokumentu.SprzedażEwidencja, Session);
        }

        public DefinicjaDokumentu FZEwid
        {
            get
            {
                // Purchase counterpart of FSEwid, searching ZakupEwidencja definitions with a new
                // purchase-register definition as the third argument.
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session), StaticFunction.GetValue<string>(Session, "FZEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "FZEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListFZEwid()
        {

            return StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session);
        }

        public bool FZEwidRead
        {
            get
            {
                // True when FZ import is off.
                return !FZField;
            }
        }

        public DefinicjaDokumentu KFZEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session), StaticFunction.GetValue<string>(Session, "KFZEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "KFZEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListKFZEwid()
        {
            return StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session);
        }

        public bool KFZEwidRead
        {
            get
            {
                // True only when both FZ and KFZ are on.
                return FZField && KFZField;
            }
        }

        public string OpisFZ
        {
            get
            {
                return StaticFunction.GetValue<string>(Session, "OpisFZ", "");
            }
            set
            {
                StaticFunction.SetValue<string>(Session, "OpisFZ", value, AttributeType._string);
            }
        }

        public DefinicjaDokumentu WNTEwid
        {
            get
            {
                return StaticFunction.GetObjectFromList<DefinicjaDokumentu>(
                  (DefinicjaDokumentu[])StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session), StaticFunction.GetValue<string>(Session, "WNTEwid", ""), new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja));
            }
            set { StaticFunction.SetValue<string>(Session, "WNTEwid", value.ToString(), AttributeType._string); }
        }

        public object GetListWNTEwid()
        {
            return StaticFunction.GetListEwid(TypDokumentu.ZakupEwidencja, Session);
        }

        public int DlugoscKoduKontrahenta
        {
            get
            {
                // Stored under the key KonrahentIloscCyfr with default 0.
                return StaticFunction.GetValue<int>(Session, "KonrahentIloscCyfr", 0);
            }
            set
            {
                // Only 3 to 18 are stored; e.g. 2 or 19 are dropped without error and the previous
                // value stays. The default 0 lies outside this range.
                if (value > 2 && value < 19)
                {
                    StaticFunction.SetValue<int>(Session, "KonrahentIloscCyfr", value, AttributeType._int);
                }
            }
        }

        public bool KodEnovy
        {
            get
            {
                // Off by default.
                return StaticFunction.GetValue<bool>(Session, "KodEnovy", false);
            }
            set
            {
                StaticFunction.SetValue<bool>(Session, "KodEnovy", value, AttributeType._boolean);
            }
        }

        public bool DodajPrefix
        {
            get
            {
                // On by default, unlike KodEnovy.
                return StaticFunction.GetValue<bool>(Session, "DodajPrefix", true);
            }
            set
            {
                StaticFunction.SetValue<bool>(Session, "DodajPrefix", value, AttributeType._boolean);
            }
        }
        #endregion WDR
    }
}
