/*
 * Hosts the remotely reachable server object that configures, starts and stops the mobile back
 * end, and passes administration calls for users, prices, mail and licences on to static helpers.
 * Start always runs on a separate STA thread, called from either the constructor or Konfiguruj. It
 * adjusts a registry key and loads startup parameters. It may return early after a network
 * membership check. It then calls initializeApplication, which reads and validates the startup
 * file, and initializeApplication2, which fills the user map and launches the listener thread.
 * StanKonfiguracji records the outcome and becomes KONFIGURACJA_OK only after both stages succeed.
 * Zatrzymaj tears the running parts down again, and most other methods pass
 * Global.Parametry.Podmiot to GlobalConnections.users.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;
using Common;
using InsERT;
using libraryForClientAndServer;
using Microsoft.Win32;
using org.fg.sORB;
using serwer;
using SerwerWspolne;
using SerwerWspolneNamespace;
using SubiektGTDatabase;

namespace MobilnySubiektSerwer
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets clients call this object by reference through
	/// remoting. Every method therefore runs in the server process and works on the static state
	/// shared with the listener and mail threads.
	/// </summary>
	public class MobilnySerwer : MarshalByRefObject, IMobilnySubiektSerwer
	{
        //ustawienia domyślne
        private KonfiguracjaEnum StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_BRAK;
        /// <summary>
        /// A static map from a device ID (ID_PDA) to a feature value, shared by all instances.
        /// initializeApplication2 clears and refills it from the user table, and
        /// Uzytkownicy_Modyfikuj overwrites single entries.
        /// </summary>
        public static Hashtable userIdPdaAndCecha = new Hashtable();
        /// <summary>
        /// Static wrapper over runningSerwer. The same object is handed to the listener thread at
        /// start and to SimpleORB.StopSimpleORB in Zatrzymaj, so replacing it while running splits
        /// those two uses.
        /// </summary>
        public static RunningSerwer rs
        {
            get { return runningSerwer; }
            set { runningSerwer = value; }
        }
		/// <summary>
		/// The listener thread started by initializeApplication2. It stays null until the first
		/// successful start, which Zatrzymaj checks before interrupting it.
		/// </summary>
		static Thread nasluchuj = null;
        private static RunningSerwer runningSerwer = new RunningSerwer();
        /// <summary>
        /// Filled only by the constructor's startup thread when Start throws. Konfiguruj reports
        /// its failures by throwing instead, so this keeps the message from the first start.
        /// </summary>
        private String startError = String.Empty;

        /// <summary>
        /// The LinkDemand limits overriding or calling this lifetime hook to callers granted
        /// infrastructure permission, as remoting requires for lease control.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // Null means the lease never expires. 
            return null;
        }

        /// <summary>
        /// Returns the same field as ZwrocBlad. It is an empty string when the constructor's start
        /// threw nothing or when the object was built with uruchom false.
        /// </summary>
        public String ZwrocBladUruchomienia() {
            return startError;
        }
        
        /// <summary>
        /// Marked serializable, with the serialization constructor below, so the exception can be
        /// thrown across a remoting boundary to the client.
        /// </summary>
        [Serializable]
        public class KonfiguracjaSerweraException : Exception
        {
            /// <summary>
            /// The configuration state the failure stands for. It is set by the three-argument
            /// constructor and is left at the enum default by the other two.
            /// </summary>
            private KonfiguracjaEnum konfiguracja;
            public KonfiguracjaEnum Konfiguracja
            {
                get { return konfiguracja; }
                set { konfiguracja = value; }
            }

            public KonfiguracjaSerweraException()
            { }

            public KonfiguracjaSerweraException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }

            /// <summary>
            /// The constructor used by initializeApplication to attach KONFIGURACJA_BRAK or
            /// KONFIGURACJA_ZLA to the message and the cause.
            /// </summary>
            public KonfiguracjaSerweraException(KonfiguracjaEnum stan, string message, Exception innerException)
                : base(message, innerException)
            {
                konfiguracja = stan;
            }
        }  
        #region constructor working methods
        /// <summary>
        /// Konstruktor dla uruchomienia przez wizarda
        /// </summary>
        public MobilnySerwer(bool uruchom)
        {
            // With uruchom false no start is attempted and the state is marked KONFIGURACJA_ZLA
            // right away, so a later Konfiguruj call has to supply the settings.
            if (uruchom)
            {
                // Start runs on its own thread so that the thread can be put into the STA
                // apartment before the COM-based system calls made during startup.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Start();
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorMsg(Logger.Tags.KONTROLER_KLIENT_SERWER, "Błąd przy uruchamianiu programu", e);
                        // Any startup exception is logged and kept as text in startError rather
                        // than rethrown, so the constructor itself succeeds and callers must check
                        // ZwrocBladUruchomienia or ZwrocStanKonfiguracji.
                        startError = e.Message;
                    }
                }
                    );
                // TrySetApartmentState does not throw if the state cannot be set, and the thread
                // then runs in its default apartment.
                thread.TrySetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                // Join blocks the constructor until Start finishes, so the state and startError
                // are final once construction returns.
                thread.Join();
            }
            else
                StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_ZLA;
        }

        /// <summary>
        /// Runs the whole startup in a fixed order: registry settings, then startup parameters,
        /// then the optional membership check, then initializeApplication and
        /// initializeApplication2. If the membership check fails, it returns without an exception
        /// and StanKonfiguracji stays at its previous value.
        /// </summary>
        private void Start()
        {
            #region Crystal-related
            // Registry failures in this block are only logged, so a missing or inaccessible key
            // never stops startup. The finally block closes the key on every path.
            RegistryKey fileKey = null;
            object value;
            try
            {
                fileKey = Registry.CurrentUser.OpenSubKey(@"Software\Seagate Software\Crystal Reports\Export\TextExport", true);
                // A key that does not exist yet is created with all three values, so the else
                // branch only has to repair a key that is already there.
                if (fileKey == null)
                {
                    fileKey = Registry.CurrentUser.CreateSubKey(@"Software\Seagate Software\Crystal Reports\Export\TextExport");
                    fileKey.SetValue("CharPerInch", 18);
                    fileKey.SetValue("UseSysDefaultCPI", 0);
                    fileKey.SetValue("PromptAgain", 0);
                }
                else
                {
                    value = fileKey.GetValue("PromptAgain");
                    // GetValue returns an int for a DWORD value. A value stored with another type
                    // makes the cast throw, which the catch below logs, and the remaining values
                    // of the key are then left untouched.
                    if (value == null || ((int)value) == 1)
                    {
                        fileKey.SetValue("PromptAgain", 0);
                    }
                    value = fileKey.GetValue("UseSysDefaultCPI");
                    // When the system default is in use, both values are rewritten together so
                    // that the fixed 18 takes effect. With UseSysDefaultCPI at 1, this leaves
                    // CharPerInch 18 and UseSysDefaultCPI 0.
                    if (value == null || ((int)value) == 1)
                    {
                        fileKey.SetValue("CharPerInch", 18);
                        fileKey.SetValue("UseSysDefaultCPI", 0);
                    }
                    value = fileKey.GetValue("CharPerInch");
                    if (value == null)
                    {
                        fileKey.SetValue("CharPerInch", 18);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorMsg(Logger.Tags.KONTROLER_KLIENT_SERWER, "Błąd przy konfigurowaniu Crystala", e);
            }
            finally
            {
                if (fileKey != null)
                    fileKey.Close();
            }
            #endregion
            #region Podmiot,user,password
            try
            {
                Global.Parametry.StartParameters();
            }
            catch (Exception e)
            {
                // The cause is wrapped with a prefixed message. In the constructor path only the
                // Message of this wrapper reaches startError.
                throw new Exception("Wystąpił błąd: " + e.Message, e);
            }
            #endregion
            #region check if have to run application
            // The address and domain check below runs only when WersjaDlaInsertu is set; otherwise
            // startup goes straight to initialization.
            if (StaleMobilnySubiekt.WersjaDlaInsertu) {
                TcpClient tc = new TcpClient();
                
                string[] ips = Tools.GetIPs();
                // If no local addresses are found, Start returns quietly, no listener is started
                // and the state is not changed.
                if (ips == null)
                    return;
                bool good = false;
                for (int i = 0; i < ips.Length; i++)
                {
                    // A match with either fixed address ends the search at once and skips the
                    // reverse lookups.
                    if (ips[i].Equals("203.0.113.103") || ips[i].Equals("203.0.113.101")) { good = true; break; }
                }

                if (!good)
                {
                    // Each local address is resolved through a reverse DNS lookup. A lookup that
                    // fails throws out of Start, and the exception is reported like any other
                    // startup error.
                    System.Net.IPHostEntry[] hosts = new System.Net.IPHostEntry[ips.Length];
                    for (int i = 0; i < hosts.Length; i++)
                        hosts[i] = System.Net.Dns.GetHostEntry(ips[i]);

                    string[] arHost = new string[hosts.Length];
                    for (int i = 0; i < arHost.Length; i++)
                    {
                        // Keeps the host name from its first dot onward. For example
                        // "pc1.dept.local" gives ".dept.local", and a name without a dot gives an
                        // empty string that can never match.
                        int dot = hosts[i].HostName.IndexOf(".");
                        arHost[i] = dot < 0 ? String.Empty : hosts[i].HostName.Substring(dot);
                    }
                    for (int i = 0; i < arHost.Length; i++)
                    {
                        if (arHost[i].Equals(".corp-ad.corp.example"))
                        {
                            good = true;
                            break;
                        }
                    }
                }
                // Without a match on either address or domain suffix, Start ends here, so none of
                // the initialization below runs.
                if (!good) {
                    return;
                }
            }
            #endregion
            // The order matters. initializeApplication fills Global.Parametry from the startup
            // file, and initializeApplication2 then uses Podmiot from it.
            initializeApplication(); 
            initializeApplication2();
            // This is reached only when both stages return without throwing, so KONFIGURACJA_OK
            // means the listener thread is running.
            StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_OK;
        }
        #endregion
            #region subiekt initialization


        /// <summary>
        /// Refreshes the licence, starts the mail component, rebuilds userIdPdaAndCecha from the
        /// user list of the current Podmiot and starts the listener thread. Every failure is
        /// rethrown as a plain Exception with a prefixed message.
        /// </summary>
        private void initializeApplication2()
        {
            try
            {
                #region tabela: parametry połączenia kontrahentów wraz z danymi osobowymi
                Tools.checkIfInformationTableExist();
                #endregion
                Licencja.RefreshLicenseAndTryRunApp(Global.Parametry.Podmiot);
                poczta.DokumentyEmail.Initialize();
                DataTable userIdPdaCecha = GlobalConnections.users.listaUzytkownikowPodmiotu(Global.Parametry.Podmiot);
                // The map is static and survives a restart through Konfiguruj, so it is emptied
                // before refilling to drop devices that were removed in between.
                userIdPdaAndCecha.Clear();
                for (int i = 0; i < userIdPdaCecha.Rows.Count; i++)
                {
                    object idPda=userIdPdaCecha.Rows[i]["ID_PDA"];
                    // Rows with a null, DBNull or empty ID_PDA have no device and are skipped. A
                    // second row with the same ID_PDA makes Hashtable.Add throw, which aborts
                    // startup through the catch below.
                    if (idPda!=null && !(idPda is System.DBNull)&& !String.IsNullOrEmpty(idPda.ToString()))
                        userIdPdaAndCecha.Add(userIdPdaCecha.Rows[i]["ID_PDA"], userIdPdaCecha.Rows[i]["um_Cecha"]);
                }
                userIdPdaCecha.Dispose();
                // The listener is a background thread, so it does not keep the process alive. It
                // gets rs as its start argument.
                nasluchuj = new Thread(Watki.Nasluchuj);
                nasluchuj.IsBackground = true;
                nasluchuj.Start(rs);
            }
            catch (Exception exc)
            {
                throw new Exception("Wystąpił błąd podczas uruchamiania aplikacji: " + exc.Message, exc);
            }
        }
      
        /// <summary>
        /// Loads the connection settings from the startup file into Global.Parametry and checks
        /// them. Problems are reported as KonfiguracjaSerweraException: KONFIGURACJA_BRAK when the
        /// file is missing, and KONFIGURACJA_ZLA for any other failure, with StanKonfiguracji set
        /// to match.
        /// </summary>
        private void initializeApplication()
		{
			try
			{
                if (System.IO.File.Exists(StaleMobilnySubiekt.MobilnySubiektStartUpFile))
                {
                    Logger.ErrorMsg(Logger.Tags.KONTROLER_KLIENT_SERWER, "inicjalizowanie aplikacji - istnieje plik startowy", null);

                    if (Tools.sferaExists())
                    {
                        GT gtTmp = null;
                        gtTmp = new GT();
                        gtTmp.Produkt = ProduktEnum.gtaProduktSubiekt;
                        gtTmp.Wczytaj(StaleMobilnySubiekt.MobilnySubiektStartUpFile);
                        Global.Parametry.Autentykacja = gtTmp.Autentykacja;
                        Global.Parametry.SerwerSQL = gtTmp.Serwer;
                        Global.Parametry.LoginSQL = gtTmp.Uzytkownik;
                        // The stored SQL password goes through Tools.decryptRC4 before it is kept
                        // in HasloSQL.
                        Global.Parametry.HasloSQL = Tools.decryptRC4(gtTmp.UzytkownikHaslo);
                        Global.Parametry.Podmiot = gtTmp.Baza;

                        // Reads further values from the same file into Global.Parametry. The check
                        // on the next line depends on it having set EncryptedPwdSQL and Port.
                        Sfera.readAdditionalInformation(StaleMobilnySubiekt.MobilnySubiektStartUpFile, Global.Parametry);

                        // The text "nie ustawione" in EncryptedPwdSQL, or a Port of 0, means a
                        // required value was not read, and startup stops.
                        if (Global.Parametry.EncryptedPwdSQL.CompareTo("nie ustawione") == 0 || Global.Parametry.Port == 0)
                            throw new Exception("Nie udało się wczytać wszystkich niezbędnych danych z pliku konfiguracyjnego.");
                        // Collects one error from the subject check and the port check. If both
                        // fail, the port message replaces the subject message, so only the port
                        // message is thrown.
                        String komunikatBledu = null;

                        try
                        {
                            new ConnectionAPI(true).SprawdzPodmiot();
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorMsg(Logger.Tags.KONTROLER_KLIENT_SERWER, "Błąd przy sprawdzaniu podmiotu", e);
                            komunikatBledu = e.Message;
                        }

                        // A port that is already taken is treated as a configuration error here,
                        // before the listener thread tries to bind it.
                        if (!Tools.isPortFree(Global.Parametry.Port))
                            komunikatBledu = "Ustawienia serwera nie są poprawne. Wybrany port jest zajęty.";

                        if (komunikatBledu !=null)
                            throw new Exception(komunikatBledu);


                        if (!Licencja.SprawdzLicencjeGTPodmiotu())
                            throw new Exception("Niepoprawne uprawnienia dla podmiotu: " + Global.Parametry.Podmiot +". Potrzeba uprawnienia w wersji co najmniej 1." + 310 + ".00.");
                    }
                    else
                    {
                        throw new Exception("Brak systemu handlowego");
                    }
                }
                else
			    {					
                    StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_BRAK;
					// Thrown inside the try, this exception is caught by the first handler below
					// and rethrown unchanged. That keeps it from being turned into a
					// KONFIGURACJA_ZLA error by the general handler.
					throw new KonfiguracjaSerweraException( KonfiguracjaEnum.KONFIGURACJA_BRAK,"Brak konfiguracji serwera.",null);
			    }

			}
            catch (KonfiguracjaSerweraException konExc)
            {
                // Lets the missing-configuration case pass through as it is, so that the general
                // handler below only deals with other failures.
                throw konExc;
            }
			catch (Exception e)
			{
                String komunikat = e.Message;
                // komunikat holds the COM error translated by Sfera, or else e.Message; it goes into the
                // thrown exception. The log gets the full exception.
                if (e is System.Runtime.InteropServices.COMException)
                    komunikat = Sfera.TlumaczCOMException(e as System.Runtime.InteropServices.COMException);
                // The full exception is logged under the SFERA tag before the translated message
                // is wrapped.
                Logger.ErrorMsg(Logger.Tags.SFERA, "4", e);
                
                // Every failure other than a missing file marks the configuration as bad,
                // including COM errors, a busy port and licence problems.
                StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_ZLA;
				throw new KonfiguracjaSerweraException(KonfiguracjaEnum.KONFIGURACJA_ZLA, "Wystąpił błąd podczas uruchamiania serwera: " + komunikat, e);
			}
        }
        #endregion
        #region destructor working methods
        /// <summary>
        /// Stops the remoting broker first, so that no new client calls arrive, then the listener
        /// thread, and finally the mail component. A server that was never started only has the
        /// broker and mail steps applied, because nasluchuj is still null.
        /// </summary>
        public void Zatrzymaj()
        {
            //1. Zatrzymaj simple orb
            SimpleORB.StopSimpleORB(rs);
            //2. zatrzymaj wątek nasłuchujący
            if (nasluchuj != null)
            {
                // Interrupt wakes the listener if it is blocked in a wait or sleep. If it has not
                // ended within StaleSerwer.CzasOczekiwaniaNaZakonczenieWatku, it is aborted and
                // then waited for without a time limit.
                nasluchuj.Interrupt();
                if (!nasluchuj.Join(StaleSerwer.CzasOczekiwaniaNaZakonczenieWatku))
                {
                    nasluchuj.Abort();
                    nasluchuj.Join();
                }
            }
            //3. konczymy z mail watkiem
            poczta.DokumentyEmail.Zakoncz();
        }
        #endregion

        #region ustawienia z klienta
        /// <summary>
		/// Konfiguruje parametry programu i ponownie nawiązuje połączenie z bazą danych
		/// </summary>
		/// <param name="ustawienia">ustawienia programu, <see cref="SerwerWspolneNamespace.Parameters"/></param>
		public void Konfiguruj(SerwerWspolneNamespace.Parameters ustawienia)
		{
            // Only a running server is stopped first; it is no longer OK until Start succeeds again.
            // Setting ApplicationNotStoping back to true afterwards lets the threads that are
            // started again run.
            if (StanKonfiguracji == KonfiguracjaEnum.KONFIGURACJA_OK)
            {
                Zatrzymaj();
                StanKonfiguracji = KonfiguracjaEnum.KONFIGURACJA_ZLA;
                Synchronization.concurrencyFlag.ApplicationNotStoping = true;
            }
            // The trading system check comes after a possible stop, so a server that was running
            // is left stopped with KONFIGURACJA_ZLA when the system is missing.
            if (!Tools.sferaExists())
                throw new Exception("Brak systemu handlowego.");
            
            // The new settings become global before the save and the start. Start itself then
            // calls Global.Parametry.StartParameters on them.
            Global.Parametry = ustawienia;
            Exception ex = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The settings are written to the startup file first, because Start reads the
                    // connection values back from that file in initializeApplication.
                    Sfera.saveToXML(StaleMobilnySubiekt.MobilnySubiektStartUpFile, ustawienia);
                    Start();
                }
                catch (Exception e) {
                    ex = e;
                }
            }
                );
            // A background STA thread, as in the constructor. Join makes Konfiguruj return only
            // after Start has finished or failed.
            thread.IsBackground = true;
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Only the message of the captured exception is passed on in a new plain Exception.
            // The caller therefore receives neither the KonfiguracjaSerweraException type nor its
            // state, and should read ZwrocStanKonfiguracji for that.
            if (ex != null)
                throw new Exception(ex.Message);
        }

        /// <summary>
        /// Zwraca stan konfiguracji serwera
        /// </summary>
        /// <returns>enum Konfiguracja</returns>
        public KonfiguracjaEnum ZwrocStanKonfiguracji()
        {
            // Reflects the last completed start or configuration attempt. It stays
            // KONFIGURACJA_BRAK when Start returned early at the membership check.
            return StanKonfiguracji;
        }
		
		/// <summary>
		/// Zwraca parametry połączenia
		/// </summary>
		/// <returns>Ustawienia - <see cref="SerwerWspolneNamespace.Parameters"/></returns>
        public SerwerWspolneNamespace.Parameters ZwrocParametry()
		{
			// Returns the static parameters, which Konfiguruj and a running
			// Licencje_SprawdzCzyJest may replace at any time.
			return Global.Parametry;
		}
        

        /// <summary>
        /// Returns the same startup error text as ZwrocBladUruchomienia.
        /// </summary>
        public String ZwrocBlad()
        {
            return startError;
        }
        #endregion
        #region sprawdzanie uprawnien
        #endregion
        #region server-user manipulation methods
        /// <summary>
        /// Disconnects a device by its ID. listaIdPda maps the ID to a key into stThreadContexts,
        /// whose entry is an object array with the handler thread at index 1 and its
        /// FGThreadContext at index 2. The socket is closed first, then the handler thread is
        /// aborted. A missing entry in either table gives the same "not connected" error.
        /// </summary>
        public void Odlacz(String idPda)
        {
            if (SimpleORB.listaIdPda.ContainsKey(idPda))
            {
                Object threadIndex = SimpleORB.listaIdPda[idPda];
                if (SimpleORB.stThreadContexts.ContainsKey(threadIndex))
                {
                    try
                    {
                        object[] wpisWatku = (object[])SimpleORB.stThreadContexts[threadIndex];
                        FGThreadContext ftc = (FGThreadContext)wpisWatku[2];
                        // The socket is closed only while still connected, but the thread is
                        // aborted either way. A cast or close failure is rethrown with a prefixed
                        // message.
                        if (ftc.mTcpClient.Connected)
                        {
                            ftc.mTcpClient.Client.Close();
                            ftc.mTcpClient.Close();
                        }

                        ((Thread)wpisWatku[1]).Abort();
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Wystąpił problem przy odłączaniu użytkownika: " + e.Message, e);
                    }
                }
                else
                    throw new Exception("Użytkownik nie jest w tej chwili podłączony.");

            }
            else
                throw new Exception("Użytkownik nie jest w tej chwili podłączony.");
        }
        #endregion
        #region użytkownicy

        /// <summary>
        /// Zwraca listę użytkowników w podmiocie.
        /// </summary>
        /// <returns>DataTable z użytkownikami.</returns>
        public DataTable Uzytkownicy_ZwrocListe()
        {
            // Reads the same user list that initializeApplication2 uses to build
            // userIdPdaAndCecha.
            return GlobalConnections.users.listaUzytkownikowPodmiotu(Global.Parametry.Podmiot);
        }
        /// <summary>
        /// Zwraca ustawienia numeracji dla oddanego ID użytkownika.
        /// </summary>
        /// <param name="userId">ID użytkownika</param>
        /// <returns>ArrayList wybranych numeracji</returns>
        public ArrayList Uzytkownicy_ZwrocUstawieniaNumeracji(int userId)
        {
            return GlobalConnections.users.UstawieniaNumeracji(Global.Parametry.Podmiot, userId);
        }

        public List<String>Uzytkownicy_GetAktywni()
        {
            // Passes the active-user list through from serwer.test.DataBaseProvider without
            // changing it.
            return serwer.test.DataBaseProvider.GetActiveUsers();
        }

        /// <summary>
        /// Aktualizuje ustawienia dla użytkownika.
        /// </summary>
        /// <param name="identyfikator">Identyfikator bazodanowy użytkownika.</param>
        /// <param name="cecha">Cecha z systemu.</param>
        /// <param name="id_pda">Identyfikator urządzenia użytkownika.</param>
        /// <param name="widoczneCenyId">ID widocznych cen.</param>
        /// <param name="numeracja">Numeracje widoczne dla użytkownika.</param>
        public void Uzytkownicy_Modyfikuj(int identyfikator, CechaKontrahenta cecha, String id_pda, ArrayList widoczneCenyId, System.Collections.ArrayList numeracja, bool offlineOk, bool podgladInnychOk, int blokada)
        {
            // The database is updated with the feature name, cecha.Nazwa, while the in-memory map
            // below stores its Id.
            GlobalConnections.users.updateMobileUser(Global.Parametry.Podmiot, identyfikator, cecha.Nazwa, id_pda, widoczneCenyId, numeracja, offlineOk,podgladInnychOk, blokada);
            // The indexer adds the device if it is new or replaces its value, so a connected
            // device sees the change without a restart.
            userIdPdaAndCecha[id_pda] = cecha.Id;
        }

        /// <summary>
        /// Usuwa użytkownika
        /// </summary>
        /// <param name="identyfikator">Identyfikator bazodanowy użytkownika.</param>
        public void Uzytkownicy_Usun(int identyfikator)
        {
            // Only the database row is removed. The device's entry in userIdPdaAndCecha stays
            // until the map is rebuilt at the next start.
            GlobalConnections.users.removeMobileUser(identyfikator, Global.Parametry.Podmiot);
        }
        #endregion
        #region zarządzanie pocztą
        /// <summary>
        /// This and the following Maile_ methods forward directly to poczta.DokumentyEmail, which
        /// Initialize started during initializeApplication2.
        /// </summary>
        public DataTable Maile_GetPocztaForGrid()
        {
            return poczta.DokumentyEmail.GetPocztaForGrid();
        }
        public void Maile_Stop()
        {
            poczta.DokumentyEmail.Stop();
        }

        public void Maile_AplikujZmiany(Parameters parametry)
        {
            poczta.DokumentyEmail.ApplyNewSettings(parametry);
        }

        public void Maile_ResetujBlad(int id)
        {
            poczta.DokumentyEmail.ResetujBlad(id);
        }

        public void Maile_ResetujWszystkieBledy()
        {
            poczta.DokumentyEmail.ResetujWszystkieBledy();
        }

        public void Maile_ZmienAdres(int id, string adres)
        {
            poczta.DokumentyEmail.ZmienAdres(id, adres);
        }

        public void Maile_UsunEmail(int id)
        {
            poczta.DokumentyEmail.UsunEmail(id);
        }

        public void Maile_UsunWszystkie()
        {
            poczta.DokumentyEmail.UsunWszystko();
        }
	
		#endregion
	
		#region cechy
        /// <summary>
        /// Wysyła klientowi liste cech kontrahenta z bazy danych
        /// </summary>
        public List<CechaKontrahenta> Kontrahenci_ZwrocCechy()
        {
            // Expects column 0 to hold an int ID and column 1 a string name. A DBNull or other
            // type in either column makes the cast throw and the whole call fail.
            DataTable dane = new ConnectionAPI().GetKontrahenciCechy();
            var cechy = new List<CechaKontrahenta>();
            CechaKontrahenta cecha;
            foreach (DataRow dr in dane.Rows) {
                cecha = new CechaKontrahenta();
                cecha.Id = (int)dr[0];
                cecha.Nazwa = (string)dr[1];
                cechy.Add(cecha);
            }

            return cechy;
        }
		#endregion
        #region ustawienia widoczność cen
        /// <summary>
        /// Dezaktywuje/ponownie aktywuje filtr cen użytkownika
        /// </summary>
        /// <param name="enabled"></param>
        public void Ceny_SetWybraneEnabled(Boolean enabled)
        {
            // This and the other price methods scope the call to the current Podmiot from
            // Global.Parametry, so they act on the subject loaded at the last start or
            // configuration.
            GlobalConnections.users.SetCenyWybraneEnabled(Global.Parametry.Podmiot, enabled);
        }
        /// <summary>
        /// Sprawdza czy filtr cen użytkownika jest włączony.
        /// </summary>
        /// <returns>wartość prawda/fałsz</returns>
        public Boolean Ceny_GetWybraneEnabled()
        {
            return GlobalConnections.users.GetCenyWybraneEnabled(Global.Parametry.Podmiot);
        }
        
        /// <summary>
        /// Zwraca listę cen domyślnie ustawionych do wyświetlania
        /// </summary>
        /// <returns>ArrayList cen z bazy danych, widocznych domyślnie</returns>
        public ArrayList Ceny_GetDomyslnie()
        {
            return GlobalConnections.users.GetCenyDomyslnie(Global.Parametry.Podmiot);
        }

        /// <summary>
        /// Zwraca listę cen, które użytkownik zechce wskazać jako widoczne.
        /// </summary>
        /// <param name="userId">Identyfikator użytkownika w bazie danych</param>
        /// <returns>DataTable wybranych cen</returns>
        public DataTable Ceny_GetCenyUzytkownika(int userId)
        {
            return GlobalConnections.users.GetCenyUzytkownika(userId, Global.Parametry.Podmiot);
        }

        /// <summary>
        /// Zwraca identyfikatory cen z systemu Subiekt GT.
        /// </summary>
        /// <returns>Słownik ID -> Nazwa ceny.</returns>
        public Dictionary<int, String> Ceny_GetIDy()
        {
            return GlobalConnections.users.GetCeny_ID(Global.Parametry.Podmiot);
        }
        
        /// <summary>
        /// Zwraca nazwy cen z systemu Subiekt GT.
        /// </summary>
        /// <returns>Słownik Nazwa -> ID ceny.</returns>
        public Dictionary<String, int> Ceny_GetNazwy()
        {
            return GlobalConnections.users.GetCeny_String(Global.Parametry.Podmiot);
        }

        /// <summary>
        /// Modyfikuje listę widocznych domyślnie cen.
        /// </summary>
        /// <param name="widocznosc">Słownik ID ceny -> Widoczna</param>
        public void Ceny_SetDomyslne( Dictionary<int, Boolean> widocznosc)
        {
            GlobalConnections.users.SetCenyDomyslne(widocznosc,Global.Parametry.Podmiot);
        }

        /// <summary>
        /// Zwraca wszystkie ceny ze słownika
        /// </summary>
        /// <returns>ID ceny - Widoczność</returns>
        public DataTable Ceny_GetWszyscy()
        {
            return GlobalConnections.users.GetCenyWszyscy(Global.Parametry.Podmiot);

        }
        /// <summary>
        /// Zwraca wskazane ceny ze słownika
        /// </summary>
        /// <param name="ids">IDki cen, którymi sie interesujemy</param>
        /// <returns>ID ceny - Widoczność</returns>
        public DataTable Ceny_GetWybrani(int[] ids)
        {
            return GlobalConnections.users.GetCenyWybrani(ids, Global.Parametry.Podmiot);

        }
        /// <summary>
        /// Ustawia widoczność wszystkich cen ze słownika.
        /// </summary>
        /// <param name="widocznosc">ID ceny - Widoczność</param>
        public void Ceny_SetWszyscy(Dictionary<int, bool> widocznosc)
        {
            GlobalConnections.users.SetCenyWszyscy(widocznosc,Global.Parametry.Podmiot);
        }
        /// <summary>
        /// Ustawia widoczność wybranych cen.
        /// </summary>
        /// <param name="widocznosc">ID ceny - Widoczność</param>
        public void Ceny_SetWybrani(int[]ids,Dictionary<int, bool> widocznosc)
        {
            GlobalConnections.users.SetCenyWybrani(ids, widocznosc,Global.Parametry.Podmiot);
        }
        #endregion
        #region licencja
        public bool Licencje_JestWolna(bool isModyfication)
        {
            // Forwards the flag to Licencja.isUnusedLicense and returns its result unchanged.
            return Licencja.isUnusedLicense(isModyfication);
        }
        
        /// <summary>
        /// Checks the licence for a candidate set of parameters without applying them.
        /// Global.Parametry is swapped to the candidate for the duration of the call, and the
        /// finally block always restores the previous value, also when a check throws.
        /// </summary>
        public bool Licencje_SprawdzCzyJest(Parameters parametry)
        {
            Parameters staryParametr = Global.Parametry;
            Global.Parametry = parametry;
            try
            {
                if (Tools.sferaExists())
                {
                    Exception exc = null;
                    //sprawdz wersje sfery
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            // The version check runs on its own STA thread. Its exception is
                            // captured in exc and rethrown on the caller's thread after Join.
                            Tools.isProperSferaVersion();
                        }
                        catch (Exception e)
                        {
                            exc = e;
                        }
                    }
                        );
                    // Unlike TrySetApartmentState, SetApartmentState throws if the apartment
                    // cannot be set, so this call fails before the version check starts.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                    if (exc != null)
                        throw exc;

                    ConnectionAPI c = new ConnectionAPI(true);
                    // The subject check runs on the calling thread, and its exceptions propagate
                    // directly to the finally block and the caller.
                    c.SprawdzPodmiot(); 
                    bool wynik = false;
                    Global.Parametry = parametry;
                    Thread thread2 = new Thread(() =>
                    {
                        try
                        {
                            // exc is shared with the first thread and is still null here, because
                            // a non-null value was already rethrown above.
                            wynik = Licencja.SprawdzCzyJestLicencja(parametry.Podmiot);
                        }
                        catch (Exception e)
                        {
                            exc = e;
                        }
                    }
                        );
                    thread2.TrySetApartmentState(ApartmentState.STA);
                    thread2.Start();
                    thread2.Join();
                    if (exc != null)
                        throw exc;

                    // The licence result computed on the second thread. It is valid only after
                    // thread2.Join.
                    return wynik;
                }
                else
                {
                    throw new Exception("Brak systemu handlowego");
                }
            }
            finally
            {
                // Restores the parameters that were in effect before the call, which also undoes
                // the second assignment made inside the try.
                Global.Parametry = staryParametr;
            }

          

        }  
        #endregion
    }
}
