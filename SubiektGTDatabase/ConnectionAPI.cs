using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using libraryForClientAndServer;
using org.fg.sORB;

namespace SubiektGTDatabase
{
    /// <summary>
    /// Dostep SQL do bazy podmiotu. Parametry polaczenia pochodza z Global.Parametry; polaczenia
    /// ida z puli. ConnectionAPI(true) buduje je na nowo z biezacych ustawien (po zmianie konfiguracji).
    /// </summary>
    public class ConnectionAPI
    {
        /// <summary>
        /// One builder is shared by all instances. Refreshing it changes the settings for every
        /// later Otworz.
        /// </summary>
        private static SqlConnectionStringBuilder polaczenie;

        public ConnectionAPI()
        {
            // The builder is built only once. Later configuration changes are picked up only
            // through ConnectionAPI(true).
            if (polaczenie == null)
                OdswiezPolaczenie();
        }

        public ConnectionAPI(bool odswiez)
        {
            if (odswiez || polaczenie == null)
                OdswiezPolaczenie();
        }

        private static void OdswiezPolaczenie()
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.DataSource = Global.Parametry.SerwerSQL;
            // With Windows authentication no user or password is set.
            if (Global.Parametry.Autentykacja == InsERT.AutentykacjaEnum.gtaAutentykacjaWindows)
                b.IntegratedSecurity = true;
            else
            {
                b.UserID = Global.Parametry.LoginSQL;
                b.Password = Global.Parametry.HasloSQL;
            }
            // ADO.NET keeps a separate pool for each distinct connection string. Because the
            // catalog is part of that string, every podmiot gets its own pool with this limit.
            b.MaxPoolSize = StaleSerwer.SqlMaxPoolSize;
            polaczenie = b;
        }

