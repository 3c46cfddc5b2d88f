/*
 * Bundles the API objects for one handheld session over a single DatabaseAPI connection, together
 * with that session's number. The constructor first runs the database-side scripts held in
 * Resources. It then builds the Kontrahenci, Towary, Dokumenty and GT_Tables objects on the same
 * connection and keeps the connection for DatabaseApi.
 */
using Kontrahenci;
using Towary;
using Sprzedaz;
using libraryForClientAndServer;
using SubiektGTDatabase;

namespace serwer.test
{
    public class DataBase
    {
        private GT_TablesForClient gt_Tables;
        private KontrahenciAPI kontrahenci;
        private TowaryAPI towary;
        private DokumentyAPI dokumenty;
        private DatabaseAPI databaseApi;
        /// <summary>
        /// Session number, set by the creator after construction; DataBaseProvider compares it with
        /// the number a request carries before handing out any object below.
        /// </summary>
        private long tics;

        public GT_TablesForClient GT_Tables { get { return gt_Tables; } set { gt_Tables = value; } }
        public KontrahenciAPI Kontrahenci { get { return kontrahenci; } set { kontrahenci = value; } }
        public TowaryAPI Towary { get { return towary; } set { towary = value; } }
        public DokumentyAPI Dokumenty { get { return dokumenty; } set { dokumenty = value; } }

        public DatabaseAPI DatabaseApi { get { return databaseApi; } }

        internal DataBase(DatabaseAPI db)
        {
            // Scripts run against db.podmiot in the order listed. Any exception ends this block,
            // so the scripts after the failing one are not run, but construction still continues.
            try
            {
                db.ca.RunSQL(Resources.TriggerTowaryFlagi, db.podmiot);
                db.ca.RunSQL(
                    Resources.TabelaSynchronizacji, db.podmiot);

                db.ca.RunSQL(Resources.TriggerTowaryDelete, db.podmiot);
                db.ca.RunSQL(Resources.TriggerTowaryUpdate, db.podmiot);

                db.ca.RunSQL(Resources.TriggerTowaryInsert, db.podmiot);
                db.ca.RunSQL(Resources.TriggerTowaryStanUpdate, db.podmiot);

                db.ca.RunSQL(Resources.TriggerKontrahenciDelete, db.podmiot);
                db.ca.RunSQL(Resources.TriggerKontrahenciUpdate, db.podmiot);
                db.ca.RunSQL(Resources.TriggerKontrahenciInsert, db.podmiot);

                db.ca.RunSQL(Resources.TriggerCechyKhDelete, db.podmiot);
                db.ca.RunSQL(Resources.TriggerCechyKhInsert, db.podmiot);

                db.ca.RunSQL(Resources.TriggerZdjeciaDelete, db.podmiot);
                db.ca.RunSQL(Resources.TriggerZdjeciaInsert, db.podmiot);
                db.ca.RunSQL(Resources.TriggerZdjecieUpdate, db.podmiot);

                db.ca.RunSQL(Resources.Czysciciel, db.podmiot);

                #region add pola mz_Pobrany, jezeli nie ma

                try
                {
                    // The query probes for the column: it throws when mz_Pobrany is missing, and
                    // the catch adds it as a non-null bit with default 0.
                    db.ca.RunSqlQuerySingleRowThrow("SELECT mz_Pobrany FROM ms_ZmianyDlaMobilnego", db.podmiot);
                }
                catch
                {
                    db.ca.RunSQL("ALTER TABLE ms_ZmianyDlaMobilnego ADD mz_Pobrany bit not null DEFAULT 0", db.podmiot);
                }

                #endregion

            }
            catch
            {
                //jeżeli te dane już są w bazie
            }
            // Runs whether or not the scripts succeeded; all four objects share the one
            // DatabaseAPI passed in.
            Kontrahenci = new KontrahenciAPI(db);
            Towary = new TowaryAPI(db);
            this.Dokumenty = new DokumentyAPI(db);
            GT_Tables = new GT_TablesForClient(db);
            databaseApi = db;
        }


        public long Tics { get { return tics; } set { tics = value; } }
    }
}
