using System.Threading;
using org.fg.sORB;

namespace MobilnySubiektSerwer
{
    /// <summary>Watki serwera.</summary>
    public static class Watki
    {
        /// <summary>
        /// Watek nasluchu: pilnuje czasu polaczen i przyjmuje PDA, az SimpleORB.StopSimpleORB zamknie
        /// nasluch albo Zatrzymaj przerwie watek.
        /// </summary>
        public static void Nasluchuj(object state)
        {
            SimpleORB.contolTimeOut = new Thread(SimpleORB.ControlConnectionTimeOut);
            SimpleORB.contolTimeOut.IsBackground = true;
            SimpleORB.contolTimeOut.Start();
            try
            {
                SimpleORB.StartSimpleORB((RunningSerwer)state);
            }
            catch (ThreadInterruptedException)
            {
            }
            finally
            {
                SimpleORB.contolTimeOut.Abort();
            }
        }
    }
}
