using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using org.fg.sORB;
using SubiektGTDatabase;

namespace APIUzytkownikow
{
    /// <summary>
    /// Uzytkownicy mobilni podmiotu: operatorzy systemu (pd_Uzytkownik) z urzadzeniem, cecha kontrahentow,
    /// widocznymi cenami i numeracja. Wlasne tabele powstaja przy pierwszym uzyciu podmiotu.
    /// </summary>
    public class UzytkownicyAPI
    {
        /// <summary>Identyfikator, pod ktorym w UzytkownicyMobilniCeny leza ceny widoczne domyslnie.</summary>
        private const int IdentDomyslne = -1;
        /// <summary>Nazwa cechy oznaczajaca brak ograniczenia kontrahentow.</summary>
        private const string CechaDowolna = "(dowolna)";
        /// <summary>
        /// Price ids run 1..10, matching twp_NazwaCeny1..10 in tw_Parametr.
        /// </summary>
        private const int LiczbaCen = 10;

        private static readonly List<string> przygotowanePodmioty = new List<string>();
        private ConnectionAPI ca;

        public UzytkownicyAPI(ConnectionAPI c)
        {
            ca = c;
        }

        #region logowanie

        /// <summary>Uzytkownik urzadzenia: Id, Imie, Nazwisko, IdMagazynu, IdKasy, Status, blokada (brak wiersza = nieznane urzadzenie).</summary>
        public DataTable loguj(string idPda, string podmiot)
        {
            // Because of the inner join, a device whose operator row no longer exists gives no
            // row, just like an unknown device.
            return Zapytanie("SELECT uz_Id AS Id, ISNULL(uz_Imie, '') AS Imie, ISNULL(uz_Nazwisko, '') AS Nazwisko, uz_IdMagazyn AS IdMagazynu, uz_IdKasy AS IdKasy, uz_Status AS Status, um_Blokada AS blokada"
                + " FROM UzytkownicyMobilni INNER JOIN pd_Uzytkownik ON uz_Id = um_Ident WHERE um_ID_PDA = @idPda", podmiot,
                new SqlParameter("@idPda", Tekst(idPda)));
        }

        public void changeID(int userId, string newIdPda, string podmiot)
        {
            Wykonaj("UPDATE UzytkownicyMobilni SET um_ID_PDA = @idPda WHERE um_Ident = @ident", podmiot,
                new SqlParameter("@idPda", Tekst(newIdPda)), new SqlParameter("@ident", userId));
        }

        /// <summary>Zakodowane haslo operatora urzadzenia; null, gdy urzadzenie nie ma uzytkownika.</summary>
        public string usersPass(string idPda, string podmiot)
        {
            // Null only when the device has no row. ISNULL turns a missing password into an empty
            // string.
            return Skalar("SELECT ISNULL(uz_Haslo, '') FROM UzytkownicyMobilni INNER JOIN pd_Uzytkownik ON uz_Id = um_Ident WHERE um_ID_PDA = @idPda", podmiot,
                new SqlParameter("@idPda", Tekst(idPda))) as string;
        }

        #endregion

        #region listy

        /// <summary>Wszyscy operatorzy podmiotu: Id, Imie, Nazwisko.</summary>
        public DataTable listaUzytkownikowPodmiotuIdent(string podmiot)
        {
            return Zapytanie("SELECT uz_Id AS Id, uz_Imie AS Imie, uz_Nazwisko AS Nazwisko FROM pd_Uzytkownik ORDER BY uz_Id", podmiot);
        }

        /// <summary>Operatorzy z kontem mobilnym: Id.</summary>
        public DataTable listaUzytkownikowMobilnychPodmiotu(string podmiot)
        {
            return Zapytanie("SELECT um_Ident AS Id FROM UzytkownicyMobilni ORDER BY um_Ident", podmiot);
        }

