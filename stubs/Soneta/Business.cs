// Part of the enova365 stand-in (stubs/Soneta): the host's login, sessions, transactions, tables and
// registration attributes, done plainly in memory. Not the real Soneta.Business.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Waluty;

namespace Soneta.Business
{
    /// <summary>Jedna baza danych w pamięci; utworzenie to start hosta.</summary>
    public class Login
    {
        internal readonly List<Row> Baza = new List<Row>();
        internal readonly CfgNode Konfiguracja = new CfgNode();

        public Login()
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pl-PL");
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            Baza.Add(new Kontrahent { Kod = "!INCYDENTALNY", Nazwa = "Incydentalny" });
            Baza.Add(new SposobZaplaty("Gotówka"));
            Baza.Add(new SposobZaplaty("Przelew"));
            Baza.Add(new Soneta.Kasa.Kasa { Typ = TypEwidencjiSP.Kasa, Nazwa = "Kasa gotówkowa" });
            foreach (var procent in new[] { 0.23m, 0.08m, 0.05m, 0m })
                Baza.Add(new DefinicjaStawkiVat(StatusStawkiVat.Opodatkowana, procent));
            Baza.Add(new DefinicjaStawkiVat(StatusStawkiVat.Zwolniona, 0m));
            Baza.Add(new DefinicjaStawkiVat(StatusStawkiVat.NiePodlega, 0m));
            Baza.Add(new DefinicjaStawkiVat(StatusStawkiVat.OdwrotneObciazenie, 0m));
            foreach (var symbol in new[] { "FV", "KFV", "WDT", "PAR", "ZWR" })
                Baza.Add(new DefinicjaDokumentu(TypDokumentu.SprzedażEwidencja) { Symbol = symbol });
            foreach (var symbol in new[] { "FZ", "KFZ", "WNT" })
                Baza.Add(new DefinicjaDokumentu(TypDokumentu.ZakupEwidencja) { Symbol = symbol });
            for (int i = 1; i <= 13; i++)
                Baza.Add(new ProceduraVAT(TypProceduryVAT.GTU, i.ToString("00")));
            foreach (var kod in "SW EE TP TT_WNT TT_D MR_T MR_UZ I_42 I_63 B_SPV B_SPV_DOSTAWA B_SPV_PROWIZJA MPP".Split(' '))
                Baza.Add(new ProceduraVAT(TypProceduryVAT.SprzedazEwidencjaFaktura, kod));
            Baza.Add(new ProceduraVAT(TypProceduryVAT.ZakupEwidencjaFaktura, "MPP"));
            Baza.Add(new ProceduraVAT(TypProceduryVAT.ZakupEwidencjaFaktura, "IMP"));
            Baza.Add(new TabelaKursowa());
        }

