using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using libraryForClientAndServer;
using SerwerWspolneNamespace;
using SubiektGTDatabase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Swieza baza podmiotu (kopia firmy z stubs/SqlServer) na zastepczym SQL Server, ustawiona
/// w Global.Parametry tak, jak robi to konfiguracja serwera. Jedna na klase testow.
/// </summary>
public class BazaTestowa : IDisposable
{
    public static readonly string Serwer = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "14330");
    public const string Login = "sa";
    public const string Haslo = "Haslo123!";
    public readonly string Podmiot = "Test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

    public BazaTestowa()
    {
        Master("CREATE DATABASE [" + Podmiot + "]");
        Global.Parametry = Parametry();
        new ConnectionAPI(true);
    }

    public Parameters Parametry()
    {
        return new Parameters { SerwerSQL = Serwer, LoginSQL = Login, HasloSQL = Haslo, Podmiot = Podmiot };
    }

    /// <summary>Port wolny w tej chwili; stale porty z zakresu efemerycznego bywaja zajete przez polaczenia klienckie.</summary>
    public static int WolnyPort()
    {
        var wolny = new TcpListener(IPAddress.Loopback, 0);
        wolny.Start();
        int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
        wolny.Stop();
        return port;
    }

    public static void Master(string sql)
    {
        var b = new SqlConnectionStringBuilder { DataSource = Serwer, InitialCatalog = "master", UserID = Login, Password = Haslo, Pooling = false };
        using (var c = new SqlConnection(b.ConnectionString))
        {
            c.Open();
            new SqlCommand(sql, c).ExecuteNonQuery();
        }
    }

    /// <summary>Polecenie SQL w bazie podmiotu (zmiany danych "z systemu").</summary>
    public static void Sql(string sql)
    {
        new ConnectionAPI().RunSQL(sql, Global.Parametry.Podmiot);
    }

    public virtual void Dispose()
    {
        SqlConnection.ClearAllPools();
        try { Master("DROP DATABASE [" + Podmiot + "]"); } catch (SqlException) { }
    }
}
