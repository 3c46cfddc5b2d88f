using System;
using System.Net;
using System.Net.Sockets;
using DbManLib;
using libraryForClientAndServer;
using libraryForClientAndServer.DataBaseAPI;
using SubiektGTDatabase;

namespace SerwerWspolneNamespace
{
    /// <summary>Narzedzia serwera.</summary>
    public static class Tools
    {
        /// <summary>Odwrotnosc Encrypt.encryptRC4: odkodowuje tekst zakodowany kluczem 16.</summary>
        public static string decryptRC4(string rc4)
        {
            if (rc4 != null)
            {
                IScrambler scrambler = new CoScramblerClass();
                return scrambler.Decode(rc4, 16);
            }
            return "";
        }

        /// <summary>Adresy IPv4 tego komputera; null, gdy nie da sie ich ustalic.</summary>
        public static string[] GetIPs()
        {
            try
            {
                IPAddress[] adresy = Dns.GetHostAddresses(Dns.GetHostName());
                return Array.ConvertAll(Array.FindAll(adresy, a => a.AddressFamily == AddressFamily.InterNetwork), a => a.ToString());
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>Zaklada tabele informacji serwera w bazie podmiotu i zapamietuje GUID podmiotu (nadaje go przy pierwszym starcie).</summary>
        public static void checkIfInformationTableExist()
        {
            string podmiot = Global.Parametry.Podmiot;
            ConnectionAPI ca = new ConnectionAPI();
            SqlAPI sql = new SqlAPI(ca);
            if (!ca.TableExists(StaleSerwer.informationTableName, podmiot))
                sql.createMobilnysubiektInformationTable(podmiot);
            string guid = sql.getGUIDFromDataBase(podmiot);
            if (guid == null)
            {
                guid = Guid.NewGuid().ToString();
                sql.saveGUIDInDataBase(guid, podmiot);
            }
            Global.Parametry.PodmiotGUID = guid;
        }

        /// <summary>Czy obiekty automatyzacji systemu handlowego sa dostepne.</summary>
        public static bool sferaExists()
        {
            try
            {
                return new InsERT.GT() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Czy port jest wolny pod adresem nasluchu serwera.</summary>
        public static bool isPortFree(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Global.Parametry.Adres), port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Sprawdza, ze obiekty automatyzacji systemu handlowego daja sie utworzyc; rzuca, gdy nie.</summary>
        public static void isProperSferaVersion()
        {
            if (!sferaExists())
                throw new Exception("Niepoprawna wersja systemu handlowego.");
        }
    }
}
