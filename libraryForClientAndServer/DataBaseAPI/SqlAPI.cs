using SubiektGTDatabase;
using System;
using System.Data;

namespace libraryForClientAndServer.DataBaseAPI
{

    public class SqlAPI
    {

        private ConnectionAPI dba;

        /// <summary>
        /// Nie moÅ¼e byÄ‡ null!
        /// </summary>
        public SqlAPI(ConnectionAPI api)
        {
            // Every method calls through this connection, so a missing one is rejected here rather
            // than failing later.
            if (api == null)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.OTHER, "Musisz podac zainicjowane api!");
                throw new Exception("Musisz podac zainicjowane api!");
            }
            dba = api;
        }

        #region Mobilnysubiekt informations table METHODS
        /// <summary>
        /// CREATE TABLE mobilnysubiekt_information (msi_GUID VARCHAR(100))
        /// </summary>
        /// <exception cref="Exception">throw tylko jeÅ›li nie da siÄ™ wykonaÄ‡ zapytania lub coÅ› siÄ™ nie zdaÅ‚o, ale na pewno tabota nie istnieje a wiÄ™c bÅ‚Ä…d nie jest wyrzucany jeÅ›li powiedzmy baza ma juÅ¼ taka tablice. Ale do uÅ¼ycia musi byÄ‡ oczywiÅ›cie! </exception>
        public void createMobilnysubiektInformationTable(string podmiot)
        {
            try
            {
                // A failure here, including when the table already exists, is logged and rethrown
                // to the caller.
                dba.RunSQL("CREATE TABLE " + StaleSerwer.informationTableName + "(msi_GUID VARCHAR(100))", podmiot);
            }
            catch (System.Exception e)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.CREATE_DB, "createMobilnysubiektInformationTable", e);
                // Bare throw keeps the original stack trace after logging.
                throw;
            }

        }
        #endregion

        #region GUID METHODS

        /// <returns>Jeżeli baza nie ma wartości to zwraca NULL. Upewnij by funkcja nie zwaracała NULLa przed wykorzystaniem. </returns>
        /// <exception cref="Exception">throw tylko jeśli  nie można wykonać zapytania SQL. Jeśli functcja zwraca null to znaczy zę zapytanie się wykonało </exception>
        public string getGUIDFromDataBase(string podmiot)
        {
            try
            {
                DataTable table = dba.RunSqlQuery("SELECT msi_GUID FROM " + StaleSerwer.informationTableName, podmiot);
                if (table != null && table.Rows.Count > 0)
                {
                    object guid = table.Rows[0]["msi_GUID"];
                    // Only the first row is read, so if several rows were inserted the one the
                    // database returns first wins; a NULL column value comes back as null, not as
                    // an empty string.
                    return guid != null && !(guid is System.DBNull) ? (string)guid : null;
                }
                // Null here means the query ran but the table has no rows, which callers must tell
                // apart from a thrown failure.
                return null;
            }
            catch (System.Exception e)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.OTHER, "getGUIDFromDataBase", e);
                throw;
            }
        }

        /// <summary>
        /// INSERT mobilnysubiekt_information (msi_GUID) VALUES ('GUID')
        /// </summary>
        /// <exception cref="Exception">throw - Jak nie mo¿na wy³apaæ b³êdu albo nie mo¿e wykonaæ SQL</exception>
        public void saveGUIDInDataBase(string GUID, string podmiot)
        {
            try
            {
                // The value is placed in the SQL text as a quoted literal, so each single quote is
                // doubled to keep it inside the literal; a null GUID is stored as an empty string,
                // not as NULL.
                dba.RunSQL("INSERT " + StaleSerwer.informationTableName + " (msi_GUID) VALUES ('" + (GUID ?? string.Empty).Replace("'", "''") + "')", podmiot);
            }
            catch (System.Exception e)
            {
                org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.OTHER, "saveGUIDInDataBase", e);
                throw;
            }
        }

        #endregion
    }

}