        /// <summary>
        /// Both flags are ignored here, so every session can save; in enova, a session created with
        /// readOnly true cannot save changes.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);
    }

    public interface ISessionable
    {
        Session Session { get; }
    }

    public class Session : ISessionable
    {
        internal readonly List<Row> Dodane = new List<Row>();

        internal Session(Login login) { Login = login; }

        public Login Login { get; }

        Session ISessionable.Session => this;

        internal IEnumerable<Row> Wiersze => Login.Baza.Concat(Dodane);

        public Events Events => new Events(this);

        public ITransaction Logout(bool editMode) => new Transakcja(this);

        public void Save()
        {
            Login.Baza.AddRange(Dodane);
            Dodane.Clear();
        }
    }

    public class Events
    {
        readonly Session session;

        internal Events(Session session) { this.session = session; }

        public void Invoke()
        {
            foreach (var row in session.Dodane.ToList())
                row.Zdarzenia();
        }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    class Transakcja : ITransaction
    {
        readonly Session session;
        readonly List<Row> stan;
        bool zatwierdzona;

        public Transakcja(Session session)
        {
            this.session = session;
            stan = session.Dodane.ToList();
        }

        public void Commit() => zatwierdzona = true;

        public void CommitUI() => Commit();

        /// <summary>
        /// Disposing without Commit here only restores the list of added rows, so property edits
        /// made inside the transaction stay; in enova, an uncommitted transaction discards all of
        /// its changes.
        /// </summary>
        public void Dispose()
        {
            if (zatwierdzona) return;
            session.Dodane.Clear();
            session.Dodane.AddRange(stan);
        }
    }

    public abstract class Row
    {
        public Session Session { get; internal set; }

        /// <summary>
        /// Here, only a row added in this session and not yet saved is removed, and a row already
        /// in the Login's database stays; in enova, Delete removes saved rows as well.
        /// </summary>
        public void Delete() => Session.Dodane.Remove(this);

        protected internal virtual void Zdarzenia() { }
    }

    public class Table<T> : IEnumerable<T> where T : Row
    {
        protected readonly Session session;

        internal Table(Session session) { this.session = session; }

        public virtual void AddRow(T row)
        {
            row.Session = session;
            session.Dodane.Add(row);
        }

        protected SubTable Wybierz(Func<T, bool> warunek) => new SubTable(this.Where(warunek));

        public IEnumerator<T> GetEnumerator() => session.Wiersze.OfType<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SubTable : IEnumerable
    {
        readonly IEnumerable<Row> wiersze;

        internal SubTable(IEnumerable<Row> wiersze) { this.wiersze = wiersze; }

        public Row GetNext() => wiersze.FirstOrDefault();

        public IEnumerator GetEnumerator() => wiersze.GetEnumerator();
    }

    /// <summary>Klucz tabeli: wiersz (lub SubTable) dla podanej wartości.</summary>
    public class Key<TKlucz, TWynik>
    {
        readonly Func<TKlucz, TWynik> szukaj;

        internal Key(Func<TKlucz, TWynik> szukaj) { this.szukaj = szukaj; }

        public TWynik this[TKlucz klucz] => szukaj(klucz);
    }

    public class Features : Dictionary<string, object>
    {
        public List<string> Definitions { get; } = new List<string>();
    }

    public class ValueToLongException : Exception
    {
        public ValueToLongException(string message) : base(message) { }
    }

    public class Context
    {
        public Context(Login login) { Login = login; }

        public Login Login { get; }
    }

    public class ContextBase
    {
        protected ContextBase(Context context) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute { }

    public enum ActionMode { SingleSession }
    public enum ActionTarget { Menu }
    public enum ActionIcon { Shortcut }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string name) { Name = name; }

        public string Name { get; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public ActionMode Mode { get; set; }
        public ActionTarget Target { get; set; }
        public ActionIcon Icon { get; set; }
    }

    /// <summary>Tak host znajduje klasy dodatku.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type workerType) { WorkerType = workerType; }

        public Type WorkerType { get; }
    }
}

namespace Soneta.Business.Licence
{
    public static class LicenceExtensions
    {
        /// <summary>Sprawdzenie licencji dodatku: stand-in zawsze odmawia.</summary>
        public static void CheckAddinLicence(this Login login, string producent, string dodatek, byte[] klucz, Soneta.Types.Date data, bool wymagana)
            => throw new UnauthorizedAccessException($"Brak licencji na dodatek {dodatek} ({producent}).");
    }
}

namespace Soneta.Business.UI
{
    public enum MessageBoxInformationType { Information }

    public class MessageBoxInformation
    {
        public MessageBoxInformation(string caption) { Caption = caption; }

        public MessageBoxInformation(string caption, string text) : this(caption) { Text = text; }

        public string Caption { get; }
        public string Text { get; set; }
        public MessageBoxInformationType Type { get; set; }
        public Func<object> YesHandler { get; set; }
        public Func<object> NoHandler { get; set; }
    }

    public class FileDialogInfo
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
    }
}
