/*
 * Keeps kh__Kontrahent rows in step with a mobile client. Each user (dba.userIdentId) has a queue
 * of pending changes in ms_ZmianyDlaMobilnego: one method fills it, another resets and counts it,
 * a third hands out one entry at a time, and a fourth deletes an entry once it is confirmed.
 * Adding and updating a record go through the InsERT objects between dba.OdpalSfere and
 * dba.SferaStop. Reading details, balances and searches use plain SQL through dba.ca. The instance
 * keeps two lists: idy, built by ZwrocIdyKontrahentow and read in slices of 100, and
 * lastFindKontrahent, built by either search method and paged by GetMoreKontrahent. When the user
 * has a um_Cecha value, both the id list and the queue are limited to rows linked to that feature
 * in kh_CechaKh.
 */
namespace Kontrahenci
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using InsERT;
    using libraryForClientAndServer;
    using static libraryForClientAndServer.Global;
    using Obiekty;
    using SerwerWspolneNamespace;
    using SubiektGTDatabase;
    using Kontrahent = Obiekty.Kontrahent;

    /// <summary>
    /// One instance keeps search and id-list state between calls, so the paging methods only make
    /// sense after a search or id-list call on the same instance; nothing in the class synchronizes
    /// concurrent callers.
    /// </summary>
    public class KontrahenciAPI
    {
        /// <summary>
        /// Gives every method its connection helper (ca), the database name passed with each query
        /// (podmiot), the current user id (userIdentId) and the InsERT collections used for adding
        /// and updating.
        /// </summary>
        public DatabaseAPI dba;

        /// <summary>
        /// Result of the last FindKontrahent or FindKontrahentInsTYNKT call. GetMoreKontrahent
        /// reads its columns by position (0 Symbol, 1 Nazwa, 2 Id), so any query that fills it must
        /// keep that column order. It is disposed and replaced on every search.
        /// </summary>
        private DataTable lastFindKontrahent;
        /// <summary>
        /// Despite its name, this holds the page size (rozmiarPorcji) passed to the last search,
        /// not a row count. GetMoreKontrahent multiplies it by the page number to find the first
        /// row of a page.
        /// </summary>
        private int lastFindKontrahentRowCount;
        /// <summary>
        /// One-row table with an int id column and a long timestamp column, built once in the
        /// constructor.
        /// </summary>
        private DataTable wynikAddKh;

        /// <summary>
        /// Inicjalizuje obiekt oraz przygotowuje tablicę wynikową.
        /// </summary>
        public KontrahenciAPI(DatabaseAPI dba)
        {
            this.dba = dba;
            this.wynikAddKh = new DataTable();
            this.wynikAddKh.Columns.Add("id", typeof(int));
            this.wynikAddKh.Columns.Add("timestamp", typeof(long));
            // The single row is added with no values set, so both columns hold DBNull until
            // something writes to them.
            this.wynikAddKh.Rows.Add(this.wynikAddKh.NewRow());
        }

        /// <summary>
        /// Boxed int kh_Id values from the last ZwrocIdyKontrahentow call. It stays null until that
        /// method runs.
        /// </summary>
        private ArrayList idy;

        /// <summary>
        /// Zwraca ID kontrahentów w ramach określonej porcji z ostatnio pobranej tablicy.
        /// </summary>
        /// <param name="nrPorcji">Numer porcji.</param>
        public ArrayList ZwrocPorcjeIdowKontrahentow(int nrPorcji)
        {
            // Before ZwrocIdyKontrahentow has run there is no list, so every portion comes back
            // empty rather than throwing.
            if (this.idy == null)
                return new ArrayList();

            // Portions are fixed at 100 ids, which matches the page count ZwrocIdyKontrahentow
            // returns; for example nrPorcji 2 starts at index 200. A start at or past the end
            // gives an empty list.
            int start = nrPorcji * 100;
            if (start >= this.idy.Count)
                return new ArrayList();

            // end is inclusive. With 250 ids and nrPorcji 2: start 200, end = min(299, 249) = 249,
            // length 50, so the last portion is shorter than 100.
            int end = Math.Min(start + 99, idy.Count - 1);
            int length = (end - start) + 1;
            int[] porcja = new int[length];
            // CopyTo into an int[] unboxes each element, so idy must contain only ints;
            // ZwrocIdyKontrahentow adds only (int) casts.
            this.idy.CopyTo(start, porcja, 0, length);

            return new ArrayList(porcja);
        }

        /// <summary>
        /// Zwraca id wszystkich kontrahentów dodawanych do listy transferu
        /// </summary>
        /// <returns>lista identyfikatorów kontrahentów</returns>
        public ArrayList ZwrocIdyKontrahentow()
        {
            DataTable tableForUpdate = null;

            // Reads the user's feature id. Both a missing row and a NULL column mean that no
            // feature filter applies.
            object cecha = this.dba.ca.RunSqlQueryScalar(
                string.Format(@"SELECT [um_Cecha] FROM [UzytkownicyMobilni] WHERE [um_Ident]={0}", dba.userIdentId), dba.podmiot);

            // Without a feature, the list takes unblocked, non-one-off rows with kh_Rodzaj 0 or 2.
            // With a feature, kh_Rodzaj is not checked, and only rows linked to that feature in
            // kh_CechaKh are taken.
            if (cecha == null || cecha == DBNull.Value)
                tableForUpdate = dba.ca.RunSqlQuery(
                    @"SELECT kh_Id FROM kh__Kontrahent WHERE kh_Zablokowany=0 " +
                    @"AND kh_Jednorazowy = 0 AND (kh_Rodzaj = 0 OR kh_Rodzaj = 2)", dba.podmiot);
            else
                tableForUpdate = dba.ca.RunSqlQuery(
                    @"SELECT kh_Id FROM kh__Kontrahent WHERE kh_Zablokowany=0 AND kh_Jednorazowy = 0 " +
                    string.Format(@"AND kh_Id IN (SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha={0})",
                    (int)cecha), dba.podmiot);

            // Replaces any earlier list, so portions requested after this call come from this
            // result.
            this.idy = new ArrayList();

            foreach (DataRow wiersz in tableForUpdate.Rows)
                this.idy.Add((int)wiersz[0]);

            // Returns [count, pages] where pages = ceiling(count / 100). For example 250 ids give
            // [250, 3], 100 ids give [100, 1] and none give [0, 0].
            return new ArrayList() { this.idy.Count, (int)Math.Ceiling(this.idy.Count / 100D) };
        }

        /// <summary>
        /// Wstawia identyfikatory wszystkich kontrahentów do tabeli zmian mobilnego SUBIEKTa
        /// </summary>
        /// <returns>true gdy operacja się powiedzie</returns>
        public bool OznaczWszystkichKontrahentowDoSynchronizacji()
        {
            // Deletes every type-1 entry of this user first. The INSERT below then leaves one
            // fresh entry per selected kh_Id, with no older entries next to it.
            string query = string.Format(@"DELETE FROM [ms_ZmianyDlaMobilnego]" +
                                         @" WHERE [mz_Uzytkownik]={0} AND [mz_TypObiektu]=1",
                                         dba.userIdentId);

            dba.ca.RunSQL(query, dba.podmiot);

            object cecha = dba.ca.RunSqlQueryScalar(string.Format(@"SELECT [um_Cecha] FROM [UzytkownicyMobilni] WHERE [um_Ident]={0}", dba.userIdentId),
                                                    dba.podmiot);
            // Each selected kh_Id gets one entry with type 1, change number 0 and change kind 0.
            // Here the kh_Rodzaj 0/2 condition applies in both branches, and with a feature set
            // the ids must also be linked to it in kh_CechaKh.
            if (cecha == null || cecha == DBNull.Value)
                query = string.Format(@"INSERT INTO [ms_ZmianyDlaMobilnego](mz_IdObiektu,mz_TypObiektu,mz_NrZmiany," +
                                      @"mz_RodzajZmiany,mz_Uzytkownik) " +
                                      @"SELECT kh_Id, 1, 0, 0, {0} FROM kh__Kontrahent WHERE kh_Jednorazowy=0 AND (kh_Rodzaj=0 OR kh_Rodzaj=2)" +
                                      @" AND kh_Zablokowany=0", dba.userIdentId);
            else
                query = string.Format(@"INSERT INTO [ms_ZmianyDlaMobilnego](mz_IdObiektu,mz_TypObiektu,mz_NrZmiany," +
                                      @"mz_RodzajZmiany,mz_Uzytkownik) " +
                                      @"SELECT kh_Id, 1, 0, 0, {0} FROM kh__Kontrahent WHERE kh_Jednorazowy=0 AND (kh_Rodzaj=0 OR kh_Rodzaj=2)" +
                                      @" AND kh_Zablokowany=0 AND kh_Id IN (SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha={1})",
                                      dba.userIdentId, (int)cecha);


            dba.ca.RunSQL(query, dba.podmiot);

            // The result is always true; the method has no way of reporting failure through its
            // return value.
            return true;
        }

        /// <summary>
        /// Zwraca liczbę kontrahentów do aktualizacji.
        /// </summary>
        /// <returns></returns>
        public int LiczbaKontrahentowDoAktualizacji()
        {
            // Clears mz_Pobrany on all of this user's type-1 entries. Entries that
            // ZwrocKontrahentaDoAktualizacji handed out but that were never confirmed can then be
            // fetched again.
            dba.ca.RunSQL(@"UPDATE [ms_ZmianyDlaMobilnego] SET [mz_Pobrany]=0 WHERE [mz_TypObiektu]=1 AND [mz_Uzytkownik]=" +
                          dba.userIdentId, dba.podmiot);

            object cechaUsr = dba.ca.RunSqlQueryScalar(string.Format(@"SELECT [um_Cecha] FROM [UzytkownicyMobilni] WHERE [um_Ident]={0}", dba.userIdentId), dba.podmiot);

            // With a feature set, entries whose object is no longer linked to that feature in
            // kh_CechaKh are deleted. They are then excluded from both the count below and later
            // fetches.
            if (cechaUsr != null && cechaUsr != DBNull.Value)
                dba.ca.RunSQL(string.Format(@"DELETE FROM [ms_ZmianyDlaMobilnego] " +
                    @"WHERE [mz_TypObiektu]=1 AND [mz_Uzytkownik]={0} AND [mz_IdObiektu] " +
                    @"NOT IN (SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha={1})",
                    dba.userIdentId, (int)cechaUsr), dba.podmiot);

            // COUNT returns an int in SQL Server, so the scalar can be cast directly. The count
            // covers all remaining type-1 entries of the user, whatever their mz_RodzajZmiany.
            return (int)this.dba.ca.RunSqlQueryScalar(
                @"SELECT COUNT (mz_Id) FROM [ms_ZmianyDlaMobilnego] WHERE [mz_TypObiektu]=1 AND [mz_Uzytkownik]=" + dba.userIdentId,
                                                       this.dba.podmiot);
        }

        /// <summary>
        /// Zwraca kontrahenta do aktualizacji, gdy zostanie przekazany parametr null pobrany zostanie 1 kontrahent.
        /// </summary>
        /// <param name="idKh">Identyfikator kontrahenta.</param>
        public KontrahentSyncInfo ZwrocKontrahentaDoAktualizacji(int? idKh)
        {
            // Selects one unfetched type-1 entry of this user. When idKh has a value, the {1} slot
            // adds a filter on mz_IdObiektu; otherwise it is empty and any unfetched entry
            // qualifies. There is no ORDER BY, so which entry TOP 1 returns is not fixed.
            string query =
                string.Format(@"SELECT TOP 1 mz_Id AS Id, mz_IdObiektu AS IdKh, mz_NrZmiany AS NrZmiany, " +
                @"mz_RodzajZmiany AS RodzajZmiany FROM [ms_ZmianyDlaMobilnego] " +
                @"WHERE [mz_Pobrany]=0 AND [mz_TypObiektu] =1 AND [mz_Uzytkownik] ={0} {1}",
                dba.userIdentId, idKh.HasValue ? string.Format(@"AND [mz_IdObiektu]={0}", idKh.Value) : string.Empty);

            DataTable tablica = this.dba.ca.RunSqlQuerySingleRow(query, this.dba.podmiot);

            // When no entry is found, the result has id 0, kind nieok and no Kontrahent.
            // UpdateKontrahent reads nieok as "no pending change".
            if (tablica == null || tablica.Rows.Count == 0)
                return new KontrahentSyncInfo(0, (int)KontrahentSyncInfo.RodzajZmianyEnum.nieok, null, 0);
            else
            {
                KontrahentSyncInfo wynik = new KontrahentSyncInfo();
                wynik.Id = (int)tablica.Rows[0]["Id"];
                wynik.TypZmiany = (int)tablica.Rows[0]["RodzajZmiany"];
                wynik.NrZmiany = (int)tablica.Rows[0]["NrZmiany"];

                // The entry is marked as fetched before its record is loaded, so a failed load
                // below still stops it being handed out again. Only
                // LiczbaKontrahentowDoAktualizacji resets this flag, and only
                // PotwierdzAktualizacjeKontrahenta deletes the entry.
                dba.ca.RunSQL(@"UPDATE ms_ZmianyDlaMobilnego SET [mz_Pobrany]=1 WHERE [mz_Id]=" + wynik.Id, dba.podmiot);

                int khId = (int)tablica.Rows[0]["IdKh"];

                try
                {
                    // Kind dod loads the full record through ViewKontrahentDetails, and kind usu
                    // carries only the id. For any other kind, wynik.Kontrahent stays as the
                    // parameterless constructor left it.
                    switch ((KontrahentSyncInfo.RodzajZmianyEnum)wynik.TypZmiany)
                    {
                        case KontrahentSyncInfo.RodzajZmianyEnum.dod:
                            wynik.Kontrahent = this.ViewKontrahentDetails(khId);
                            break;
                        case KontrahentSyncInfo.RodzajZmianyEnum.usu:
                            wynik.Kontrahent = new Kontrahent() { id = khId };
                            break;
                    }
                }
                catch (Exception e)
                {
                    // If the load throws (ViewKontrahentDetails does when the row or its type-1
                    // address is missing), the caller still gets the id, with the exception text
                    // in Blad instead of a thrown exception.
                    wynik.Kontrahent = new Kontrahent() { id = khId };
                    wynik.Blad = e.ToString();
                }

                return wynik;
            }
        }

        /// <summary>
        /// Usuwa rekord o podanym ID, jeżeli istnieje.
        /// </summary>
        /// <param name="idZmiany">Identyfikator tabeli zmian mobilnego SUBIEKTa</param>
        /// <param name="nrZmiany">Nr zmiany kontrahenta</param>
        /// <returns>true gdy operacja się powiedzie (true także gdy nie istnieje wpis o podanym ID).</returns>
        public bool PotwierdzAktualizacjeKontrahenta(int idZmiany, int nrZmiany)
        {
            // The delete also matches mz_NrZmiany. A confirmation carrying a different change
            // number deletes nothing and the entry stays queued, yet the method still returns
            // true.
            string query = string.Format(@"DELETE FROM [ms_ZmianyDlaMobilnego]" +
                                         @" WHERE [mz_Id]={0} AND [mz_NrZmiany]={1}", idZmiany, nrZmiany);
            this.dba.ca.RunSQL(query, dba.podmiot);

            return true;
        }

        /// <summary>
        /// Dodaje obiekt Kontrahent do bazy
        /// </summary>
        /// <param name="k">Obiekt Kontrahent zawierający informacje do dodania</param>
        /// <returns>Identyfikator dodanego Kontrahenta</returns>
        public int AddKontrahent(Kontrahent k)
        {
            try
            {
                // Paired with dba.SferaStop in the outer finally, so the stop runs even when the
                // symbol check or the save throws.
                dba.OdpalSfere();

                bool istnieje = false;

                // The duplicate-symbol check uses the collection for the current application. For
                // any other Aplikacja value istnieje stays false and creation is attempted.
                switch (StaleMobilnySubiekt.Aplikacja)
                {
                    case AplikacjaEnum.Handel:
                        istnieje = dba.Kontrahenci.Istnieje(k.Symbol);
                        break;
                    case AplikacjaEnum.Gastronomia:
                        istnieje = dba.KontrahenciManager.Istnieje(k.Symbol);
                        break;
                }
                    

                if (istnieje)
                    throw new Exception("Kontrahent nie został dodany. \nW bazie już istnieje kontrahent o podanym symbolu.");
                else
                {
                    InsERT.Kontrahent noweKh;

                    // Handel creates the object through dba.Kontrahenci.Dodaj with no prefix, and
                    // Gastronomia through KontrahenciManager.DodajKontrahenta. Everything below
                    // sets properties on this one object and saves it once with Zapisz.
                    switch (StaleMobilnySubiekt.Aplikacja)
                    {
                        case AplikacjaEnum.Handel:
                            noweKh = (InsERT.Kontrahent)dba.Kontrahenci.Dodaj((int)KontrahenciPrefiksy.None);
                            break;
                        case AplikacjaEnum.Gastronomia:
                            noweKh = dba.KontrahenciManager.DodajKontrahenta();
                            break;
                        default:
                            noweKh = null;
                            break;
                    }
                   

                    // Stays 0 until the save succeeds. Any failure before that leaves this method
                    // as an exception, not as a 0 return.
                    int id = 0;

                    try
                    {
                        noweKh.Symbol = k.Symbol;
                        noweKh.Nazwa = k.Nazwa;
                        noweKh.NazwaPelna = k.PelnaNazwa;
                        noweKh.Ulica = k.Ulica;
                        noweKh.NrDomu = k.NrDomu;
                        noweKh.NrLokalu = k.NrLokalu;
                        noweKh.Miejscowosc = k.Miejscowosc;
                        noweKh.KodPocztowy = k.KodPocztowy;

                        // A value of -1 on the incoming object marks an empty dictionary field. It
                        // is written as Int32.MinValue cast to InsERT.SlownikEnum, the same
                        // convention used below for Panstwo, rabat, price level, contact kind and
                        // group; ViewKontrahentDetails turns NULLs back into -1.
                        if (k.Wojewodztwo != -1)
                            noweKh.Wojewodztwo = k.Wojewodztwo;
                        else
                            noweKh.Wojewodztwo = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        if (k.Panstwo != -1)
                            noweKh.Panstwo = k.Panstwo;
                        else
                            noweKh.Panstwo = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        // A null phone list adds no phones. Each phone becomes a new element of
                        // noweKh.Telefony, copying name, number and the phone/fax flag.
                        if (k.Telefony != null)
                            for (int i = 0; i < k.Telefony.Count; i++)
                            {
                                var tel = (Obiekty.Telefon)k.Telefony[i];
                                InsERT.KhTelefon telefon = (InsERT.KhTelefon)noweKh.Telefony.Dodaj("");
                                telefon.Nazwa = tel.Nazwa;
                                telefon.Numer = tel.Numer;
                                telefon.Rodzaj = tel.TelefonCzyFaks;

                                // Maps the local TelefonTypEnum value to the InsERT enum member of
                                // the same name. Any other Rodzaj value leaves Typ as Dodaj
                                // created it.
                                switch (tel.Rodzaj)
                                {
                                    case (int)TelefonTypEnum.Prywatny:
                                        telefon.Typ = InsERT.TelefonTypEnum.Prywatny;
                                        break;
                                    case (int)TelefonTypEnum.Sluzbowy:
                                        telefon.Typ = InsERT.TelefonTypEnum.Sluzbowy;
                                        break;
                                    case (int)TelefonTypEnum.Inny:
                                        telefon.Typ = InsERT.TelefonTypEnum.Inny;
                                        break;
                                    default:
                                        break;
                                }

                                telefon.Podstawowy = tel.Domyslny;
                            }

                        // NIP, PESEL and REGON are copied as given, with no checking here.
                        noweKh.NIP = k.NIP;
                        noweKh.WlascicielPesel = k.PESEL;
                        noweKh.REGON = k.REGON;

                        if (k.RabatPrzySprzedazyId != -1)
                            noweKh.RabatPrzySprzedazyId = k.RabatPrzySprzedazyId;
                        else
                            noweKh.RabatPrzySprzedazyId = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        if (k.PoziomCenPrzySprzedazyId != -1)
                            noweKh.PoziomCenPrzySprzedazyId = k.PoziomCenPrzySprzedazyId;
                        else
                            noweKh.PoziomCenPrzySprzedazyId = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        noweKh.Email = k.Email;
                        noweKh.WWW = k.WWW;
                        noweKh.KredytKupiecki = k.KredytKupiecki;
                        noweKh.KredytMaksWartosc = k.KredytMaksWartosc;
                        noweKh.KredytMaksLiczbaDniSpoznienia = k.KredytMaksLiczbaDniSpoznienia;
                        noweKh.Uwagi = k.Uwagi;
                        // The type is always set to Handlowy, whatever the incoming object holds.
                        noweKh.Typ = (int)SubiektEnum.KhRodzaj.Handlowy;

                        // CrmRodzajKontaktu takes the dictionary name, so the incoming rk_Id is
                        // turned into its rk_Nazwa. ViewKontrahentDetails does the reverse through
                        // idRodzajuKontaktu.
                        if (k.RodzajKontaktu != -1)
                            noweKh.CrmRodzajKontaktu = this.nazwaRodzajuKontaktu(k.RodzajKontaktu);
                        else
                            noweKh.CrmRodzajKontaktu = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        // A contact person is added only when both first name and surname are
                        // non-empty, and is marked as primary.
                        if (k.PodstawowyPracownikImie != null && k.PodstawowyPracownikImie.Length != 0 &&
                            k.PodstawowyPracownikNazwisko != null && k.PodstawowyPracownikNazwisko.Length != 0)
                        {
                            KhPracownik pracownik = (KhPracownik)noweKh.Pracownicy.Dodaj("");
                            pracownik.Imie = k.PodstawowyPracownikImie;
                            pracownik.Nazwisko = k.PodstawowyPracownikNazwisko;
                            pracownik.Podstawowy = true;
                        }

                        if (k.Grupa != -1)
                            noweKh.GrupaId = k.Grupa;
                        else
                            noweKh.GrupaId = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        // Features already on the new object are removed before the incoming ones
                        // are added, so k.Cechy is the feature set that gets applied.
                        if (noweKh.Cechy.Liczba > 0)
                            foreach (InsERT.KhCecha cecha in noweKh.Cechy)
                                cecha.Usun();

                        if (k.Cechy != null)
                        {
                            foreach (object cechaKlienta in k.Cechy)
                            {
                                // Each element is unboxed to int. A list holding anything other
                                // than boxed ints throws InvalidCastException here and the record
                                // is not saved.
                                int idCechy = (int)cechaKlienta;
                                noweKh.Cechy.Dodaj(idCechy);
                            }
                        }

                        try
                        {
                            noweKh.Zapisz();
                        }
                        catch (Exception e)
                        {
                            // When Zapisz fails, the TestPolaWlasne resource query runs with
                            // @typObiektu set to the object type number for this record. Each row
                            // it returns names a required custom field that has no default value.
                            DataTable tablica =
                                dba.ca.RunSqlQuery(
                                    libraryForClientAndServer.Resources.TestPolaWlasne.Replace("@typObiektu",
                                        ((int) eTypeBindings.ObiektKontrahent).ToString()),
                                    dba.podmiot);

                            // If any such fields exist, one message listing them replaces the
                            // original exception; otherwise the original exception is thrown
                            // again.
                            if (tablica.Rows.Count > 0)
                            {
                                StringBuilder komunikat =
                                    new StringBuilder(
                                        "Brak wartości domyślnych dla następujących wymaganych pól własnych:" + '\n');

                                // Field names are joined with ", " and the list ends with a
                                // period; for rows A, B and C the message ends "A, B, C.".
                                for (int i = 0; i < tablica.Rows.Count; i++)
                                {
                                    komunikat.Append(tablica.Rows[i][0].ToString());
                                    if (i + 1 < tablica.Rows.Count)
                                        komunikat.Append(", ");
                                    else
                                        komunikat.Append(".");
                                }
                                throw new Exception(komunikat.ToString());
                            }
                            else
                                throw e;
                        }

                        // The document credit limits are written with plain SQL after Zapisz,
                        // because they need the identifier assigned by the save. They go as
                        // parameters, so a decimal comma of the server's culture never reaches the SQL.
                        dba.ca.RunSQL("UPDATE kh__Kontrahent SET kh_MaxDokKred = @maxDokKred, kh_MaxWartDokKred = @maxWartDokKred WHERE kh_Id = @id", dba.podmiot,
                            new SqlParameter("@maxDokKred", k.KredytMaksLiczbaDokumentow), new SqlParameter("@maxWartDokKred", k.KredytMaksWartoscDokumentu),
                            new SqlParameter("@id", noweKh.Identyfikator));

                        // The identifier assigned by the save is the return value.
                        id = (int)noweKh.Identyfikator;

                        try
                        {
                            // Deletes this user's type-1, kind-0 queue entry for the new id.
                            // Errors are swallowed so that a failed queue cleanup does not turn an
                            // already saved record into a failed add.
                            string query = string.Format(@"DELETE FROM [ms_ZmianyDlaMobilnego] WHERE " +
                                                         @"[mz_TypObiektu]=1 AND [mz_RodzajZmiany]=0 " +
                                                         @"AND [mz_IdObiektu]={0} AND [mz_Uzytkownik]={1}",
                                                         noweKh.Identyfikator, dba.userIdentId);
                            dba.ca.RunSQL(query, dba.podmiot);
                        }
                        catch
                        { }
                    }
                    finally
                    {
                        // Zamknij runs whether the save succeeded or not, and always before the
                        // outer SferaStop.
                        noweKh.Zamknij();
                    }

                    return id;
                }
            }
            finally
            {
                dba.SferaStop();
            }
        }

        /// <summary>
        /// Looks up the rk_Nazwa for an rk_Id. If the scalar result is null, the string cast passes
        /// it through as null.
        /// </summary>
        private string nazwaRodzajuKontaktu(int id)
        {
            StringBuilder queryBuilder = new StringBuilder("SELECT rk_Nazwa FROM sl_RodzajKontaktu WHERE rk_Id = ");
            queryBuilder.Append(id);

            return (string)dba.ca.RunSqlQueryScalar(queryBuilder.ToString(), dba.podmiot);
        }

        /// <summary>
        /// Aktualizuje wszystkie istotne informacje o obiekcie Kontrahent na podstawie identyfikatora
        /// </summary>
        /// <param name="k">Obiekt Kontrahent zawierający informacje do aktualizacji</param>
        public void UpdateKontrahent(Kontrahent k, int nrZmiany)
        {
            try
            {
                dba.OdpalSfere();

                // The record is located by symbol, not by k.id, so k.Symbol must match an existing
                // record.
                bool exists = false;

                switch (StaleMobilnySubiekt.Aplikacja)
                {
                    case AplikacjaEnum.Handel:
                        exists = dba.Kontrahenci.Istnieje(k.Symbol);
                        break;
                    case AplikacjaEnum.Gastronomia:
                        exists = dba.KontrahenciManager.Istnieje(k.Symbol);
                        break;
                }
                    
                if (exists)
                {
                    // Besides returning the pending entry for k.id, this call marks it as fetched
                    // (mz_Pobrany=1). For a dod entry it also loads the full record.
                    var oczekujacaZmiana = ZwrocKontrahentaDoAktualizacji(k.id);

                    // A pending entry with a change number other than nrZmiany means the server
                    // side changed since the client's copy, so the update is refused. For example,
                    // pending 5 and client 4 throws; no pending entry gives nieok and the update
                    // goes ahead.
                    if (oczekujacaZmiana.TypZmiany != (int)KontrahentSyncInfo.RodzajZmianyEnum.nieok && oczekujacaZmiana.NrZmiany != nrZmiany)
                    {
                        throw new Exception("Dane nie zostały uaktualnione. Na serwerze znajdują się nowsze dane kontrahenta. Spróbuj zsynchronizować zmiany ponownie.");
                    }


                    InsERT.Kontrahent khnt = null;

                    // The object is loaded by symbol, so assigning Symbol below writes back the
                    // same value.
                    switch (StaleMobilnySubiekt.Aplikacja)
                    {
                        case AplikacjaEnum.Handel:
                            khnt = (InsERT.Kontrahent)dba.Kontrahenci.Wczytaj(k.Symbol);
                            break;
                        case AplikacjaEnum.Gastronomia:
                            khnt = (InsERT.Kontrahent)dba.KontrahenciManager.Wczytaj(k.Symbol);
                            break;
                    }

                    try
                    {

                        khnt.Symbol = k.Symbol;
                        khnt.Nazwa = k.Nazwa;
                        khnt.NazwaPelna = k.PelnaNazwa;
                        khnt.Ulica = k.Ulica;
                        khnt.NrDomu = k.NrDomu;
                        khnt.NrLokalu = k.NrLokalu;
                        khnt.Miejscowosc = k.Miejscowosc;
                        khnt.KodPocztowy = k.KodPocztowy;

                        if (k.Wojewodztwo != -1)
                            khnt.Wojewodztwo = k.Wojewodztwo;
                        else
                            khnt.Wojewodztwo = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        if (k.Panstwo != -1)
                            khnt.Panstwo = k.Panstwo;
                        else
                            khnt.Panstwo = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        // The count is read once, then element 1 is removed that many times, so
                        // each pass deletes whichever phone is first at that moment. Each COM
                        // reference is released as soon as its phone is removed.
                        int ile = khnt.Telefony.Liczba;
                        for (int i = 0; i < ile; i++)
                        {
                            KhTelefon tel = (KhTelefon)khnt.Telefony.get_Element(1);
                            tel.Usun();
                            if (System.Runtime.InteropServices.Marshal.IsComObject(tel))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(tel);
                        }

                        // Phones are rebuilt from the incoming list with the same mapping as
                        // AddKontrahent. A null list leaves the record with no phones.
                        if (k.Telefony != null)
                            for (int i = 0; i < k.Telefony.Count; i++)
                            {
                                var tel = (Obiekty.Telefon)k.Telefony[i];
                                InsERT.KhTelefon telefon = (InsERT.KhTelefon)khnt.Telefony.Dodaj("");
                                telefon.Nazwa = tel.Nazwa;
                                telefon.Numer = tel.Numer;
                                telefon.Rodzaj = tel.TelefonCzyFaks;

                                switch (tel.Rodzaj)
                                {
                                    case (int)TelefonTypEnum.Prywatny:
                                        telefon.Typ = InsERT.TelefonTypEnum.Prywatny;
                                        break;
                                    case (int)TelefonTypEnum.Sluzbowy:
                                        telefon.Typ = InsERT.TelefonTypEnum.Sluzbowy;
                                        break;
                                    case (int)TelefonTypEnum.Inny:
                                        telefon.Typ = InsERT.TelefonTypEnum.Inny;
                                        break;
                                    default:
                                        break;
                                }

                                telefon.Podstawowy = tel.Domyslny;
                                if (System.Runtime.InteropServices.Marshal.IsComObject(telefon))
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(telefon);
                            }

                        // Unlike AddKontrahent, this method does not write REGON, rabat, price
                        // level, credit fields, group or features, so those keep their stored
                        // values.
                        khnt.NIP = k.NIP;
                        khnt.WlascicielPesel = k.PESEL;
                        khnt.WWW = k.WWW;
                        khnt.Email = k.Email;

                        // A new contact person is added only when NowyPracownik is set and both
                        // names are non-empty. Existing persons are never removed here.
                        if (k.NowyPracownik && !string.IsNullOrEmpty(k.PodstawowyPracownikImie) && !string.IsNullOrEmpty(k.PodstawowyPracownikNazwisko))
                        {
                            KhPracownik pracownik = (KhPracownik)khnt.Pracownicy.Dodaj("");
                            pracownik.Imie = k.PodstawowyPracownikImie;
                            pracownik.Nazwisko = k.PodstawowyPracownikNazwisko;
                            pracownik.Podstawowy = true;
                            if (System.Runtime.InteropServices.Marshal.IsComObject(pracownik))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(pracownik);
                        }

                        // Same id-to-name conversion as in AddKontrahent, with -1 written as
                        // Int32.MinValue.
                        if (k.RodzajKontaktu != -1)
                            khnt.CrmRodzajKontaktu = this.nazwaRodzajuKontaktu(k.RodzajKontaktu);
                        else
                            khnt.CrmRodzajKontaktu = unchecked((InsERT.SlownikEnum)Int32.MinValue);

                        khnt.Uwagi = k.Uwagi;

                        try
                        {
                            khnt.Zapisz();
                        }
                        catch (Exception e)
                        {
                            // Same custom-field diagnostic as in AddKontrahent: required fields
                            // without defaults are reported together, otherwise the save exception
                            // is thrown again.
                            DataTable tablica =
                                dba.ca.RunSqlQuery(
                                    libraryForClientAndServer.Resources.TestPolaWlasne.Replace("@typObiektu",
                                        ((int) eTypeBindings.ObiektKontrahent).ToString()),
                                    dba.podmiot);

                            if (tablica.Rows.Count > 0)
                            {
                                StringBuilder komunikat =
                                    new StringBuilder(
                                        "Brak wartości domyślnych dla następujących wymaganych pól własnych:" + '\n');

                                for (int i = 0; i < tablica.Rows.Count; i++)
                                {
                                    komunikat.Append(tablica.Rows[i][0].ToString());
                                    if (i + 1 < tablica.Rows.Count)
                                        komunikat.Append(", ");
                                    else
                                        komunikat.Append(".");
                                }
                                throw new Exception(komunikat.ToString());
                            }
                            else
                                throw e;
                        }

                        try
                        {

                            // After a successful save, deletes this user's kind-0 entry for the
                            // record; failures are ignored, as in AddKontrahent.
                            string query =
                                string.Format(@"DELETE FROM [ms_ZmianyDlaMobilnego] WHERE [mz_TypObiektu]=1 " +
                                              @"AND [mz_RodzajZmiany]=0 AND [mz_IdObiektu]={0} AND [mz_Uzytkownik]={1}",
                                              khnt.Identyfikator, dba.userIdentId);
                            dba.ca.RunSQL(query, dba.podmiot);
                        }
                        catch
                        {
                        }
                    }
                    finally
                    {
                        // Zamknij runs before the outer SferaStop, whether the save succeeded or
                        // not.
                        khnt.Zamknij();
                    }
                }
                else
                    throw new Exception("Kontrahent o danym symbolu nie istnieje");
            }
            finally
            {
                // Pairs with OdpalSfere; it runs even when the symbol is not found and the method
                // throws.
                dba.SferaStop();

            }
        }

        /// <summary>
        /// Builds a full Kontrahent from several queries run in turn on one connection and one
        /// command object from AcquireConnectionAndCommand. Each reader is closed before the
        /// command is reused, because an open reader blocks further commands on the same
        /// connection. The finally block releases both however the method exits.
        /// </summary>
        public Kontrahent ViewKontrahentDetails(int id)
        {
            Kontrahent k = new Kontrahent();
            SqlConnection polaczenie = null;
            SqlCommand komenda = null;
            SqlDataReader czytnik = null;
            try
            {
                dba.ca.AcquireConnectionAndCommand(dba.podmiot, out polaczenie, out komenda);

                //sprawdzenie czy instalacja posiada pole MaxWartSp

                komenda.CommandText = "IF ((select COUNT(*) from INFORMATION_SCHEMA.COLUMNS " +
                    "WHERE TABLE_NAME='kh__Kontrahent' AND COLUMN_NAME='kh_MaxWartSp')=1) SELECT 1 ELSE SELECT 0";

                string nazwaPolaMWSp = "";
                // kh_MaxWartSp does not exist in every database, so the main query selects either
                // that column or the literal 0. Either way, column 29 is present in the result.
                if ((int)komenda.ExecuteScalar() == 1)
                    nazwaPolaMWSp = "kh__Kontrahent.kh_MaxWartSp";
                else
                    nazwaPolaMWSp = "0";

                // Columns are read by index 0 to 30 below, so their order here must not change.
                // The filter on adr_TypAdresu = 1 sits in the WHERE of an outer join, so a record
                // without a type-1 address returns no row.
                komenda.CommandText = string.Format("SELECT "
                    + "kh__Kontrahent.kh_Id, "
                    + "kh__Kontrahent.kh_Symbol, "
                    + "adr__Ewid.adr_Nazwa, "
                    + "adr__Ewid.adr_NazwaPelna, "
                    + "adr__Ewid.adr_Ulica, "
                    + "adr__Ewid.adr_NrDomu, "
                    + "adr__Ewid.adr_NrLokalu, "
                    + "adr__Ewid.adr_Miejscowosc, "
                    + "adr__Ewid.adr_Kod, "
                    + "adr__Ewid.adr_IdWojewodztwo, "
                    + "adr__Ewid.adr_IdPanstwo, "
                    + "adr__Ewid.adr_NIP, "
                    + "kh__Kontrahent.kh_REGON, "
                    + "kh__Kontrahent.kh_IdRabat, "
                    + "kh__Kontrahent.kh_Cena, "
                    + "kh__Kontrahent.kh_WWW, "
                    + "kh__Kontrahent.kh_EMail, "
                    + "kh__Kontrahent.kh_PlatOdroczone, "
                    + "kh__Kontrahent.kh_MaxDokKred, "
                    + "kh__Kontrahent.kh_MaxWartDokKred, "
                    + "kh__Kontrahent.kh_MaxWartKred, "
                    + "kh__Kontrahent.kh_MaxDniSp, "
                    + "kh__Kontrahent.kh_Uwagi, "
                    + "kh__Kontrahent.kh_PrefKontakt, "
                    + "kh__Kontrahent.kh_IdGrupa, "
                    + "adr__Ewid.adr_Id, "
                    + "kh__Kontrahent.kh_Zablokowany, "
                    + "kh__Kontrahent.kh_ProcGotowka, "
                    + "case IsNull(kh__Kontrahent.kh_IdFormaP,0) when 0 then 0 else (select fp_Termin from sl_FormaPlatnosci where fp_Id=kh__Kontrahent.kh_IdFormaP) end as Termin, "
                    + "{0}, "
                    + "kh_PESEL FROM kh__Kontrahent " +
                    "LEFT OUTER JOIN adr__Ewid ON kh__Kontrahent.kh_Id = " +
                    "adr__Ewid.adr_IdObiektu WHERE (kh__Kontrahent.kh_Id = {1}) " +
                    "AND (adr__Ewid.adr_TypAdresu = 1)", nazwaPolaMWSp, id);
                czytnik = komenda.ExecuteReader(CommandBehavior.SingleRow);

                // No row (missing id, or no type-1 address) throws. ZwrocKontrahentaDoAktualizacji
                // catches this and stores the text in Blad.
                if (!czytnik.HasRows)
                    throw new Exception("Kontrahent nie istnieje w bazie danych.");

                czytnik.Read();

                // Columns read with a plain cast must be non-NULL. Only columns 9, 10, 13, 14, 23,
                // 24, 29 and 30 are tested for DBNull and mapped to -1, 0 or an empty string.
                k.id = (int)czytnik[0];
                k.Symbol = (string)czytnik[1];
                k.Nazwa = (string)czytnik[2];
                k.PelnaNazwa = (string)czytnik[3];
                k.Ulica = (string)czytnik[4];
                k.NrDomu = (string)czytnik[5];
                k.NrLokalu = (string)czytnik[6];
                k.Miejscowosc = (string)czytnik[7];
                k.KodPocztowy = (string)czytnik[8];

                // NULL becomes -1, the "empty" marker that AddKontrahent and UpdateKontrahent turn
                // into Int32.MinValue when writing.
                if (czytnik.IsDBNull(9))
                    k.Wojewodztwo = -1;
                else
                    k.Wojewodztwo = (int)czytnik[9];

                if (czytnik.IsDBNull(10))
                    k.Panstwo = -1;
                else
                    k.Panstwo = (int)czytnik[10];

                k.NIP = (string)czytnik[11];
                k.REGON = (string)czytnik[12];

                if (czytnik.IsDBNull(13))
                    k.RabatPrzySprzedazyId = -1;
                else
                    k.RabatPrzySprzedazyId = (int)czytnik[13];

                if (czytnik.IsDBNull(14))
                    k.PoziomCenPrzySprzedazyId = -1;
                else
                    k.PoziomCenPrzySprzedazyId = (int)czytnik[14];

                k.WWW = (string)czytnik[15];
                k.Email = (string)czytnik[16];
                k.KredytKupiecki = (bool)czytnik[17];
                k.KredytMaksLiczbaDokumentow = (int)czytnik[18];
                k.KredytMaksWartoscDokumentu = (decimal)czytnik[19];
                k.KredytMaksWartosc = (decimal)czytnik[20];
                k.KredytMaksLiczbaDniSpoznienia = (int)czytnik[21];
                k.Uwagi = (string)czytnik[22];

                // kh_PrefKontakt holds a contact-kind name, which is converted back to its rk_Id.
                // The result is -1 when the name is empty or not found in sl_RodzajKontaktu.
                if (czytnik.IsDBNull(23))
                    k.RodzajKontaktu = -1;
                else
                    k.RodzajKontaktu = this.idRodzajuKontaktu((string)czytnik[23]);

                if (czytnik.IsDBNull(24))
                    k.Grupa = -1;
                else
                    k.Grupa = (int)czytnik[24];

                // Phones are stored per address, so this adr_Id, not the kh_Id, is used to find
                // them below.
                int adresID = (int)czytnik[25];
                k.Zablokowany = (bool)czytnik[26];
                k.ProcentGotowka = (decimal)czytnik[27];
                k.Termin = (int)czytnik[28];
                // Goes through ToString and decimal.Parse because column 29 is a decimal when the
                // column exists and an int literal 0 otherwise. The parse uses the current
                // culture.
                k.KredytMaksWartoscSpoznionegoKredytu = czytnik[29] == DBNull.Value ? 0m : decimal.Parse(czytnik[29].ToString());
                k.PESEL = czytnik.IsDBNull(30) == false ? (string)czytnik[30] : string.Empty;

                // Closed before the command is reused for phones.
                czytnik.Close();
                czytnik.Dispose();

                //pobranie telefonów kontrahenta
                StringBuilder phoneQueryBuilder = new StringBuilder(
                    "SELECT tel_Faks, tel_Rodzaj, tel_Nazwa, tel_Numer, tel_Podstawowy FROM tel__Ewid WHERE (tel_IdAdresu = ");
                phoneQueryBuilder.Append(adresID);
                phoneQueryBuilder.Append(')');

                komenda.CommandText = phoneQueryBuilder.ToString();
                czytnik = komenda.ExecuteReader(CommandBehavior.SingleResult);

                k.Telefony = new ArrayList();

                while (czytnik.Read())
                {
                    var tel = new Obiekty.Telefon();
                    tel.TelefonCzyFaks = (bool)czytnik[0];
                    // tel_Rodzaj is read as int and narrowed to byte.
                    tel.Rodzaj = (byte)(int)czytnik[1];
                    tel.Nazwa = (string)czytnik[2];
                    tel.Numer = (string)czytnik[3];
                    tel.Domyslny = (bool)czytnik[4];

                    k.Telefony.Add(tel);
                }

                czytnik.Close();
                czytnik.Dispose();

                //pobranie kredytów księgowych (suma należności, zobowiązań oraz zapłat)
                StringBuilder queryBuilder = new StringBuilder("SELECT (SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ = ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciArchiwalne);
                queryBuilder.Append(") AND (nzf_Wartosc <> 0) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(")) AS SumaNaleznosci, (SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ = ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.ZobowiazaniaArchiwalne);
                queryBuilder.Append(") AND (nzf_Wartosc <> 0) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(")) AS SumaZobowiazan, ");
                queryBuilder.Append("(SELECT SUM(nzf_Wartosc-nzf_Splata) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ = ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.Zaplata);
                queryBuilder.Append(") AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(") OR (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ IN (");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.Naleznosci);
                queryBuilder.Append(", ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciVAT);
                queryBuilder.Append(")) AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(") AND (nzf_Zaliczka = 1)) AS SplatyNaleznosci, ");

                queryBuilder.Append("(SELECT SUM(nzf_Wartosc-nzf_Splata) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ = ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.Rozchod);
                queryBuilder.Append(") AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(") OR (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ IN (");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.Zobowiazania);
                queryBuilder.Append(", ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.ZobowiazaniaVAT);
                queryBuilder.Append(")) AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
                queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
                queryBuilder.Append(") AND (nzf_Zaliczka = 1)) AS SplatyZobowiazan");

                komenda.CommandText = queryBuilder.ToString();
                czytnik = komenda.ExecuteReader();
                czytnik.Read();

                // SUM over no rows yields NULL, which becomes 0 here.
                k.SumaNaleznosci = czytnik[0] == DBNull.Value ? 0.0m : (decimal)czytnik[0];
                k.SumaZobowiazan = czytnik[1] == DBNull.Value ? 0.0m : (decimal)czytnik[1];
                k.SplatyNaleznosci = czytnik[2] == DBNull.Value ? 0.0m : (decimal)czytnik[2];
                k.SplatyZobowiazan = czytnik[3] == DBNull.Value ? 0.0m : (decimal)czytnik[3];

                czytnik.Close();
                czytnik.Dispose();

                //pobranie liczby kredytowanych dokumentów
                queryBuilder = new StringBuilder("SELECT COUNT(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") AND (nzf_Typ = ");
                queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciArchiwalne);
                queryBuilder.Append(") AND (nzf_Wartosc <> 0)");

                komenda.CommandText = queryBuilder.ToString();
                k.LiczbaKredytowanychDokumentow = (int)komenda.ExecuteScalar();

                czytnik.Close();
                czytnik.Dispose();

                //pobranie cech kontrahenta
                queryBuilder = new StringBuilder("SELECT ck_IdCecha FROM kh_CechaKh WHERE (ck_IdKhnt = ");
                queryBuilder.Append(id);
                queryBuilder.Append(')');

                komenda.CommandText = queryBuilder.ToString();
                czytnik = komenda.ExecuteReader(CommandBehavior.SingleResult);

                // Feature ids are added exactly as the reader returns them. AddKontrahent later
                // unboxes each one to int.
                k.Cechy = new ArrayList();

                while (czytnik.Read())
                {
                    k.Cechy.Add(czytnik[0]);
                }

                czytnik.Close();
                czytnik.Dispose();

                //pobranie informacji o osobie kontaktowej
                queryBuilder = new StringBuilder("SELECT pk_Imie, pk_Nazwisko FROM kh_Pracownik WHERE (pk_IdKh = ");
                queryBuilder.Append(id);
                queryBuilder.Append(") ORDER BY pk_Podstaw DESC");

                komenda.CommandText = queryBuilder.ToString();
                czytnik = komenda.ExecuteReader(CommandBehavior.SingleRow);

                if (czytnik.Read())
                {
                    k.PodstawowyPracownikImie = (string)czytnik[0];
                    k.PodstawowyPracownikNazwisko = (string)czytnik[1];
                }
            }
            finally
            {
                // Closes whichever reader is still open when an exception interrupts the sequence
                // above.
                if (czytnik != null)
                {
                    if (!czytnik.IsClosed)
                        czytnik.Close();
                    czytnik.Dispose();
                }

                dba.ca.ReleaseConnectionAndCommand(ref polaczenie, ref komenda);
            }

            // The timestamp is always 0 on objects built here.
            k.UpdateTimeStamp = 0;

            return k;
        }

        public PrzeterminowanePlatnosci ZwrocInformacjeOPrzeterminowanychPlatnosciach(int khId)
        {
            // Selects archival receivables whose due date plus the record's kh_MaxDniSp days is
            // earlier than today, with today formatted yyyyMMdd. With kh_MaxDniSp 14, a payment
            // due on day D counts from D+15 onward.
            string query = string.Format(@"SELECT nzf_Wartosc AS Wartosc, nzf_TerminPlatnosci As Termin FROM nz__Finanse WHERE nzf_IdObiektu = {0} AND nzf_Typ = {1} AND nzf_Wartosc <> 0 AND nzf_TypObiektu = {2} AND nzf_TerminPlatnosci+(select kh_MaxDniSp from kh__Kontrahent where kh_Id={0})<'{3:yyyyMMdd}'",
                khId,
                (int)KontoRozrachunkoweTyp.NaleznosciArchiwalne,
                (int)TypObiektuRozrachunkowego.Netto,
                DateTime.Today);
            DataTable tablica = this.dba.ca.RunSqlQuery(query, this.dba.podmiot);

            // With no rows the result is count 0, total 0 and DateTime.MaxValue as the oldest due
            // date.
            DateTime najstarszaPlatnosc = DateTime.MaxValue;
            decimal wartoscPrzeterminowanych = 0;
            foreach (DataRow wiersz in tablica.Rows)
            {
                DateTime termin = (DateTime)wiersz["Termin"];
                decimal wartosc = (decimal)wiersz["Wartosc"];

                // Keeps the earliest due date and adds up the values of all rows.
                if (najstarszaPlatnosc > termin)
                    najstarszaPlatnosc = termin;

                wartoscPrzeterminowanych += wartosc;
            }

            return new PrzeterminowanePlatnosci(tablica.Rows.Count, wartoscPrzeterminowanych, najstarszaPlatnosc);
        }

        /// <summary>
        /// Runs the same four sums as ViewKontrahentDetails plus the credited-document count. It
        /// returns them as five rows of one decimal column, in this order: receivables,
        /// liabilities, receivable remainders, liability remainders, count. Callers must read them
        /// by row position.
        /// </summary>
        public DataTable SumyZobowiazanINaleznosci(int khId)
        {
            StringBuilder queryBuilder = new StringBuilder("SELECT (SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ = ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciArchiwalne);
            queryBuilder.Append(") AND (nzf_Wartosc <> 0) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(")) AS SumaNaleznosci, (SELECT SUM(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ = ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.ZobowiazaniaArchiwalne);
            queryBuilder.Append(") AND (nzf_Wartosc <> 0) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(")) AS SumaZobowiazan, ");
            queryBuilder.Append("(SELECT SUM(nzf_Wartosc-nzf_Splata) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ = ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.Zaplata);
            queryBuilder.Append(") AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(") OR (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ IN (");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.Naleznosci);
            queryBuilder.Append(", ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciVAT);
            queryBuilder.Append(")) AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(") AND (nzf_Zaliczka = 1)) AS SplatyNaleznosci, ");

            queryBuilder.Append("(SELECT SUM(nzf_Wartosc-nzf_Splata) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ = ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.Rozchod);
            queryBuilder.Append(") AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(") OR (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ IN (");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.Zobowiazania);
            queryBuilder.Append(", ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.ZobowiazaniaVAT);
            queryBuilder.Append(")) AND (nzf_Wartosc <> nzf_Splata) AND (nzf_TypObiektu = ");
            queryBuilder.Append((int)TypObiektuRozrachunkowego.Netto);
            queryBuilder.Append(") AND (nzf_Zaliczka = 1)) AS SplatyZobowiazan");

            DataTable tablica = this.dba.ca.RunSqlQuerySingleRow(queryBuilder.ToString(), this.dba.podmiot);

            DataTable wynik = new DataTable();
            wynik.Columns.Add("values", typeof(decimal));

            // A NULL sum is stored as 0 in the decimal column.
            wynik.Rows.Add(new object[] { tablica.Rows[0][0] == DBNull.Value ? 0 : tablica.Rows[0][0] });
            wynik.Rows.Add(new object[] { tablica.Rows[0][1] == DBNull.Value ? 0 : tablica.Rows[0][1] });
            wynik.Rows.Add(new object[] { tablica.Rows[0][2] == DBNull.Value ? 0 : tablica.Rows[0][2] });
            wynik.Rows.Add(new object[] { tablica.Rows[0][3] == DBNull.Value ? 0 : tablica.Rows[0][3] });

            queryBuilder = new StringBuilder("SELECT COUNT(nzf_Wartosc) FROM nz__Finanse WHERE (nzf_IdObiektu = ");
            queryBuilder.Append(khId);
            queryBuilder.Append(") AND (nzf_Typ = ");
            queryBuilder.Append((int)KontoRozrachunkoweTyp.NaleznosciArchiwalne);
            queryBuilder.Append(") AND (nzf_Wartosc <> 0)");

            int ileKredytow = (int)dba.ca.RunSqlQueryScalar(queryBuilder.ToString(), this.dba.podmiot);

            // The count is converted to decimal so it fits the table's single decimal column.
            wynik.Rows.Add(new object[] { (decimal)ileKredytow });

            return wynik;
        }

        /// <summary>
        /// Zwraca listę identyfikatorów kontrahentów spełniających określone kryteria.
        /// </summary>
        /// <param name="SymbolNazwaPelnaNazwa">Symbol Nazwa lub Nazwa pełna kontrahenta.</param>
        /// <param name="Ulica">Nazwa ulicy.</param>
        /// <param name="Miejscowosc">Nazwa miejscowości.</param>
        /// <param name="NIP">Wartość pola NIP.</param>
        /// <param name="IdGrupy">Identyfikator grupy.</param>
        public ArrayList FindKontrahent(string SymbolNazwaPelnaNazwa, string Ulica, string Miejscowosc,
                                string NIP, int IdGrupy, int IdCechy, int rozmiarPorcji, int IdCechySerwera, int orderBy)
        {
            // Nested query: Temp0 takes unblocked, non-one-off records. Left-joining their
            // features gives one row per feature (DISTINCT), filtered optionally by feature and
            // group. Temp1 is joined to the type-1 address, limited to kh_Rodzaj 0 or 2 and the
            // text filters. The result is then grouped per record, with Expr1 counting its
            // matching feature rows.
            StringBuilder queryBuilder =
                new StringBuilder("SELECT Symbol, Nazwa, Id FROM (SELECT Temp1.kh_Symbol AS Symbol, " +
                "Temp2.adr_Nazwa AS Nazwa, Temp1.kh_Id AS Id, COUNT(Temp1.ck_IdCecha) AS Expr1 FROM (SELECT DISTINCT Temp0.kh_Id, " +
                "Temp0.kh_Symbol, Temp0.kh_IdGrupa, Temp0.kh_Rodzaj, kh_CechaKh.ck_IdCecha FROM (SELECT kh_Id, kh_Symbol, " +
                "kh_IdGrupa, kh_Rodzaj FROM kh__Kontrahent WHERE kh_Zablokowany=0 AND kh_Jednorazowy = 0) AS Temp0 " +
                "LEFT OUTER JOIN kh_CechaKh ON Temp0.kh_Id = kh_CechaKh.ck_IdKhnt ");

            bool pusty = true;

            //czy trzeba dać dodatkowy nawias
            bool dodatkowyNawias = false;
            // With both features requested, an extra opening parenthesis wraps the OR so a later
            // AND applies to both. For example, IdCechy 3, IdCechySerwera 7 and IdGrupy 2 give
            // WHERE ((ck_IdCecha = 3) OR (ck_IdCecha = 7)) AND (Temp0.kh_IdGrupa = 2).
            if (IdCechy > -1 && IdCechySerwera > -1)
                dodatkowyNawias = true;

            //jeżeli cecha z mobilnego SUBIEKTa
            if (IdCechy > -1)
            {
                if (dodatkowyNawias)
                    queryBuilder.Append("WHERE ((kh_CechaKh.ck_IdCecha = ");
                else
                    queryBuilder.Append("WHERE (kh_CechaKh.ck_IdCecha = ");

                queryBuilder.Append(IdCechy);
                queryBuilder.Append(")");
                pusty = false;
            }

            //jeżeli cecha z serwera
            if (IdCechySerwera > -1)
            {
                // pusty records whether WHERE has been written yet, which decides whether this
                // condition opens the clause or joins it with OR.
                if (pusty)
                {
                    queryBuilder.Append("WHERE (kh_CechaKh.ck_IdCecha = ");
                    queryBuilder.Append(IdCechySerwera);
                    queryBuilder.Append(")");

                    if (dodatkowyNawias)
                        queryBuilder.Append(")");

                    pusty = false;
                }
                else
                {
                    queryBuilder.Append(" OR (kh_CechaKh.ck_IdCecha = ");
                    queryBuilder.Append(IdCechySerwera);
                    queryBuilder.Append(")");

                    if (dodatkowyNawias)
                        queryBuilder.Append(")");
                }
            }

            // A positive group id filters to that group. -1 selects only records with no group (IS
            // NULL). Any value below -1 applies no group filter.
            if (IdGrupy > -1)
            {
                if (pusty)
                {
                    queryBuilder.Append("WHERE (Temp0.kh_IdGrupa = ");
                    queryBuilder.Append(IdGrupy);
                    queryBuilder.Append(")");
                    pusty = false;
                }
                else
                {
                    queryBuilder.Append(" AND (Temp0.kh_IdGrupa = ");
                    queryBuilder.Append(IdGrupy);
                    queryBuilder.Append(")");
                }
            }
            else if (IdGrupy == -1)
            {
                if (pusty)
                {
                    queryBuilder.Append("WHERE (Temp0.kh_IdGrupa IS NULL)");
                }
                else
                {
                    queryBuilder.Append(" AND (Temp0.kh_IdGrupa IS NULL)");
                }
            }

            queryBuilder.Append(
                ") AS Temp1 LEFT OUTER JOIN (SELECT adr_IdObiektu, adr_Nazwa, adr_NazwaPelna, adr_Ulica, "
                + "adr_Miejscowosc, adr_NIP, adr_TypAdresu FROM adr__Ewid) AS Temp2 ON Temp1.kh_Id = Temp2.adr_IdObiektu WHERE "
                + "(Temp2.adr_TypAdresu = 1) AND (Temp1.kh_Rodzaj = 0 OR Temp1.kh_Rodzaj = 2)");

            // Each text filter is a substring LIKE with single quotes doubled. % and _ typed by
            // the user still act as LIKE wildcards.
            if (SymbolNazwaPelnaNazwa != null && SymbolNazwaPelnaNazwa.Length != 0)
            {
                queryBuilder.Append(" AND (Temp1.kh_Symbol LIKE '%");
                queryBuilder.Append(SymbolNazwaPelnaNazwa.Replace("'", "''"));
                queryBuilder.Append("%' OR Temp2.adr_Nazwa LIKE '%");
                queryBuilder.Append(SymbolNazwaPelnaNazwa.Replace("'", "''"));
                queryBuilder.Append("%' OR Temp2.adr_NazwaPelna LIKE '%");
                queryBuilder.Append(SymbolNazwaPelnaNazwa.Replace("'", "''"));
                queryBuilder.Append("%')");
            }

            if (Ulica != null && Ulica.Length != 0)
            {
                queryBuilder.Append(" AND adr_Ulica LIKE '%");
                queryBuilder.Append(Ulica.Replace("'", "''"));
                queryBuilder.Append("%'");
            }

            if (Miejscowosc != null && Miejscowosc.Length != 0)
            {
                queryBuilder.Append(" AND adr_Miejscowosc LIKE '%");
                queryBuilder.Append(Miejscowosc.Replace("'", "''"));
                queryBuilder.Append("%'");
            }

            if (NIP != null && NIP.Length != 0)
            {
                queryBuilder.Append(" AND adr_NIP LIKE '%");
                queryBuilder.Append(NIP.Replace("'", "''"));
                queryBuilder.Append("%'");
            }

            queryBuilder.Append(" GROUP BY Temp1.kh_Symbol, Temp2.adr_Nazwa, Temp1.kh_Id) AS Temp3");

            // Expr1 counts matching feature rows per record, so it must equal the number of
            // requested features. With both 3 and 7 requested, a record having both gives 2 and is
            // kept, while one having only 3 gives 1 and is dropped.
            if (IdCechy > -1 || IdCechySerwera > -1)
            {
                queryBuilder.Append(" WHERE (Expr1 = ");
                queryBuilder.Append((IdCechy > -1 ? 1 : 0) + (IdCechySerwera > -1 ? 1 : 0));
                queryBuilder.Append(")");
            }

            // Any orderBy other than 0 or 1 adds no ORDER BY, so row order, and with it page
            // content, is not fixed.
            if (orderBy == 0)
                queryBuilder.Append(" ORDER BY Symbol, Id");
            else if (orderBy == 1)
                queryBuilder.Append(" ORDER BY Nazwa, Id");

            if (lastFindKontrahent != null)
                lastFindKontrahent.Dispose();

            lastFindKontrahent = dba.ca.RunSqlQuery(queryBuilder.ToString(), dba.podmiot);

            // The page size is saved so that GetMoreKontrahent can cut the same pages.
            lastFindKontrahentRowCount = rozmiarPorcji;

            // Returns [rows, pages] using ceiling division: 250 rows at size 100 give 2 + 1 = 3
            // pages. rozmiarPorcji must be positive; zero throws DivideByZeroException.
            return new ArrayList(2)
            {
                this.lastFindKontrahent.Rows.Count,
                ((this.lastFindKontrahent.Rows.Count / rozmiarPorcji) +
                ((this.lastFindKontrahent.Rows.Count % rozmiarPorcji) > 0 ? 1 : 0))
            };
        }

        public ArrayList FindKontrahentInsTYNKT(string searchedString,
            int rozmiarPorcji, int IdCechaSerwera, int orderBy)
        {

            // The Parametry.GTVersion numbers select between a hand-built query on xkh_Ewid and
            // the stored procedure spxKhEwid_Select_mobilnySubiekt. Both fill lastFindKontrahent
            // for GetMoreKontrahent.
            if (Parametry.GTVersion1 == 1 && 
                (Parametry.GTVersion2 < 2100 || (Parametry.GTVersion2 == 2200 && Parametry.GTVersion3 == 0)))
            {
                // The text is a prefix match on khx_Entry (input followed by %). A null
                // searchedString becomes empty, which matches every entry. DISTINCT removes the
                // repeats that the feature and address joins produce.
                StringBuilder queryBuilder =
                 new StringBuilder(@"SELECT DISTINCT kh__Kontrahent.kh_Symbol AS Symbol, adr__Ewid.adr_Nazwa AS Nazwa, kh__Kontrahent.kh_Id AS Id" +
                 " FROM kh__Kontrahent LEFT OUTER JOIN kh_CechaKh ON kh__Kontrahent.kh_Id = kh_CechaKh.ck_IdKhnt" +
                 " LEFT OUTER JOIN adr__Ewid ON kh__Kontrahent.kh_Id = adr__Ewid.adr_IdObiektu WHERE" +
                 @" (kh__Kontrahent.kh_Zablokowany=0 AND kh__Kontrahent.kh_Jednorazowy = 0 AND kh__Kontrahent.kh_Id IN (SELECT DISTINCT" +
                 @" x1.kh_Id FROM kh__Kontrahent AS x1 INNER JOIN xkh_Ewid AS x3 ON x1.kh_Id = x3.khx_IdSource" +
                 @" WHERE (x3.khx_Entry LIKE '" + (searchedString ?? string.Empty).Replace("'", "''") + @"%'))) AND (adr__Ewid.adr_TypAdresu = 1)" +
                 @" AND (kh__Kontrahent.kh_Rodzaj IN (0, 2))");

                // The feature filter is an AND on the joined kh_CechaKh rows and applies only when
                // IdCechaSerwera is above -1.
                if (IdCechaSerwera > -1)
                {
                    queryBuilder.Append(" AND (kh_CechaKh.ck_IdCecha = ");
                    queryBuilder.Append(IdCechaSerwera);
                    queryBuilder.Append(')');
                }

                if (orderBy == 0)
                    queryBuilder.Append(" ORDER BY Symbol, Id");
                else if (orderBy == 1)
                    queryBuilder.Append(" ORDER BY Nazwa, Id");

                if (lastFindKontrahent != null)
                    lastFindKontrahent.Dispose();

                lastFindKontrahent = dba.ca.RunSqlQuery(queryBuilder.ToString(), dba.podmiot);

                lastFindKontrahentRowCount = rozmiarPorcji;
            }
            else //instalacja bazy aktualna
            {
                // The search text goes as a parameter, up to 100 NVarChar characters, instead of
                // being inserted into the SQL.
                List<SqlParameter> parList = new List<SqlParameter>();

                SqlParameter parametr = new SqlParameter("@search", SqlDbType.NVarChar, 100);
                parametr.Value = searchedString;
                parList.Add(parametr);

                parametr = new SqlParameter("@count", SqlDbType.Int);
                parametr.Value = 10000000;
                parList.Add(parametr);

                parametr = new SqlParameter("@rodzaj", SqlDbType.Int);
                parametr.Value = 5;
                parList.Add(parametr);

                parametr = new SqlParameter("@warand", SqlDbType.Bit);
                parametr.Value = DBNull.Value;
                parList.Add(parametr);

                // IdCechaSerwera is passed unchanged, including -1, whereas the other branch adds
                // a feature filter only above -1.
                parametr = new SqlParameter("@cecha", SqlDbType.Int);
                parametr.Value = IdCechaSerwera;
                parList.Add(parametr);

                if (lastFindKontrahent != null)
                    lastFindKontrahent.Dispose();

                // GetMoreKontrahent reads the first three columns of this result by position and
                // drops a fourth column when the table has exactly four.
                lastFindKontrahent = dba.ca.RunStoredProcedure("spxKhEwid_Select_mobilnySubiekt", parList, dba.podmiot);

                lastFindKontrahentRowCount = rozmiarPorcji;



            }

            // Same [rows, ceiling pages] pair as FindKontrahent, with the same requirement that
            // rozmiarPorcji be positive.
            return new ArrayList(2)
            {
                this.lastFindKontrahent.Rows.Count,
                ((this.lastFindKontrahent.Rows.Count / rozmiarPorcji) +
                ((this.lastFindKontrahent.Rows.Count % rozmiarPorcji) > 0 ? 1 : 0))
            };
        }


        /// <summary>
        /// Zwraca tablicę informacji na podstawie ostatniego wywołania FindKontrahent.
        /// </summary>
        /// <param name="numerPorcji">Numer porcji danych do pobrania (należy pamiętać że porcje numerowane są od 0.</param>
        /// <param name="tylkoId">Zwracane jest tylko Id kontrahenta.</param>
        public DataTable GetMoreKontrahent(int numerPorcji, bool tylkoId)
        {
            // Paging needs a prior search on this instance.
            if (this.lastFindKontrahent == null)
                throw new Exception("Nie można pobrać kolejnej porcji wyników, należy powtórzyć wyszukiwanie.");

            if (tylkoId)
            {
                // With tylkoId set, every Id (column 2) of the whole result is returned in one int
                // column named "aaA", and numerPorcji is ignored.
                DataTable wynik = new DataTable();
                wynik.Columns.Add("aaA", typeof(int));

                foreach (DataRow wiersz in this.lastFindKontrahent.Rows)
                {
                    wynik.Rows.Add(new object[] { wiersz[2] });
                }

                return wynik;
            }
            else
            {
                // Clone copies only the schema. A fourth column, if present, is removed so each
                // row takes exactly the three copied values.
                DataTable wynik = this.lastFindKontrahent.Clone();

                if (wynik.Columns.Count == 4)
                    wynik.Columns.RemoveAt(3);

                // Rows.Add(object[]) builds a new row from the array's values, so the same buffer
                // is refilled for each row.
                object[] row = new object[3];

                // With page size 50, numerPorcji 2 covers rows 100 to 149. The loop also stops at
                // Rows.Count, so the last page may be short, and a page past the end returns an
                // empty table with the schema.
                int start = this.lastFindKontrahentRowCount * numerPorcji;
                int end = start + this.lastFindKontrahentRowCount;

                DataRow originalRow;
                for (int i = start; i < end && i < this.lastFindKontrahent.Rows.Count; i++)
                {
                    originalRow = this.lastFindKontrahent.Rows[i];
                    for (int j = 0; j < 3; j++)
                        row[j] = originalRow[j];

                    wynik.Rows.Add(row);
                }

                return wynik;
            }
        }

        /// <summary>
        /// Returns -1 for a null or empty name, and -1 when the lookup returns null; otherwise it
        /// returns the rk_Id matching the exact name.
        /// </summary>
        private int idRodzajuKontaktu(string nazwa)
        {
            if (nazwa == null || nazwa.Length == 0)
                return -1;

            StringBuilder queryBuilder = new StringBuilder("SELECT rk_Id FROM sl_RodzajKontaktu WHERE rk_Nazwa = '");
            // Doubling single quotes keeps a name such as O'Brien inside the SQL string literal.
            queryBuilder.Append(nazwa.Replace("'", "''"));
            queryBuilder.Append("'");

            object wynik = this.dba.ca.RunSqlQueryScalar(queryBuilder.ToString(), this.dba.podmiot);

            if (wynik == null)
                return -1;

            return (int)wynik;
        }
    }
}
