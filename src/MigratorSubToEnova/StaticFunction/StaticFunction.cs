/*
 * Provides helper functions for a migration tool: a message-box builder, lookups that return
 * document definitions or cash registers as arrays, a search of an array by text, and reading and
 * writing settings in the configuration tree. SetValue and GetValue share the path root, then
 * "DravevanMigracjaZSubiekta", then "Import". SetValue creates any missing nodes inside a
 * transaction. GetValue creates nothing and returns the caller's default as soon as any step is
 * missing.
 */
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Core;
using Soneta.Kasa;
using System.Collections.Generic;

namespace MigratorSubToEnova
{
    static class StaticFunction
    {

        public static MessageBoxInformation msg(this string Caption, string Text, MessageBoxInformationType Type = MessageBoxInformationType.Information)
        {
            return new MessageBoxInformation(Caption, Text) { Type = Type };
        }


        /// <summary>
        /// Copies every definition registered for type T into an array returned as object, so no
        /// matches give an empty array rather than null.
        /// </summary>
        public static object GetListEwid(TypDokumentu T, Session session)
        {
            List<DefinicjaDokumentu> list = new List<DefinicjaDokumentu>();

            foreach (DefinicjaDokumentu ed in CoreModule.GetInstance(session).DefDokumentow.WgTypu[T])
                list.Add(ed);

            return list.ToArray();
        }

        public static object GetListKasaEwid(Session session)
        {
            List<Soneta.Kasa.Kasa> list = new List<Soneta.Kasa.Kasa>();

            // Only entries whose type is Kasa are kept, so the cast below always applies to an
            // entry already checked by this condition.
            foreach (EwidencjaSP ed in KasaModule.GetInstance(session).EwidencjeSP)
                if (ed.Typ == TypEwidencjiSP.Kasa)
                    list.Add((Soneta.Kasa.Kasa)ed);

            return list.ToArray();
        }

        /// <summary>
        /// Compares each element's ToString text exactly with s. The first match wins, so among
        /// duplicates the earliest is returned, and def comes back for an empty list or no match.
        /// </summary>
        public static T GetObjectFromList<T>(T[] list, string s, T def)
        {
            foreach (T ed in list)
                if (ed.ToString() == s)
                    return ed;
            return def;
        }

        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            // Configuration changes are written inside this transaction and are saved by CommitUI
            // at the end of the block.
            using (ITransaction t = session.Logout(true))
            {
                CfgManager cfgManager = new CfgManager(session);
                CfgNode nodeRoot = cfgManager.Root;

                CfgNode node = nodeRoot.FindSubNode("DravevanMigracjaZSubiekta", false) ?? nodeRoot.AddNode("DravevanMigracjaZSubiekta", CfgNodeType.Domain);

                CfgNode node2 = node.FindSubNode("Import", false) ?? node.AddNode("Import", CfgNodeType.Branch);

                var attr = node2.FindAttribute(name, false);
                // A new attribute takes the given type, while an existing one keeps its type and
                // only its value is replaced.
                if (attr == null)
                    node2.AddAttribute(name, type, value);
                else
                    attr.Value = value;
                t.CommitUI();
            }
        }

        public static T GetValue<T>(Session session, string name, T def)
        {

            CfgManager cfgManager = new CfgManager(session);
            CfgNode nodeRoot = cfgManager.Root;

            CfgNode node = nodeRoot.FindSubNode("DravevanMigracjaZSubiekta", false);
            if (node == null) return def;
            CfgNode node2 = node.FindSubNode("Import", false);
            if (node2 == null) return def;
            var attr = node2.FindAttribute(name, false);
            if (attr == null)
                return def;
            else
            {
                if (attr.Value == null) return def;
                // This is a plain cast with no conversion, so the stored value must already be a
                // T, otherwise an InvalidCastException is thrown.
                return (T)attr.Value;
            }
        }
    }
}