        /// <summary>
        /// Operatorzy podmiotu z ustawieniami mobilnymi (ID_PDA i um_Cecha puste u operatorow bez konta):
        /// Id, Imie, Nazwisko, Status, ID_PDA, um_Cecha, Cecha, OfflineOk, PodgladInnychOk, blokada.
        /// </summary>
        public DataTable listaUzytkownikowPodmiotu(string podmiot)
        {
            // Left joins keep every operator, including those without a mobile account.
            return Zapytanie("SELECT uz_Id AS Id, uz_Imie AS Imie, uz_Nazwisko AS Nazwisko, uz_Status AS Status, um_ID_PDA AS ID_PDA, um_Cecha,"
                + " ckh_Nazwa AS Cecha, um_OfflineOk AS OfflineOk, um_PodgladInnychOk AS PodgladInnychOk, um_Blokada AS blokada"
                + " FROM pd_Uzytkownik LEFT OUTER JOIN UzytkownicyMobilni ON um_Ident = uz_Id LEFT OUTER JOIN sl_CechaKh ON ckh_Id = um_Cecha ORDER BY uz_Id", podmiot);
        }

        /// <summary>Liczba uzytkownikow mobilnych, ktorych operator jest aktywny.</summary>
        public int getActiveMobile(string podmiot)
        {
            return Convert.ToInt32(Skalar("SELECT COUNT(*) FROM UzytkownicyMobilni INNER JOIN pd_Uzytkownik ON uz_Id = um_Ident WHERE uz_Status = 1", podmiot));
        }

        #endregion

        #region dodawanie, zmiana, usuwanie

        /// <summary>Zaklada konto mobilne operatora; cecha to nazwa cechy kontrahentow, ceny to identyfikatory widocznych cen.</summary>
        public void addMobileUser(int userId, string podmiot, string cecha, string idPda, ArrayList ceny, ArrayList numeracja, bool offlineOk, bool podgladInnychOk, int blokada)
        {
            // A second insert for the same userId breaks the um_Ident key. The exception is
            // rethrown before any prices or numbering are written.
            Wykonaj("INSERT INTO UzytkownicyMobilni (um_Ident, um_ID_PDA, um_Cecha, um_OfflineOk, um_PodgladInnychOk, um_Blokada) VALUES (@ident, @idPda, @cecha, @offline, @podglad, @blokada)",
                podmiot, ParametryUzytkownika(userId, podmiot, cecha, idPda, offlineOk, podgladInnychOk, blokada));
            ZapiszCenyINumeracje(userId, podmiot, ceny, numeracja);
        }

        /// <summary>Zmienia ustawienia uzytkownika mobilnego, a operatorowi bez konta je zaklada.</summary>
        public void updateMobileUser(string podmiot, int userId, string cecha, string idPda, ArrayList ceny, ArrayList numeracja, bool offlineOk, bool podgladInnychOk, int blokada)
        {
            // An operator without a mobile row is created through addMobileUser instead of being
            // updated.
            if (Convert.ToInt32(Skalar("SELECT COUNT(*) FROM UzytkownicyMobilni WHERE um_Ident = @ident", podmiot, new SqlParameter("@ident", userId))) == 0)
            {
                addMobileUser(userId, podmiot, cecha, idPda, ceny, numeracja, offlineOk, podgladInnychOk, blokada);
                return;
            }
            // uprawnieniaTimestamp is refreshed only here. A new row takes getdate() from the
            // column default.
            Wykonaj("UPDATE UzytkownicyMobilni SET um_ID_PDA = @idPda, um_Cecha = @cecha, um_OfflineOk = @offline, um_PodgladInnychOk = @podglad, um_Blokada = @blokada,"
                + " uprawnieniaTimestamp = getdate() WHERE um_Ident = @ident",
                podmiot, ParametryUzytkownika(userId, podmiot, cecha, idPda, offlineOk, podgladInnychOk, blokada));
            ZapiszCenyINumeracje(userId, podmiot, ceny, numeracja);
        }

        public void removeMobileUser(int userId, string podmiot)
        {
            // Price and numbering rows go first, then the main row.
            Wykonaj("DELETE FROM UzytkownicyMobilniCeny WHERE umc_Ident = @ident", podmiot, new SqlParameter("@ident", userId));
            Wykonaj("DELETE FROM UzytkownicyMobilniNumeracja WHERE umn_Ident = @ident", podmiot, new SqlParameter("@ident", userId));
            Wykonaj("DELETE FROM UzytkownicyMobilni WHERE um_Ident = @ident", podmiot, new SqlParameter("@ident", userId));
        }