        private SqlConnection Otworz(string podmiot)
        {
            // The builder is copied so that the shared one never carries an InitialCatalog.
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(polaczenie.ConnectionString);
            b.InitialCatalog = podmiot;
            SqlConnection c = new SqlConnection(b.ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>Wykonuje polecenie (z parametrami, jesli podane); blad jest logowany i rzucany dalej.</summary>
        public void RunSQL(string sql, string podmiot, params SqlParameter[] parametry)
        {
            // Without parametry the array is empty and the command runs without parameters.
            Wykonaj(sql, podmiot, "RunSQL", cmd => { cmd.Parameters.AddRange(parametry); return cmd.ExecuteNonQuery(); });
        }

        /// <summary>Wynik zapytania; przy bledzie pusta tabela (bez kolumn), a blad trafia do logu.</summary>
        public DataTable RunSqlQuery(string sql, string podmiot)
        {
            return WypelnijBezBledu(sql, podmiot, CommandBehavior.Default);
        }

        /// <summary>Pierwsza kolumna pierwszego wiersza; null, gdy zapytanie nie zwrocilo wiersza.</summary>
        public object RunSqlQueryScalar(string sql, string podmiot)
        {
            // ExecuteScalar gives null for no row but DBNull.Value for a NULL in the first column.
            return Wykonaj(sql, podmiot, "RunSqlQueryScalar", cmd => cmd.ExecuteScalar());
        }

        private object Wykonaj(string sql, string podmiot, string nazwa, Func<SqlCommand, object> akcja)
        {
            try
            {
                using (SqlConnection c = Otworz(podmiot))
                using (SqlCommand cmd = new SqlCommand(sql, c))
                {
                    cmd.CommandTimeout = Global.Parametry.SqlCommandTimeout;
                    return akcja(cmd);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.CONN_API_EX, nazwa + ": " + sql, e);
                // Plain throw keeps the original stack trace after logging.
                throw;
            }
        }

        public DataTable RunSqlQuerySingleRow(string sql, string podmiot)
        {
            return WypelnijBezBledu(sql, podmiot, CommandBehavior.SingleRow);
        }

        /// <summary>Jak RunSqlQuerySingleRow, ale blad SQL jest rzucany.</summary>
        public DataTable RunSqlQuerySingleRowThrow(string sql, string podmiot)
        {
            return Wypelnij(sql, podmiot, CommandBehavior.SingleRow);
        }

        private DataTable WypelnijBezBledu(string sql, string podmiot, CommandBehavior zachowanie)
        {
            try
            {
                return Wypelnij(sql, podmiot, zachowanie);
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.CONN_API_EX, "RunSqlQuery: " + sql, e);
                // The only sign of an error is a table with no columns. A successful empty result
                // still has its columns.
                return new DataTable();
            }
        }

        private DataTable Wypelnij(string sql, string podmiot, CommandBehavior zachowanie)
        {
            using (SqlConnection c = Otworz(podmiot))
            using (SqlCommand cmd = new SqlCommand(sql, c))
                return Wczytaj(cmd, zachowanie);
        }

        private static DataTable Wczytaj(SqlCommand cmd, CommandBehavior zachowanie)
        {
            // Timeout is set here as well, because RunStoredProcedure comes through this path
            // without Wykonaj.
            cmd.CommandTimeout = Global.Parametry.SqlCommandTimeout;
            DataTable dt = new DataTable();
            // SingleRow reads at most the first row.
            using (SqlDataReader r = cmd.ExecuteReader(zachowanie))
                dt.Load(r);
            return dt;
        }

        public DataTable RunStoredProcedure(string name, List<SqlParameter> parametry, string podmiot)
        {
            try
            {
                using (SqlConnection c = Otworz(podmiot))
                using (SqlCommand cmd = new SqlCommand(name, c))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddRange(parametry.ToArray());
                    try
                    {
                        return Wczytaj(cmd, CommandBehavior.Default);
                    }
                    finally
                    {
                        // Clearing detaches the caller's SqlParameter objects. A SqlParameter can
                        // belong to only one collection, so without this they could not be added
                        // to another command.
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.CONN_API_EX, "RunStoredProcedure: " + name, e);
                throw;
            }
        }

        public bool TableExists(string table, string podmiot)
        {
            using (SqlConnection c = Otworz(podmiot))
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @nazwa", c))
            {
                cmd.Parameters.AddWithValue("@nazwa", table);
                // The match is on table name alone, in any schema.
                return (int)cmd.ExecuteScalar() > 0;
            }
        }

        /// <summary>Otwarte polaczenie z puli i polecenie na nim; oddawane przez ReleaseConnectionAndCommand.</summary>
        public void AcquireConnectionAndCommand(string podmiot, out SqlConnection c, out SqlCommand cmd)
        {
            // The connection stays open and out of the pool until ReleaseConnectionAndCommand is
            // called.
            c = Otworz(podmiot);
            cmd = c.CreateCommand();
        }

        public void ReleaseConnectionAndCommand(ref SqlConnection c, ref SqlCommand cmd)
        {
            if (cmd != null)
                cmd.Dispose();
            if (c != null)
                c.Dispose();
            // The caller's variables are nulled, so releasing the same pair again does nothing.
            cmd = null;
            c = null;
        }

        /// <summary>Parametry polaczenia w postaci OLE DB dla menedzera licencji.</summary>
        public string ConnectionStringForADODB()
        {
            string logowanie = polaczenie.IntegratedSecurity ? "Integrated Security=SSPI"
                : "User ID=" + polaczenie.UserID + ";Password=" + polaczenie.Password;
            // The catalog is always Global.Parametry.Podmiot, taken from the current shared
            // builder.
            return "Provider=SQLOLEDB;Data Source=" + polaczenie.DataSource + ";Initial Catalog=" + Global.Parametry.Podmiot + ";" + logowanie;
        }

        /// <summary>Sprawdza, ze baza Global.Parametry.Podmiot istnieje i jest baza podmiotu.</summary>
        public void SprawdzPodmiot()
        {
            if (String.IsNullOrEmpty(Global.Parametry.Podmiot))
                throw new Exception("Nie wybrano podmiotu.");
            // The presence of kh__Kontrahent marks a podmiot database. If the database cannot be
            // opened, the SqlException from Otworz is thrown instead of this message.
            if (!TableExists("kh__Kontrahent", Global.Parametry.Podmiot))
                throw new Exception("Baza " + Global.Parametry.Podmiot + " nie jest baza podmiotu.");
        }

        /// <summary>Cechy kontrahentow: identyfikator i nazwa.</summary>
        public DataTable GetKontrahenciCechy()
        {
            return RunSqlQuery("SELECT ckh_Id, ckh_Nazwa FROM sl_CechaKh ORDER BY ckh_Nazwa", Global.Parametry.Podmiot);
        }
    }
}
