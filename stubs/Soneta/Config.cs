// Part of the enova365 stand-in (stubs/Soneta): enova's configuration tree (Soneta.Config), kept in the
// Login's in-memory database. Not the real one.
using System.Collections.Generic;
using Soneta.Business;

namespace Soneta.Config
{
    public enum CfgNodeType { Domain, Branch }

    public enum AttributeType { _boolean, _string, _int, Global }

    public class CfgManager
    {
        public CfgManager(Session session) { Root = session.Login.Konfiguracja; }

        public CfgNode Root { get; }
    }

    public class CfgAttribute
    {
        public object Value { get; set; }
    }

    public class CfgNode
    {
        readonly Dictionary<string, CfgNode> wezly = new Dictionary<string, CfgNode>();
        readonly Dictionary<string, CfgAttribute> atrybuty = new Dictionary<string, CfgAttribute>();

        /// <summary>
        /// Here create is ignored and a missing name gives null; in enova, create true adds the
        /// missing node.
        /// </summary>
        public CfgNode FindSubNode(string name, bool create) => wezly.GetValueOrDefault(name);

        public CfgNode AddNode(string name, CfgNodeType type) => wezly[name] = new CfgNode();

        public CfgAttribute FindAttribute(string name, bool create) => atrybuty.GetValueOrDefault(name);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value) => atrybuty[name] = new CfgAttribute { Value = value };
    }
}
