using System;
using System.IO;

namespace SerwerWspolneNamespace
{
    /// <summary>Stale serwera: pliki obok programu.</summary>
    public static class StaleMobilnySubiekt
    {
        public static string Error_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilnySerwerBledy.txt");
    }
}
