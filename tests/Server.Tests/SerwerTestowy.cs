using System.Net;
using System.Net.Sockets;
using System.Threading;
using libraryForClientAndServer;
using MobilnySubiektSerwer;
using org.fg;
using org.fg.sORB;
using serwer;
using serwer.test;
using SerwerWspolneNamespace;
using static SerwerWspolneNamespace.Kryptografia;

/// <summary>
/// Nasluch dla PDA uruchomiony za kontrola licencji, jak robi to initializeApplication2:
/// tabela informacji, kolejka maili, Watki.Nasluchuj; liczba licencji ustawiona przez test.
/// </summary>
public class SerwerTestowy : BazaTestowa
{
    public const string KlasaZdalna = "MobilnySubiektSerwer.RemoteObject, Server, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
    public readonly int Port;
    private readonly Thread nasluch;

    public SerwerTestowy()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Global.Parametry.Adres = "127.0.0.1";
        Global.Parametry.Port = Port;
        Licencja.MaxLicenseCount = 5;
        Licencja.currentLicenseCount = 0;
        Common.Synchronization.concurrencyFlag.ApplicationNotStoping = true;
        Tools.checkIfInformationTableExist();
        poczta.DokumentyEmail.Initialize();
        nasluch = new Thread(Watki.Nasluchuj) { IsBackground = true };
        nasluch.Start(MobilnySerwer.rs);
        for (int i = 0; i < 100 && !MobilnySerwer.rs.IsRunning; i++)
            Thread.Sleep(50);
    }

    /// <summary>Nowe polaczenie PDA z obiektem RemoteObject na serwerze.</summary>
    public ORBObject Polacz()
    {
        return new ORBClient("127.0.0.1", Port).createRemoteObject(KlasaZdalna);
    }

    /// <summary>Logowanie jak PDA (potem strumien jest szyfrowany); zwraca odpowiedz serwera.</summary>
    public static FGSerializeable Zaloguj(ORBObject o, string idPda, string haslo, string staryIdPda = "")
    {
        var req = new LoginRequest { Id_pda = idPda, Id_pda_old = staryIdPda, Sha1Pass = AlgSHA1.EncryptAndGetString(haslo) };
        return o.invokeLogOn("loguj", req, AlgMD5.EncryptAndGetString(haslo));
    }

    /// <summary>Polecenie z argumentami w sesji zalogowanego PDA.</summary>
    public static Response Wywolaj(ORBObject o, string polecenie, string idPda, long tics, params object[] argumenty)
    {
        var req = new Request { Id_pda = idPda, Tics = tics };
        foreach (object a in argumenty)
            req.addArgument(a);
        FGSerializeable wynik = o.invoke(polecenie, req);
        if (wynik is Error)
            throw new System.Exception(((Error)wynik).ErrorId + ": " + ((Error)wynik).Msg);
        return (Response)wynik;
    }

    public override void Dispose()
    {
        SimpleORB.StopSimpleORB(MobilnySerwer.rs);
        nasluch.Join(5000);
        poczta.DokumentyEmail.Zakoncz();
        Common.Synchronization.concurrencyFlag.ApplicationNotStoping = true;
        base.Dispose();
    }
}
