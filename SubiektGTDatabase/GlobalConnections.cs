using APIUzytkownikow;

namespace SubiektGTDatabase
{
    /// <summary>Obiekty dostepu do bazy wspolne dla serwera i polecen PDA.</summary>
    public static class GlobalConnections
    {
        private static readonly object blokada = new object();
        private static UzytkownicyAPI uzytkownicy;

        /// <summary>Uzytkownicy mobilni; tworzony przy pierwszym uzyciu, gdy Global.Parametry sa juz ustawione.</summary>
        public static UzytkownicyAPI users
        {
            get
            {
                lock (blokada)
                {
                    if (uzytkownicy == null)
                        uzytkownicy = new UzytkownicyAPI(new ConnectionAPI());
                    return uzytkownicy;
                }
            }
        }
    }
}
