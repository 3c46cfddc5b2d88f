using SubiektGTDatabase;

namespace Sprzedaz
{
    /// <summary>Tabele slownikowe dla urzadzenia (jedna na sesje urzadzenia).</summary>
    public class GT_TablesForClient
    {
        private DatabaseAPI dba;

        public GT_TablesForClient(DatabaseAPI db)
        {
            this.dba = db;
        }
    }
}
