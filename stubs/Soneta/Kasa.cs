// Part of the enova365 stand-in (stubs/Soneta): payment methods, cash registers, cash reports and
// documents, payments (Soneta.Kasa), as plain in-memory rows. Not the real ones.
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Types;

namespace Soneta.Kasa
{
    public enum TypEwidencjiSP { Kasa }

    public class KasaModule
    {
        readonly Session session;

        KasaModule(Session session) { this.session = session; }

        public static KasaModule GetInstance(ISessionable sessionable) => new KasaModule(sessionable.Session);

        public SposobyZaplaty SposobyZaplaty => new SposobyZaplaty(session);
        public Table<EwidencjaSP> EwidencjeSP => new Table<EwidencjaSP>(session);
        public RaportyESP RaportyESP => new RaportyESP(session);
        public Table<DokumentKasowy> DokumentyKasowe => new Table<DokumentKasowy>(session);
    }

    public class SposobyZaplaty : Table<SposobZaplaty>
    {
        internal SposobyZaplaty(Session session) : base(session) { }

        public Key<string, SposobZaplaty> WgNazwy => new Key<string, SposobZaplaty>(nazwa => this.FirstOrDefault(s => s.Nazwa == nazwa));
    }

    public class SposobZaplaty : Row
    {
        internal SposobZaplaty(string nazwa) { Nazwa = nazwa; }

        public string Nazwa { get; }
    }

    public class EwidencjaSP : Row
    {
        internal string Nazwa;

        public TypEwidencjiSP Typ { get; internal set; }

        public override string ToString() => Nazwa;
    }

    public class Kasa : EwidencjaSP { }

    public class RaportyESP : Table<RaportESP>
    {
        internal RaportyESP(Session session) : base(session) { }

        public Key<Kasa, SubTable> WgKasa => new Key<Kasa, SubTable>(kasa => Wybierz(r => r.Kasa == kasa));
    }

    public class RaportESP : Row
    {
        public RaportESP(Kasa kasa, FromTo okres)
        {
            Kasa = kasa;
            Okres = okres;
        }

        public Kasa Kasa { get; }
        public FromTo Okres { get; }
    }

    public abstract class DokumentKasowy : Row
    {
        protected DokumentKasowy(RaportESP raport)
        {
            Raport = raport;
            Data = raport.Okres.From;
        }

        public RaportESP Raport { get; }
        public Date Data { get; set; }
        public Zaplata Zaplata { get; } = new Zaplata();
        public Features Features { get; } = new Features();
        public bool Zatwierdzony { get; set; }

        /// <summary>Data dokumentu jest stała, gdy raport obejmuje jeden dzień.</summary>
        public bool IsReadOnlyData() => Raport.Okres.From == Raport.Okres.To;
    }

    public class DokumentWplata : DokumentKasowy
    {
        public DokumentWplata(RaportESP raport) : base(raport) { }
    }

    public class DokumentWyplata : DokumentKasowy
    {
        public DokumentWyplata(RaportESP raport) : base(raport) { }
    }

    public class Zaplata
    {
        public Kontrahent Podmiot { get; set; }
        public Currency Kwota { get; set; }
        public string NumeryDokumentow { get; set; }
        public string Opis { get; set; }
        public bool Rozliczana { get; set; }
        public bool Zwrot { get; set; }
    }

    public abstract class Platnosc : Row
    {
        public VATEwidencja Dokument { get; internal set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        public Date Termin { get; set; }
        public Currency Kwota { get; set; }
    }

    public class Naleznosc : Platnosc { }

    public class Zobowiazanie : Platnosc { }
}
