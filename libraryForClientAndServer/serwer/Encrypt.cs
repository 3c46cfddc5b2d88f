/*
 * Returns the COM scrambler's Encode result for the given string with argument 16, or an empty
 * string for null input.
 */
using DbManLib;

namespace libraryForClientAndServer.serwer
{
    public class Encrypt
    {
        public static string encryptRC4(string rc4)
        {
            if (rc4 != null)
            {
                IScrambler scr = new CoScramblerClass();
                return scr.Encode(rc4, 16);
            }
            return "";
        }


    }
}
