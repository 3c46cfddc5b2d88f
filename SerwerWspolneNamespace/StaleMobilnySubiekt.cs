using System;
using System.IO;

namespace SerwerWspolneNamespace
{
    /// <summary>Program handlowy, z ktorym pracuje serwer. Handel i Sfera to ta sama galaz co SubiektGT, Gastronomia to Navireo.</summary>
    public enum AplikacjaEnum
    {
        SubiektGT = 0,
        Navireo = 1,
        Handel = SubiektGT,
        Sfera = SubiektGT,
        Gastronomia = Navireo
    }

    /// <summary>Stale serwera: program handlowy i pliki obok programu.</summary>
    public static class StaleMobilnySubiekt
    {
        public static readonly AplikacjaEnum Aplikacja = AplikacjaEnum.SubiektGT;

        public static string Error_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilnySerwerBledy.txt");

        public static string MobilnySubiektStartUpFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilnySerwer.xml");

        public static readonly bool WersjaDlaInsertu = false;
    }
}
