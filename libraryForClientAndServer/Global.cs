using SerwerWspolneNamespace;

namespace libraryForClientAndServer
{
    /// <summary>Ustawienia biezacej konfiguracji, wspolne dla calego serwera.</summary>
    public static class Global
    {
        public static Parameters Parametry { get; set; } = new Parameters();
    }
}
