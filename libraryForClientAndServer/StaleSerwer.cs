/*
 * Holds static tuning values and shared enums as public mutable fields; the timeouts and sleep
 * time are in milliseconds, as the 120000 = 2 min note shows.
 */
namespace libraryForClientAndServer
{
    public class StaleSerwer
    {
        public static int sleepTime = 30000;
        public static int ControlConnectionTimeOutForAbort = 80000;
        public static int ControlConnectionTimeOut = 50000;
        public static int UnUsedConnectionTimeForAbort = 150000; //2,5 min
        public static int UnUsedConnectionTime = 120000; //2 min
        public static int SqlMaxPoolSize = 100;
        public static string informationTableName = "mobilnySubiektInformacje";
        public static int CzasOczekiwaniaNaZakonczenieWatku = 5000;

        public enum State { Active, Deleted };

        /// <summary>
        /// Explicit values let stored integers 0 and 1 cast back to these members.
        /// </summary>
        public enum connectionType { externalConnection = 0, internalConnection = 1 };
    }
}