        /// <summary>Numeracje uzytkownika w zapisanej kolejnosci (jako tekst).</summary>
        public ArrayList UstawieniaNumeracji(string podmiot, int userId)
        {
            ArrayList wynik = new ArrayList();
            foreach (DataRow dr in Zapytanie("SELECT umn_Numeracja FROM UzytkownicyMobilniNumeracja WHERE umn_Ident = @ident ORDER BY umn_Lp", podmiot,
                new SqlParameter("@ident", userId)).Rows)
                wynik.Add((string)dr[0]);
            return wynik;
        }

        private SqlParameter[] ParametryUzytkownika(int userId, string podmiot, string cecha, string idPda, bool offlineOk, bool podgladInnychOk, int blokada)
        {
            object idCechy = DBNull.Value;
            // An empty name and "(dowolna)" both store NULL, meaning no restriction. A name not
            // found in sl_CechaKh also ends up as NULL rather than failing.
            if (!String.IsNullOrEmpty(cecha) && cecha != CechaDowolna)
                idCechy = Skalar("SELECT ckh_Id FROM sl_CechaKh WHERE ckh_Nazwa = @nazwa", podmiot, new SqlParameter("@nazwa", cecha)) ?? DBNull.Value;
            // The SQL type is set explicitly because the value may be DBNull, from which no type
            // can be inferred.
            SqlParameter pCecha = new SqlParameter("@cecha", SqlDbType.Int);
            pCecha.Value = idCechy;
            return new SqlParameter[] { new SqlParameter("@ident", userId), new SqlParameter("@idPda", Tekst(idPda)), pCecha,
                new SqlParameter("@offline", offlineOk), new SqlParameter("@podglad", podgladInnychOk), new SqlParameter("@blokada", blokada) };
        }

        private void ZapiszCenyINumeracje(int userId, string podmiot, ArrayList ceny, ArrayList numeracja)
        {
            // Every price 1..10 starts hidden and only the listed ids are switched on, so a price
            // left out of ceny is removed for this user. For ceny = {1, 3} the map holds 1 and 3
            // as true and the other eight as false.
            Dictionary<int, bool> widocznosc = new Dictionary<int, bool>();
            for (int id = 1; id <= LiczbaCen; id++)
                widocznosc[id] = false;
            if (ceny != null)
                foreach (object id in ceny)
                    widocznosc[Convert.ToInt32(id)] = true;
            UstawCeny(new int[] { userId }, widocznosc, podmiot);

            // Numbering is replaced as a whole: all rows go, then the list is written with umn_Lp
            // 0, 1, 2... in list order. A null list leaves the user with no numbering.
            Wykonaj("DELETE FROM UzytkownicyMobilniNumeracja WHERE umn_Ident = @ident", podmiot, new SqlParameter("@ident", userId));
            if (numeracja == null)
                return;
            for (int i = 0; i < numeracja.Count; i++)
                Wykonaj("INSERT INTO UzytkownicyMobilniNumeracja (umn_Ident, umn_Lp, umn_Numeracja) VALUES (@ident, @lp, @numeracja)", podmiot,
                    new SqlParameter("@ident", userId), new SqlParameter("@lp", i), new SqlParameter("@numeracja", Convert.ToString(numeracja[i])));
        }

        #endregion

        #region ceny

        /// <summary>Czy dziala filtr cen uzytkownikow (wylaczony: kazdy widzi wszystkie ceny). Domyslnie wlaczony.</summary>
        public bool GetCenyWybraneEnabled(string podmiot)
        {
            object wartosc = Skalar("SELECT umu_Wartosc FROM UzytkownicyMobilniUstawienia WHERE umu_Nazwa = 'CenyWybraneEnabled'", podmiot);
            // A missing row means the filter is on.
            return wartosc == null || Convert.ToInt32(wartosc) != 0;
        }

