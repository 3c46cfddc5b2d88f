using DbManLib;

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
                IScrambler scr = new CoScramblerClass();
                return scr.Decode(rc4, 16);
            }
            return "";
        }
    }
}
