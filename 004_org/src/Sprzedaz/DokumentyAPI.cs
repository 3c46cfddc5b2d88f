using SubiektGTDatabase;

namespace Sprzedaz
{
    /// <summary>Dokumenty sprzedazy urzadzenia (jedna na sesje urzadzenia).</summary>
    public class DokumentyAPI
    {
        private DatabaseAPI dba;

        public DokumentyAPI(DatabaseAPI db)
        {
            this.dba = db;
        }
    }
}