        public void SetCenyWybraneEnabled(string podmiot, bool enabled)
        {
            // Delete then insert works as an upsert on the umu_Nazwa key.
            Wykonaj("DELETE FROM UzytkownicyMobilniUstawienia WHERE umu_Nazwa = 'CenyWybraneEnabled'", podmiot);
            Wykonaj("INSERT INTO UzytkownicyMobilniUstawienia (umu_Nazwa, umu_Wartosc) VALUES ('CenyWybraneEnabled', @wartosc)", podmiot,
                new SqlParameter("@wartosc", enabled ? 1 : 0));
        }

        /// <summary>Czy uzytkownik widzi co najmniej jedna cene.</summary>
        public bool SprawdzCenyUzytkownika(int userId, string podmiot)
        {
            // With the filter off, every user passes, whatever rows they have.
            if (!GetCenyWybraneEnabled(podmiot))
                return true;
            return Convert.ToInt32(Skalar("SELECT COUNT(*) FROM UzytkownicyMobilniCeny WHERE umc_Ident = @ident", podmiot, new SqlParameter("@ident", userId))) > 0;
        }

        /// <summary>Identyfikatory cen widocznych domyslnie (dla nowych uzytkownikow).</summary>
        public ArrayList GetCenyDomyslnie(string podmiot)
        {
            // The defaults are stored in UzytkownicyMobilniCeny under ident -1. That id has no row
            // in UzytkownicyMobilni, so GetCenyWszyscy and SetCenyWszyscy never include it.
            return Ceny(IdentDomyslne, podmiot);
        }

        public void SetCenyDomyslne(Dictionary<int, bool> widocznosc, string podmiot)
        {
            UstawCeny(new int[] { IdentDomyslne }, widocznosc, podmiot);
        }

        /// <summary>Ceny uzytkownika: ID ceny - Widocznosc.</summary>
        public DataTable GetCenyUzytkownika(int userId, string podmiot)
        {
            return GetCenyWybrani(new int[] { userId }, podmiot);
        }

        /// <summary>Ceny wszystkich uzytkownikow mobilnych: ID ceny - Widocznosc (widoczna u kazdego z nich).</summary>
        public DataTable GetCenyWszyscy(string podmiot)
        {
            return TabelaWidocznosci(Identy(podmiot), podmiot);
        }

        /// <summary>Ceny wskazanych uzytkownikow: ID ceny - Widocznosc (widoczna u kazdego z nich).</summary>
        public DataTable GetCenyWybrani(int[] ids, string podmiot)
        {
            return TabelaWidocznosci(ids, podmiot);
        }

        /// <summary>Ustawia podane ceny wszystkim uzytkownikom mobilnym.</summary>
        public void SetCenyWszyscy(Dictionary<int, bool> widocznosc, string podmiot)
        {
            UstawCeny(Identy(podmiot), widocznosc, podmiot);
        }

        /// <summary>Ustawia podane ceny wskazanym uzytkownikom.</summary>
        public void SetCenyWybrani(int[] ids, Dictionary<int, bool> widocznosc, string podmiot)
        {
            UstawCeny(ids, widocznosc, podmiot);
        }

        /// <summary>Nazwy cen z parametrow towarow: ID ceny (1..10) - nazwa.</summary>
        public Dictionary<int, string> GetCeny_ID(string podmiot)
        {
            Dictionary<int, string> wynik = new Dictionary<int, string>();
            DataTable dt = Zapytanie("SELECT twp_NazwaCeny1, twp_NazwaCeny2, twp_NazwaCeny3, twp_NazwaCeny4, twp_NazwaCeny5, twp_NazwaCeny6, twp_NazwaCeny7, twp_NazwaCeny8, twp_NazwaCeny9, twp_NazwaCeny10 FROM tw_Parametr", podmiot);
            // Only the first row of tw_Parametr is read. An empty table gives an empty dictionary,
            // and a NULL name is kept as a null value.
            if (dt.Rows.Count > 0)
                for (int i = 0; i < LiczbaCen; i++)
                    wynik.Add(i + 1, dt.Rows[0][i] as string);
            return wynik;
        }

