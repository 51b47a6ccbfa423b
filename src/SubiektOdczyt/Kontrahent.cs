/*
 * Plain data holder for a counterparty read from the export. The header parsers fill its
 * properties from fixed columns; it has no logic of its own.
 */
namespace MigratorSubToEnova.SubiektOdczyt
{
    public class Kontrahent
    {
        public string Kod_identyfikacyjny { get; set; }
        public string Nazwa_skrócona { get; set; }
        public string pełna_nazwa { get; set; }
        public string Miasto { get; set; }
        public string Kod_pocztowy { get; set; }
        public string Ulica_numer { get; set; }
        public string NIP { get; set; }
        public string Państwo { get; set; }
        public string Prefiks_państwa_UE { get; set; }
        private bool unijny { get; set; }
        public Kontrahent()
        {
            
        }
    }
}
