/*
 * Shares one static ConcurrencyFlag instance whose two public boolean fields other code can read
 * and set directly.
 */
namespace Common
{
    public class Synchronization
    {
        public static ConcurrencyFlag concurrencyFlag = new ConcurrencyFlag();

        public class ConcurrencyFlag
        {
            public bool ApplicationNotStoping = true;
            public bool moddyfied = false;
            public ConcurrencyFlag()
            {
            }
        }
    }
}