        public Dictionary<string, int> GetCeny_String(string podmiot)
        {
            Dictionary<string, int> wynik = new Dictionary<string, int>();
            // Null names are skipped. If two prices share a name, the higher id wins, since ids
            // come in ascending order.
            foreach (KeyValuePair<int, string> cena in GetCeny_ID(podmiot))
                if (cena.Value != null)
                    wynik[cena.Value] = cena.Key;
            return wynik;
        }

        private int[] Identy(string podmiot)
        {
            DataTable dt = listaUzytkownikowMobilnychPodmiotu(podmiot);
            int[] ids = new int[dt.Rows.Count];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = (int)dt.Rows[i]["Id"];
            return ids;
        }

        /// <summary>Identyfikatory cen widocznych dla uzytkownika (lub domyslnych).</summary>
        private ArrayList Ceny(int ident, string podmiot)
        {
            ArrayList wynik = new ArrayList();
            foreach (DataRow dr in Zapytanie("SELECT umc_IdCeny FROM UzytkownicyMobilniCeny WHERE umc_Ident = @ident ORDER BY umc_IdCeny", podmiot,
                new SqlParameter("@ident", ident)).Rows)
                wynik.Add((int)dr[0]);
            return wynik;
        }

        private DataTable TabelaWidocznosci(int[] ids, string podmiot)
        {
            List<ArrayList> cenyUzytkownikow = new List<ArrayList>();
            foreach (int ident in ids ?? new int[0])
                cenyUzytkownikow.Add(Ceny(ident, podmiot));
            DataTable wynik = new DataTable();
            wynik.Columns.Add("ID", typeof(int));
            wynik.Columns.Add("Widocznosc", typeof(bool));
            for (int idCeny = 1; idCeny <= LiczbaCen; idCeny++)
                wynik.Rows.Add(idCeny, cenyUzytkownikow.Count > 0 && cenyUzytkownikow.TrueForAll(c => c.Contains(idCeny)));
            return wynik;
        }

        private void UstawCeny(int[] ids, Dictionary<int, bool> widocznosc, string podmiot)
        {
            if (ids == null || widocznosc == null)
                return;
            foreach (int ident in ids)
                foreach (KeyValuePair<int, bool> cena in widocznosc)
                {
                    // Only ids present in the map are touched, and the others keep their rows. The
                    // delete before the insert keeps the (umc_Ident, umc_IdCeny) key from being
                    // hit twice when a price is already visible.
                    Wykonaj("DELETE FROM UzytkownicyMobilniCeny WHERE umc_Ident = @ident AND umc_IdCeny = @idCeny", podmiot,
                        new SqlParameter("@ident", ident), new SqlParameter("@idCeny", cena.Key));
                    if (cena.Value)
                        Wykonaj("INSERT INTO UzytkownicyMobilniCeny (umc_Ident, umc_IdCeny) VALUES (@ident, @idCeny)", podmiot,
                            new SqlParameter("@ident", ident), new SqlParameter("@idCeny", cena.Key));
                }
        }

        #endregion

        #region SQL

        private static object Tekst(string s)
        {
            // A SqlParameter whose Value is null is not sent at all, so a null string goes as
            // DBNull to write SQL NULL.
            return (object)s ?? DBNull.Value;
        }

