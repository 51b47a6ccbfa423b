// Part of the enova365 stand-in (stubs/Soneta): VAT register documents and their elements
// (Soneta.EwidencjaVat), exchange tables (Soneta.Waluty) and the ledger module (Soneta.Ksiega), as plain
// in-memory rows. Not the real ones.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Types;

namespace Soneta.EwidencjaVat
{
    public class EwidencjaVatModule
    {
        readonly Session session;

        EwidencjaVatModule(Session session) { this.session = session; }

        public static EwidencjaVatModule GetInstance(ISessionable sessionable) => new EwidencjaVatModule(sessionable.Session);

        public Table<ElemEwidencjiVAT> EleEwidencjiVATT => new Table<ElemEwidencjiVAT>(session);

        public abstract class ElemEwidencjiVATAkcyzyRow : Row
        {
            public DefinicjaStawkiVat DefinicjaStawki { get; set; }
        }
    }

    public abstract class ElemEwidencjiVATAkcyzy : EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow
    {
        Currency netto, vat;

        public Currency Netto { get => netto; set { netto = value; Brutto = netto + vat; } }
        public Currency VAT { get => vat; set { vat = value; Brutto = netto + vat; } }
        public Currency Brutto { get; set; }
    }

    public abstract class ElemEwidencjiVAT : ElemEwidencjiVATAkcyzy
    {
        protected ElemEwidencjiVAT(VATEwidencja dokument)
        {
            Dokument = dokument;
            DefinicjaStawki = CoreModule.GetInstance(dokument.Session).DefStawekVat[StatusStawkiVat.Opodatkowana, new Percent(0.23m), false];
        }

        public VATEwidencja Dokument { get; }
    }

    public class ElemEwidencjiVATSprzedaz : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATSprzedaz(VATEwidencja dokument) : base(dokument) { }
    }

    public class ElemEwidencjiVATZakup : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATZakup(VATEwidencja dokument) : base(dokument) { }
    }

    public abstract class VATEwidencja : Row
    {
        protected VATEwidencja(TypDokumentu typ) { Typ = typ; }

        public TypDokumentu Typ { get; }
        public string NumerDokumentu { get; set; }
        public DefinicjaDokumentu Definicja { get; set; }
        public Date DataDokumentu { get; set; }
        public Date DataWplywu { get; set; }
        public Date DataOperacji { get; set; }
        public Date DataEwidencji { get; set; }
        public Kontrahent Podmiot { get; set; }
        public string Opis { get; set; }
        public string NrDokumentuK { get; set; }
        public bool PodlegaVAT => true;
        public SubTable Platnosci => new SubTable(Session.Wiersze.OfType<Platnosc>().Where(p => p.Dokument == this));

        /// <summary>Dokument bez płatności dostaje jedną, na sumę brutto swoich elementów.</summary>
        protected internal override void Zdarzenia()
        {
            if (Platnosci.GetNext() != null) return;
            Platnosc platnosc = Typ == TypDokumentu.SprzedażEwidencja ? new Naleznosc() : new Zobowiazanie();
            platnosc.Dokument = this;
            platnosc.Termin = DataDokumentu;
            platnosc.Kwota = new Currency(Session.Wiersze.OfType<ElemEwidencjiVAT>().Where(e => e.Dokument == this).Sum(e => e.Brutto.Value), "PLN");
            new Table<Platnosc>(Session).AddRow(platnosc);
        }
    }

    public class SprzedazEwidencja : VATEwidencja
    {
        public SprzedazEwidencja() : base(TypDokumentu.SprzedażEwidencja) { }
    }

    public class ZakupEwidencja : VATEwidencja
    {
        public ZakupEwidencja() : base(TypDokumentu.ZakupEwidencja) { }
    }
}

namespace Soneta.Waluty
{
    public class WalutyModule
    {
        readonly Session session;

        WalutyModule(Session session) { this.session = session; }

        public static WalutyModule GetInstance(ISessionable sessionable) => new WalutyModule(sessionable.Session);

        public TabeleKursowe TabeleKursowe => new TabeleKursowe(session);
    }

    public class TabeleKursowe : Table<TabelaKursowa>
    {
        internal TabeleKursowe(Session session) : base(session) { }

        public TabelaKursowa NBP => this.First();
    }

    public class TabelaKursowa : Row
    {
        readonly System.Collections.Generic.List<(string Symbol, Date Data, decimal Kurs)> kursy = new();

        /// <summary>Kurs średni waluty z dnia (w enova wczytywany z NBP).</summary>
        public void DodajKurs(string symbol, Date data, decimal kurs) => kursy.Add((symbol, data, kurs));

        /// <summary>Kwota w PLN po ostatnim kursie z dnia nie późniejszego niż data.</summary>
        public Currency Przelicz(Currency kwota, Date data)
        {
            var kurs = kursy.Where(k => k.Symbol == kwota.Symbol && k.Data <= data).OrderBy(k => k.Data.Dzien).LastOrDefault();
            if (kurs.Symbol == null)
                throw new InvalidOperationException($"Brak kursu {kwota.Symbol} w tabeli NBP na dzień {data}.");
            return new Currency(Math.Round(kwota.Value * kurs.Kurs, 2), "PLN");
        }
    }
}

namespace Soneta.Ksiega
{
    public class KsiegaModule
    {
        /// <summary>
        /// GetInstance ignores the session here and the module exposes nothing; in enova, the
        /// ledger module gives access to the session's accounting tables.
        /// </summary>
        public static KsiegaModule GetInstance(ISessionable sessionable) => new KsiegaModule();
    }
}
