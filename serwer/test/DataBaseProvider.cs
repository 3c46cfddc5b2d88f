/*
 * Keeps a registry of DataBase sessions keyed by handheld id, and hands out their API objects only
 * when the caller's session number equals the stored Tics. addNewDataBase replaces an existing
 * session: it either drops the old entry directly or closes the old connection and interrupts its
 * thread. It then waits for that thread, builds the new DataBase outside the lock and registers it
 * unless the application is stopping. deleteDataBase disposes an entry's DatabaseAPI and then
 * removes the entry.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using org.fg.sORB;
using static libraryForClientAndServer.Global;
using libraryForClientAndServer;
using System.Data;

namespace serwer.test
{
    /// <summary>
    /// Keeps one DataBase per handheld id. Access to the dictionary is guarded by the lock on
    /// Common.Synchronization.concurrencyFlag.
    /// </summary>
    public static class DataBaseProvider
    {
        private static Dictionary<string, DataBase> database = new Dictionary<string, DataBase>();

        /// <summary>
        /// Returns 0 when no session exists for idPda, or when the session exists and
        /// UzytkownicyMobilni has a row for it. Returns 1 when the session exists but no row is
        /// found. A differing Tics, e.g. stored 5 against passed 7, is logged and thrown. The query
        /// runs while the lock is held, so other registry calls wait for it.
        /// </summary>
        public static int GetUserInfo(string idPda, long tics)
        {
            lock (Common.Synchronization.concurrencyFlag)
            {
                if (database.ContainsKey(idPda))
                {
                    DataBase db = database[idPda];
                    if (tics == db.Tics)
                    {
                        StringBuilder sqlString = new StringBuilder("SELECT uprawnieniaTimestamp FROM UzytkownicyMobilni WHERE um_ID_PDA='");
                        // Doubling single quotes keeps the id one SQL literal, e.g. ab'c becomes
                        // 'ab''c'.
                        sqlString.Append(idPda.Replace("'", "''"));
                        sqlString.Append("'");
                        DataTable rs = db.DatabaseApi.ca.RunSqlQuery(sqlString.ToString(), db.DatabaseApi.podmiot);
                        if (rs.Rows.Count == 0)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        Logger.ErrorMsg(Logger.Tags.BLAD_SESJI, "Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics, null, null);
                        throw new Exception("Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics);
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reads the dictionary under the lock, so a concurrent add or delete cannot break the
        /// enumeration.
        /// </summary>
        public static List<string> GetActiveUsers()
        {
            List<string> active = new List<string>();
            lock (Common.Synchronization.concurrencyFlag)
            {
                foreach (DataBase db in database.Values)
                {
                    // Adds one ident per registered handheld with no deduplication, so an ident
                    // repeats if several sessions carry it.
                    active.Add(db.DatabaseApi.userIdent);
                }
            }
            // The caller gets a separate list and can iterate it without holding the lock.
            return active;
        }

        /// <summary>
        /// The four getters share one pattern. An unknown id_pda makes the dictionary indexer throw
        /// KeyNotFoundException, and a Tics mismatch is logged and thrown, so an object is returned
        /// only for the current session.
        /// </summary>
        public static Kontrahenci.KontrahenciAPI getKontrahenciAPI(string id_pda, long tics)
        {
            DataBase db;
            lock (Common.Synchronization.concurrencyFlag)
            {
                db = database[id_pda];
                if (db.Tics == tics)
                {
                    return db.Kontrahenci;
                }
                else
                {
                    Logger.ErrorMsg(Logger.Tags.BLAD_SESJI, "Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics, null, null);
                    throw new Exception("Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics);
                }
            }  
        }

        /// <summary>
        /// Same lookup and session check as getKontrahenciAPI, returning the Towary object.
        /// </summary>
        public static Towary.TowaryAPI getTowaryAPI(string id_pda, long tics)
        {
            DataBase db;
            lock (Common.Synchronization.concurrencyFlag)
            {
                db = database[id_pda];
                if (db.Tics == tics)
                {
                    return db.Towary;
                }
                else
                {
                    Logger.ErrorMsg(Logger.Tags.BLAD_SESJI, "Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics, null, null);
                    throw new Exception("Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics);
                }
            } 
        }

        /// <summary>
        /// Same lookup and session check, returning the Dokumenty object.
        /// </summary>
        public static Sprzedaz.DokumentyAPI getDokumentyAPI(string id_pda, long tics)
        {
            DataBase db;
            lock (Common.Synchronization.concurrencyFlag)
            {
                db = database[id_pda];
                if (db.Tics == tics)
                {
                    return db.Dokumenty;
                }
                else
                {
                    Logger.ErrorMsg(Logger.Tags.BLAD_SESJI, "Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics, null, null);
                    throw new Exception("Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics);
                }
            }
        }

        /// <summary>
        /// Same lookup and session check, returning the GT_Tables object.
        /// </summary>
        public static Sprzedaz.GT_TablesForClient getGT_Tables(string id_pda, long tics)
        {
            DataBase db;
            lock (Common.Synchronization.concurrencyFlag)
            {
                db = database[id_pda];
                if (db.Tics == tics)
                {
                    return db.GT_Tables;
                }
                else
                {
                    Logger.ErrorMsg(Logger.Tags.BLAD_SESJI, "Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics, null, null);
                    throw new Exception("Zly numer sesji: powinien byc " + db.Tics + " a jest " + tics);
                }
            }
        }

        public static void addNewDataBase(
            string subject, 
            string imie, string nazwisko, int userId, string id_pda, string passEncoded, string plainPass,
            long tics
            )
        {
            Logger.ErrorMsg(
                Logger.Tags.DBAPI_INFO,
                string.Format("Dodawanie DatabaseApi dla: userId={0}, PDA={1}", userId, id_pda),
                null, null
                );

            // Declared outside the try so the finally can tell which old thread to wait for.
            // DBAPIwatek stays null when there was no old session or when the old session ran on
            // this thread.
            FGThreadContext ctx = null;
            object[] DBAPIwatek = null;
            try
            {
                // The check, the Remove below and the later Add each take the lock. If the old
                // entry is never removed, the Add at the end throws for the duplicate key.
                bool istnieje;
                lock (Common.Synchronization.concurrencyFlag)
                    istnieje = database.ContainsKey(id_pda);
                if (istnieje)
                {
                    Logger.ErrorMsg(
                        Logger.Tags.DBAPI_ALREADYEXISTS,
                        string.Format("Jest już databaseAPi dla PDA={0}", id_pda),
                        null, null);

                    try
                    {
                        // Goes from the handheld id through SimpleORB.listaIdPda to the stored
                        // context array: element 1 is used as the Thread and element 2 as its
                        // FGThreadContext. Any exception in this block lands in the catch below.
                        DBAPIwatek = (object[])SimpleORB.stThreadContexts[SimpleORB.listaIdPda[id_pda]];

                        // Logging in again on the same connection: the command runs on a thread
                        // named after the connection thread, which stays; only the old session goes.
                        if (((Thread)DBAPIwatek[1]).Name == Thread.CurrentThread.Name)
                        {
                            // Cleared so the finally does not wait on, and possibly abort, the
                            // current thread.
                            DBAPIwatek = null;
                            deleteDataBase(id_pda);
                        }
                        else lock (DBAPIwatek)
                        {
                            ctx = (FGThreadContext)DBAPIwatek[2];
                            if (ctx.mTcpClient.Connected)
                            {
                                ctx.mTcpClient.Client.Close();
                                ctx.mTcpClient.Close();
                            }

                            Logger.ErrorMsg(
                                Logger.Tags.DBAPI_INFO,
                                string.Format("Abort wątku {0}, związanego z databaseAPi dla PDA={1}", ((Thread)DBAPIwatek[1]).Name, id_pda),
                                null, null);

                            ((Thread)DBAPIwatek[1]).Interrupt();
                        }
                    }
                    catch (Exception inner)
                    {
                        Logger.ErrorMsg(
                            Logger.Tags.DBAPI_EXCEPTION,
                            "Błąd przy dodawaniu databaseApi dla PDA=" + id_pda + ", ktore juz istnieje", inner, null);

                        // Drops the stale entry and disposes its DatabaseAPI only when tearing
                        // down its thread failed, so the Add below can succeed.
                        deleteDataBase(id_pda);
                    }
                }
            }
            finally
            {
                try
                {
                    // Runs whether or not the teardown succeeded. It waits up to
                    // StaleSerwer.CzasOczekiwaniaNaZakonczenieWatku for the old thread and aborts
                    // it if it has not ended. Failures here are only logged, so registration still
                    // goes ahead.
                    if (DBAPIwatek != null)
                    {
                        Logger.ErrorMsg(
                            Logger.Tags.DBAPI_INFO,
                            string.Format("Oczekiwanie na zakończenie wątku {0}, związanego z databaseAPi dla PDA={1}", ((Thread)DBAPIwatek[1]).Name, id_pda),
                            null, null);

                        if (!((Thread)DBAPIwatek[1]).Join(StaleSerwer.CzasOczekiwaniaNaZakonczenieWatku))
                            ((Thread)DBAPIwatek[1]).Abort();
                    }
                }
                catch (Exception inner)
                {
                    Logger.ErrorMsg(
                        Logger.Tags.DBAPI_EXCEPTION,
                        "Błąd przy joinowaniu wątku związanego z databaseAPI dla PDA=" + id_pda, inner, null);
                }
            }

            // Built outside the lock because the constructor connects and runs the setup scripts;
            // holding the lock here would stall every other registry call meanwhile.
            DataBase db =
                new DataBase(
                    new SubiektGTDatabase.DatabaseAPI(Parametry.SerwerSQL, Parametry.Podmiot, imie, nazwisko, userId, passEncoded, plainPass, Parametry.SferaCiagleAktywna)
                    );

            // Set before the Add, so no caller can find the entry with the default Tics of 0.
            db.Tics = tics;

            lock (Common.Synchronization.concurrencyFlag)
            {
                // While the application is stopping nothing is added or logged, and the new
                // DataBase stays out of the registry.
                if (Common.Synchronization.concurrencyFlag.ApplicationNotStoping)
                {
                    database.Add(id_pda, db);
                    Logger.ErrorMsg(
                        Logger.Tags.DBAPI_NEW,
                        string.Format("Dodano databaseAPI dla PDA={0}", id_pda),
                        null, null);
                }
            }
        }

        public static void deleteDataBase(string id_pda)
        {
            // The lock's body is the whole try statement, so the exception log below is also
            // written under the lock.
            lock (Common.Synchronization.concurrencyFlag)
            try
            {
                // An id with no entry is a no-op.
                if (database.ContainsKey(id_pda))
                {
                    Logger.ErrorMsg(
                        Logger.Tags.DBAPI_INFO,
                        string.Format("Trwa usuwanie databaseAPI dla PDA={0}", id_pda),
                        null, null);

                    // If Dispose throws, the Remove is skipped and the entry stays. The exception
                    // is only logged and never rethrown to the caller.
                    database[id_pda].DatabaseApi.Dispose();
                    database.Remove(id_pda);

                    Logger.ErrorMsg(
                        Logger.Tags.DBAPI_DELETE,
                        string.Format("Usunięto databaseAPI dla PDA={0}", id_pda),
                        null, null);
                }
            }
            catch (Exception exc)
            {
                Logger.ErrorMsg(Logger.Tags.DBAPI_EXCEPTION, "Błąd przy usuwaniu databaseAPI dla PDA=" + id_pda, exc, null);
            }
        }
    }
}