        /// <summary>Zaklada brakujace tabele uzytkownikow mobilnych (raz na podmiot); domyslnie widoczne sa wszystkie ceny.</summary>
        private void Przygotuj(string podmiot)
        {
            // The list is static and guarded by this lock, so each podmiot is checked once per
            // process across all instances. If a CREATE throws, the podmiot is not added and the
            // next command tries again.
            lock (przygotowanePodmioty)
            {
                if (przygotowanePodmioty.Contains(podmiot))
                    return;
                if (!ca.TableExists("UzytkownicyMobilni", podmiot))
                    ca.RunSQL("CREATE TABLE UzytkownicyMobilni (um_Ident int NOT NULL PRIMARY KEY, um_ID_PDA varchar(100) NULL, um_Cecha int NULL,"
                        + " um_OfflineOk bit NOT NULL DEFAULT 0, um_PodgladInnychOk bit NOT NULL DEFAULT 0, um_Blokada int NOT NULL DEFAULT 0,"
                        + " uprawnieniaTimestamp datetime NOT NULL DEFAULT getdate())", podmiot);
                if (!ca.TableExists("UzytkownicyMobilniNumeracja", podmiot))
                    ca.RunSQL("CREATE TABLE UzytkownicyMobilniNumeracja (umn_Ident int NOT NULL, umn_Lp int NOT NULL, umn_Numeracja varchar(255) NOT NULL,"
                        + " CONSTRAINT PKUzytkownicyMobilniNumeracja PRIMARY KEY (umn_Ident, umn_Lp))", podmiot);
                if (!ca.TableExists("UzytkownicyMobilniUstawienia", podmiot))
                    ca.RunSQL("CREATE TABLE UzytkownicyMobilniUstawienia (umu_Nazwa varchar(50) NOT NULL PRIMARY KEY, umu_Wartosc int NOT NULL)", podmiot);
                // Default prices are seeded only when the price table is created here. A table
                // that already exists keeps whatever defaults it holds.
                bool noweCeny = !ca.TableExists("UzytkownicyMobilniCeny", podmiot);
                if (noweCeny)
                    ca.RunSQL("CREATE TABLE UzytkownicyMobilniCeny (umc_Ident int NOT NULL, umc_IdCeny int NOT NULL,"
                        + " CONSTRAINT PKUzytkownicyMobilniCeny PRIMARY KEY (umc_Ident, umc_IdCeny))", podmiot);
                // The podmiot is marked as prepared before SetCenyDomyslne runs, because that call
                // goes back through Polecenie into Przygotuj. The lock is re-entrant on the same
                // thread, so the Contains check then returns early instead of recursing without
                // end.
                przygotowanePodmioty.Add(podmiot);
                if (noweCeny)
                {
                    Dictionary<int, bool> wszystkie = new Dictionary<int, bool>();
                    for (int id = 1; id <= LiczbaCen; id++)
                        wszystkie[id] = true;
                    SetCenyDomyslne(wszystkie, podmiot);
                }
            }
        }

        private void Wykonaj(string sql, string podmiot, params SqlParameter[] parametry)
        {
            Polecenie(sql, podmiot, parametry, cmd => cmd.ExecuteNonQuery());
        }

        private object Skalar(string sql, string podmiot, params SqlParameter[] parametry)
        {
            object wynik = Polecenie(sql, podmiot, parametry, cmd => cmd.ExecuteScalar());
            // ExecuteScalar gives null when no row comes back and DBNull when the value is NULL.
            // Callers see both as null.
            return wynik is DBNull ? null : wynik;
        }

        private DataTable Zapytanie(string sql, string podmiot, params SqlParameter[] parametry)
        {
            return (DataTable)Polecenie(sql, podmiot, parametry, cmd =>
            {
                DataTable dt = new DataTable();
                using (SqlDataReader r = cmd.ExecuteReader())
                    dt.Load(r);
                return dt;
            });
        }

        /// <summary>Wykonuje polecenie z parametrami; blad jest logowany i rzucany dalej.</summary>
        private object Polecenie(string sql, string podmiot, SqlParameter[] parametry, Func<SqlCommand, object> wykonanie)
        {
            // Every command first makes sure the tables exist for this podmiot.
            Przygotuj(podmiot);
            SqlConnection c = null;
            SqlCommand cmd = null;
            try
            {
                ca.AcquireConnectionAndCommand(podmiot, out c, out cmd);
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(parametry);
                return wykonanie(cmd);
            }
            catch (Exception e)
            {
                // The SQL text is logged and the exception rethrown. The finally block still
                // releases the connection.
                Logger.ErrorMsg(Logger.Tags.UZYTKOWNICYAPI_EX, sql, e);
                throw;
            }
            finally
            {
                // A SqlParameter can belong to only one parameter collection at a time, so the
                // parameters are detached before the command is released. Every caller builds
                // fresh parameters for each call.
                if (cmd != null)
                    cmd.Parameters.Clear();
                ca.ReleaseConnectionAndCommand(ref c, ref cmd);
            }
        }

        #endregion
    }
}
