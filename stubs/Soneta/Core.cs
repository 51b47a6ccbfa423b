// Part of the enova365 stand-in (stubs/Soneta): document definitions, VAT rates, JPK_V7 procedures
// (Soneta.Core) and contractors (Soneta.CRM), as plain in-memory rows. Not the real ones.
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.EwidencjaVat;
using Soneta.Types;

namespace Soneta.Core
{
    public enum TypDokumentu { SprzedażEwidencja, ZakupEwidencja }
    public enum StatusStawkiVat { Opodatkowana, Zwolniona, NiePodlega, OdwrotneObciazenie }
    public enum TypProceduryVAT { GTU, SprzedazEwidencjaFaktura, ZakupEwidencjaFaktura }
    public enum RodzajPodmiotu { Krajowy, Unijny, Pozaunijny }
    public enum StatusPodmiotu { PodmiotGospodarczy, Finalny }

    public class CoreModule
    {
        readonly Session session;

        CoreModule(Session session) { this.session = session; }

        public static CoreModule GetInstance(ISessionable sessionable) => new CoreModule(sessionable.Session);

        public DefDokumentow DefDokumentow => new DefDokumentow(session);
        public Table<VATEwidencja> DokEwidencja => new Table<VATEwidencja>(session);
        public DefStawekVat DefStawekVat => new DefStawekVat(session);
        public ProceduryVAT ProceduryVAT => new ProceduryVAT(session);
        public Table<RelProceduraVAT> RelProceduryVAT => new Table<RelProceduraVAT>(session);
    }

    public class DefDokumentow : Table<DefinicjaDokumentu>
    {
        internal DefDokumentow(Session session) : base(session) { }

        public Key<TypDokumentu, SubTable> WgTypu => new Key<TypDokumentu, SubTable>(typ => Wybierz(d => d.Typ == typ));
    }

    public class DefinicjaDokumentu : Row
    {
        internal string Symbol;

        public DefinicjaDokumentu(TypDokumentu typ) { Typ = typ; }

        public TypDokumentu Typ { get; }

        public override string ToString() => Symbol;
    }

    public class DefStawekVat : Table<DefinicjaStawkiVat>
    {
        internal DefStawekVat(Session session) : base(session) { }

        public DefinicjaStawkiVat NiePodlega => this.First(d => d.Status == StatusStawkiVat.NiePodlega);

        public DefinicjaStawkiVat this[StatusStawkiVat status, Percent procent, bool zagraniczna]
            => this.FirstOrDefault(d => d.Status == status && d.Procent == procent);
    }

    public class DefinicjaStawkiVat : Row
    {
        internal DefinicjaStawkiVat(StatusStawkiVat status, decimal procent)
        {
            Status = status;
            Procent = new Percent(procent);
        }

        public StatusStawkiVat Status { get; }
        public Percent Procent { get; }
    }

    public class ProceduryVAT : Table<ProceduraVAT>
    {
        internal ProceduryVAT(Session session) : base(session) { }

        public ProceduryVAT WgTypu => this;

        public ProceduraVAT this[TypProceduryVAT typ, string kod] => this.FirstOrDefault(p => p.Typ == typ && p.Kod == kod);
    }

    public class ProceduraVAT : Row
    {
        internal ProceduraVAT(TypProceduryVAT typ, string kod)
        {
            Typ = typ;
            Kod = kod;
        }

        public TypProceduryVAT Typ { get; }
        public string Kod { get; }
    }

    public class RelProceduraVAT : Row
    {
        public RelProceduraVAT(VATEwidencja dokument) { Dokument = dokument; }

        public VATEwidencja Dokument { get; }
        public ProceduraVAT Procedura { get; set; }
    }

    public class Adres
    {
        string ulica, miejscowosc;

        public string Ulica { get => ulica; set => ulica = Sprawdz(value, 50); }
        public string Miejscowosc { get => miejscowosc; set => miejscowosc = Sprawdz(value, 26); }
        public string KodKraju { get; set; }
        public string KodPocztowyS { get; set; }
        public string ZagranicznyKodPocztowy { get; set; }

        static string Sprawdz(string wartosc, int dlugosc) => wartosc != null && wartosc.Length > dlugosc
            ? throw new ValueToLongException($"Wartość '{wartosc}' jest dłuższa niż {dlugosc} znaków.")
            : wartosc;
    }
}

namespace Soneta.CRM
{
    public class CRMModule
    {
        readonly Session session;

        CRMModule(Session session) { this.session = session; }

        public static CRMModule GetInstance(ISessionable sessionable) => new CRMModule(sessionable.Session);

        public Kontrahenci Kontrahenci => new Kontrahenci(session);
    }

    public class Kontrahenci : Table<Kontrahent>
    {
        internal Kontrahenci(Session session) : base(session) { }

        public Key<string, Kontrahent> WgKodu => new Key<string, Kontrahent>(kod => this.FirstOrDefault(k => k.Kod == kod));
        public Key<string, SubTable> WgEuVAT => new Key<string, SubTable>(nip => Wybierz(k => k.EuVAT == nip));
        public Key<string, SubTable> WgNazwy => new Key<string, SubTable>(nazwa => Wybierz(k => k.Nazwa == nazwa));
        public Kontrahent Incydentalny => WgKodu["!INCYDENTALNY"];

        /// <summary>Nowy kontrahent bez kodu dostaje kolejny wolny numer, jak w enova.</summary>
        public override void AddRow(Kontrahent kontrahent)
        {
            if (string.IsNullOrEmpty(kontrahent.Kod))
                kontrahent.Kod = (this.Max(k => int.TryParse(k.Kod, out int numer) ? numer : 0) + 1).ToString();
            base.AddRow(kontrahent);
        }
    }

    public class Kontrahent : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public string EuVAT { get; set; }
        public Adres Adres { get; } = new Adres();
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
        public StatusPodmiotu StatusPodmiotu { get; set; }
    }
}
