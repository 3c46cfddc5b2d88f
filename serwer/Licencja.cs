/*
 * Checks and tracks licences for the configured application through the DbManLib COM licence
 * manager over an ADODB connection, with separate paths for SubiektGT and Navireo.
 * RefreshLicenseAndTryRunApp calls OdswiezStatusLicencji, which ORs status bits into the shared
 * stanLicencji and sets MaxLicenseCount, and then throws for the states that must stop the server.
 * UseOneLicense and ReleaseLicense move an in-process counter against that limit under a lock,
 * while isUnusedLicense compares the database's count of active mobile users with it. The limit
 * only has a meaning after a refresh or SprawdzLicencjeGTPodmiotu has assigned it; until then it
 * is 0.
 */
using System;
using System.Runtime.InteropServices;
using DbManLib;
using libraryForClientAndServer;



namespace serwer
{
    public static class Licencja
    {

        /// <summary>
        /// Product id passed to the licence manager for the SubiektGT checks.
        /// </summary>
        private static int idProduktuInGT = 48;
        private static int idProduktuInNavireo = 12;//identyfikator SubiektMobilny w Navireo

        /// <summary>
        /// Sprawdza czy dla podanej bazy istnieje licencja
        /// </summary>
        /// <param name="nazwaBazy"></param>
        /// <returns></returns>
        public static bool SprawdzCzyJestLicencja(String nazwaBazy)
        {
            // For SubiektGT, true means only that GetLicInfo completed without throwing, because
            // the returned info is not inspected; Navireo always passes and any other application
            // fails.
            switch (SerwerWspolneNamespace.StaleMobilnySubiekt.Aplikacja)
            {
                case SerwerWspolneNamespace.AplikacjaEnum.SubiektGT:
                    {
                        ADODB.Connection conn = null;
                        DbManLib.ILicManager scr = null;
                        conn = new ADODB.Connection();
                        scr = new CoLicManagerClass();
                        try
                        {
                            SubiektGTDatabase.ConnectionAPI ConnSubiektGTPublic = new SubiektGTDatabase.ConnectionAPI(true);
                            //otwieram połączenie
                            conn.Open(ConnSubiektGTPublic.ConnectionStringForADODB(), "", "", -1);
                            DbManLib.LicInfo info = new DbManLib.LicInfo();
                            info.lProgID =idProduktuInGT;
                            scr.GetLicInfo(conn, nazwaBazy, ref info);
                            return true;

                        }
                        catch (Exception ex)
                        {
                            org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.LICENCJA_EX, "Sprawdz czy jest licencja: " + nazwaBazy, ex,null);
                            return false;
                        }
                        finally
                        {
                            // The COM licence manager is released and the connection closed
                            // whether the check succeeded or not.
                            if (Marshal.IsComObject(scr))
                                Marshal.ReleaseComObject(scr);
                            if (conn != null)
                                conn.Close();
                        }
                    }

                case SerwerWspolneNamespace.AplikacjaEnum.Navireo:
                    {
                        return true;
                    }
            }
            return false;
        }

        public static bool SprawdzLicencjeGTPodmiotu()
        {
            // Checks the licence of the entity in Global.Parametry.Podmiot, and as a side effect
            // stores its host limit in MaxLicenseCount.
            switch (SerwerWspolneNamespace.StaleMobilnySubiekt.Aplikacja)
            {
                case SerwerWspolneNamespace.AplikacjaEnum.SubiektGT:
                    {
                        ADODB.Connection conn = new ADODB.Connection();
                        DbManLib.ILicManager scr = new CoLicManagerClass();
                        try
                        {
                            SubiektGTDatabase.ConnectionAPI ConnSubiektGTPublic = new SubiektGTDatabase.ConnectionAPI(true);
                            //otwieram połączenie
                            conn.Open(ConnSubiektGTPublic.ConnectionStringForADODB(), "", "", -1);

                            DbManLib.LicInfo info = new DbManLib.LicInfo();
                            info.lProgID =8;//ID Subiekta
                            scr.GetLicInfo(conn, libraryForClientAndServer.Global.Parametry.Podmiot, ref info);

                            MaxLicenseCount = info.lHostLimit;

                            //Pobranie wersji podmiotu z licencji
                            if (info.bstrRightsVer.Length > 0)
                            {
                                // wersja uprawnien w formacie: X.YYY.ZZ,
                                // Sprawdzam czy uprawnienia sa nie starsze niz 1.310.00
                                int wersja;
                                // Rights version "X.YYY.ZZ": character 0 is the major and
                                // characters 2-4 the minor, so "1.305.00" gives 1 and 305 and
                                // fails, while "1.310.00" or "2.000.00" passes.
                                Int32.TryParse(info.bstrRightsVer.Substring(0, 1), out wersja);

                                int poddaWersja;
                                // A part that does not parse leaves 0, which fails the check; a
                                // string shorter than five characters makes Substring throw, and
                                // the catch turns that into false.
                                Int32.TryParse(info.bstrRightsVer.Substring(2, 3), out poddaWersja);

                                if ((wersja < 1) || ((wersja == 1) && (poddaWersja < 310)))
                                    return false;
                            }
                      
                            // An empty rights version skips the check and counts as valid.
                            return true;

                        }
                        catch (Exception ex)
                        {
                            org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.LICENCJA_EX, "Sprawdz czy jest licencja.", ex, null);
                            return false;
                        }
                        finally
                        {
                            // Close is guarded here so that an error while closing cannot escape
                            // the finally block and replace the result.
                            if (conn != null)
                                try
                                {
                                    conn.Close();
                                }
                                catch { }
                        }
                    }
               
                case SerwerWspolneNamespace.AplikacjaEnum.Navireo:
                    {
                        return true;
                    }
            }
            // Reached only for application values other than SubiektGT and Navireo.
            return false;
        }

        /// <summary>
        /// Bit flags: PrawodlowaIZarejestrowana (12) equals Zarejestrowana (4) | Prawidlowa (8),
        /// and OdswiezStatusLicencji combines flags with OR.
        /// </summary>
        public enum StatusLicencjiEnum { Demo = 1, Wygasla = 2, Zarejestrowana = 4, Prawidlowa = 8,
                            PrawodlowaIZarejestrowana = 12, Niezarejestrowana = 16, ZleUprawnienia = 32, Nowa = 64 };

        /// <summary>
        /// This class only ORs bits into it, so bits from an earlier refresh remain; it starts at
        /// 0.
        /// </summary>
        public static StatusLicencjiEnum stanLicencji;//zmienna przechowujaca Status Licencji
        /// <summary>
        /// Host limit from the last licence query; it is 1 when the status is exactly Demo.
        /// </summary>
        public static int MaxLicenseCount; //zmienna przechowujaca wartosc dostepnych licencji

        // sprawdza uprawnienia dostpu do bazy Subiekta albo uprawnienia do bazy Navireo.
        // od wersji mobilnego Subiekta 3.10 licencje dzialaja na podmiot
        // Poniewaz SQL-Server jest bezlicencyjny, uzytkownik moze dowolnie modyfikowac dane we wszystkich dostepnych tabelach
        // Aby sprawdzic czy uzytkownik ma prawo korzystania z bazy mobilnego Subiekta, sprawdzane jest, czy podmot posiada licencje
        // i czy jest to licencja co najmniej mobilnego subiekta, w przeciwnym razie uzytkownik ma dostep non-stop z dowolnego komputera
        // - do kazdej bazy
        // Sposob sprawdzania dostepu do bazy Subiekta i srodowiska Navireo jest znaczaco rozny i musi  byc obsluzony w kazdym wywolaniu metody
        public static void RefreshLicenseAndTryRunApp(string podmiot)
        {
            OdswiezStatusLicencji(podmiot);
            // Switches on the combined value: exactly Demo (1), Zarejestrowana (4) or 12 passes,
            // as does any combination not listed, e.g. Demo|Zarejestrowana = 5, or 0; the single
            // flags Wygasla, Prawidlowa, Nowa and ZleUprawnienia throw.
            switch (Licencja.stanLicencji)
            {
                case StatusLicencjiEnum.Demo:
                case StatusLicencjiEnum.PrawodlowaIZarejestrowana:
                case StatusLicencjiEnum.Zarejestrowana:
                    break;
                case StatusLicencjiEnum.Wygasla:
                    throw new Exception("Wygasła licencja dla podmiotu: " + podmiot);
                case StatusLicencjiEnum.Prawidlowa:
                    throw new Exception("Niepoprawny numer NIP dla podmiotu: " + podmiot);
                case StatusLicencjiEnum.Nowa:
                    throw new Exception("Nie można uruchomić Serwera sprzedaży mobilnej. Należy najpierw skonfigurować Navireo");
                case StatusLicencjiEnum.ZleUprawnienia:
                    throw new Exception("Niepoprawne uprawnienia dla podmiotu: " + podmiot + ". Potrzeba uprawnienia w wersji co najmniej 1.310.00.");
                default:
                    break;
            }
        }

        public static int currentLicenseCount = 0;
        /// <summary>
        /// A private plain object used only as the lock for currentLicenseCount.
        /// </summary>
        private static object concurrencyFlag = new object();

        public static bool UseOneLicense()
        {
            // The database count of active mobile users is read outside the lock, so it may change
            // before the comparison.
            int current = new APIUzytkownikow.UzytkownicyAPI(new SubiektGTDatabase.ConnectionAPI()).getActiveMobile(libraryForClientAndServer.Global.Parametry.Podmiot);
            lock (concurrencyFlag)
            {
                // na wszelki wypadek połączenie dodatkowe
                if (current > MaxLicenseCount)
                    return false;
                // Both checks use >, so with MaxLicenseCount 3 the counter passes at 0, 1, 2 and
                // 3, allowing four successful calls before false is returned.
                if (currentLicenseCount > MaxLicenseCount)
                    return false;

                // Each successful call is balanced by one ReleaseLicense call to give the slot
                // back.
                currentLicenseCount++;
                return true;
            }
        }

        public static void ReleaseLicense()
        {
            lock (concurrencyFlag)
            {
                // Decrements under the same lock as UseOneLicense, with no lower bound.
                currentLicenseCount--;
            }
        }


        /// <summary>
        /// Porządek:
        /// - jeśli użytkownik jest w API potraktuj go jako modyfukacyjnego i zwiększ liczbę wykorzystanych na tą wartość
        /// - jeśli użytkownik nie jest w API traktaj, jako informacyjnego
        /// - PO OBU zmianach sprawdzenie czy liczba wykorzystyanych licencji jest WIĘKSZA LUB RÓWNA maksymalnej dostępnej, jeśli tak użytkownik nie może się zalogwać
        /// </summary>
        /// <returns></returns>
        public static bool isUnusedLicense(bool isModyfication)
        {
            // Modifying users may log in while the active count is at most the limit,
            // informational users only while it is below it; with a limit of 5 and 5 active, the
            // first gets true and the second false.
            if (isModyfication)
            {
                int current = new APIUzytkownikow.UzytkownicyAPI(new SubiektGTDatabase.ConnectionAPI()).getActiveMobile(libraryForClientAndServer.Global.Parametry.Podmiot);
                return current <= MaxLicenseCount;
            }
            
            int current2 = new APIUzytkownikow.UzytkownicyAPI(new SubiektGTDatabase.ConnectionAPI()).getActiveMobile(libraryForClientAndServer.Global.Parametry.Podmiot);
            return (current2 < MaxLicenseCount);
        }

    /// <summary>
    /// Odświeża status licencji dla podanej bazy
    /// </summary>
    private static void OdswiezStatusLicencji(string nazwaBazy)
    {
        // No catch here: a failing COM or database call propagates to RefreshLicenseAndTryRunApp's
        // caller once finally has released the COM object and closed the connection.
        switch (SerwerWspolneNamespace.StaleMobilnySubiekt.Aplikacja)
        {
            case SerwerWspolneNamespace.AplikacjaEnum.SubiektGT:
            {
                ADODB.Connection conn = null;
                DbManLib.ILicManager scr = null;
                conn = new ADODB.Connection();
                scr = new CoLicManagerClass();
                try
                {
                    SubiektGTDatabase.ConnectionAPI ConnSubiektGTPublic = new SubiektGTDatabase.ConnectionAPI();
                    conn.Open(ConnSubiektGTPublic.ConnectionStringForADODB(), "", "", -1);

                    DbManLib.LicInfo info = new DbManLib.LicInfo();
                    // Rights are read for product id 8 here, while the status flags and host limit
                    // below use idProduktuInGT.
                    info.lProgID = 8;//ID Subiekta
                    scr.GetLicInfo(conn, nazwaBazy, ref info);

                    //Pobranie wersji podmiotu z licencji
                    if (info.bstrRightsVer.Length > 0)
                    {
                        // wersja uprawnien w formacie: X.YYY.ZZ,
                        // Sprawdzam czy uprawnienia sa nie starsze niz 1.310.00
                        int wersja;
                        Int32.TryParse(info.bstrRightsVer.Substring(0, 1), out wersja);

                        int poddaWersja;
                        Int32.TryParse(info.bstrRightsVer.Substring(2, 3), out poddaWersja);

                        // Same X.YYY.ZZ rule as SprawdzLicencjeGTPodmiotu; on failure
                        // ZleUprawnienia is added and break leaves the switch, so the other flags
                        // and MaxLicenseCount are not updated.
                        if ((wersja < 1) || ((wersja == 1) && (poddaWersja < 310)))
                        {
                            stanLicencji = (stanLicencji | StatusLicencjiEnum.ZleUprawnienia);
                            break;
                        }
                    }

                    int demo, expired, rejestered, valid;
                    // Each out value is compared with 1 only; expired takes priority and also
                    // leaves the switch early, before the other flags and the limit are read.
                    scr.GetLicInfoExt(conn, nazwaBazy, idProduktuInGT, out demo, out expired, out rejestered, out valid);

                    if (expired == 1)
                    {
                        stanLicencji = (stanLicencji | StatusLicencjiEnum.Wygasla);
                        break;
                    }

                    if (demo == 1)
                        stanLicencji = (stanLicencji | StatusLicencjiEnum.Demo);
                    if (rejestered == 1)
                        stanLicencji = (stanLicencji | StatusLicencjiEnum.Zarejestrowana);
                    if (valid == 1)
                        stanLicencji = (stanLicencji | StatusLicencjiEnum.Prawidlowa);

                    DbManLib.LicInfo info2 = new DbManLib.LicInfo();
                    info2.lProgID = idProduktuInGT;
                    scr.GetLicInfo(conn, nazwaBazy, ref info2);

                    // Equality means no bit besides Demo is set, so Demo combined with
                    // Zarejestrowana still takes the host limit.
                    if (stanLicencji == StatusLicencjiEnum.Demo)
                        MaxLicenseCount = 1;
                    else
                        MaxLicenseCount = info2.lHostLimit;
                }
                finally
                {
                    if (Marshal.IsComObject(scr))
                        Marshal.ReleaseComObject(scr);
                    if (conn != null)
                        conn.Close();
                }
                break;
            }
            case SerwerWspolneNamespace.AplikacjaEnum.Navireo:
            {
                ADODB.Connection conn = new ADODB.Connection();
                DbManLib.ILicManager scr = new CoLicManagerClass();
                try
                {
                    SubiektGTDatabase.ConnectionAPI ConnSubiektGTPublic = new SubiektGTDatabase.ConnectionAPI();
                    //otwieram połączenie
                    conn.Open(ConnSubiektGTPublic.ConnectionStringForADODB(), "", "", -1);
                    // The ERP state maps to Demo, to Nowa, or to the registered and valid bits
                    // together (12); any other state adds nothing.
                    DbManLib.ErpSubjectState value = scr.GetErpState(conn, nazwaBazy);
                    switch (value)
                    {
                        case DbManLib.ErpSubjectState.esDemo:
                            stanLicencji = (stanLicencji | StatusLicencjiEnum.Demo);
                            break;
                        case DbManLib.ErpSubjectState.esNew:
                            stanLicencji = (stanLicencji | StatusLicencjiEnum.Nowa);
                            break;
                        case DbManLib.ErpSubjectState.esRegistered:
                            stanLicencji = (stanLicencji | StatusLicencjiEnum.PrawodlowaIZarejestrowana);
                            break;
                    } 

                    int stateOut;
                    // Asks for the host limit of one product, passing idProduktuInNavireo by ref,
                    // and takes the count from stateOut.
                    scr.GetErpHostLimits(conn, nazwaBazy, 1, ref idProduktuInNavireo, out stateOut);
                        
                    if (stanLicencji == StatusLicencjiEnum.Demo)
                        MaxLicenseCount = 1;
                    else
                        MaxLicenseCount = stateOut;

                }
                finally
                {
                    // The COM object is released, and errors from closing the connection are
                    // swallowed.
                    if (Marshal.IsComObject(scr))
                        Marshal.ReleaseComObject(scr);
                    if (conn != null)
                        try
                        {
                            conn.Close();
                        }
                        catch { }
                }
                break;
            }
        }
    }
    }

}
