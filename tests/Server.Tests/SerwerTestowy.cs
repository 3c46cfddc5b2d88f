using System.Collections;
using System.Threading;
using libraryForClientAndServer;
using MobilnySubiektSerwer;
using org.fg;
using org.fg.sORB;
using serwer;
using serwer.test;
using SubiektGTDatabase;
using SerwerWspolneNamespace;
using static SerwerWspolneNamespace.Kryptografia;

/// <summary>
/// Nasluch dla PDA uruchomiony za kontrola licencji, jak robi to initializeApplication2:
/// tabela informacji, kolejka maili, Watki.Nasluchuj; liczba licencji ustawiona przez test.
/// </summary>
public class SerwerTestowy : BazaTestowa
{
    public const string KlasaZdalna = "MobilnySubiektSerwer.RemoteObject, Server, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
    /// <summary>Hasla operatorow z seeda: 1 Jan Kowalski, 2 Anna Nowak, 3 Szef.</summary>
    public static readonly string[] Hasla = { null, "jan123", "anna", "szef" };
    public readonly int Port;
    private readonly Thread nasluch;
    /// <summary>Polaczenia testow zyja do konca klasy: GC zamknalby gniazdo i zwolnil licencje w trakcie innego testu.</summary>
    private readonly ArrayList polaczenia = new ArrayList();

    public SerwerTestowy()
    {
        Port = WolnyPort();
        Global.Parametry.Adres = "127.0.0.1";
        Global.Parametry.Port = Port;
        Licencja.MaxLicenseCount = 5;
        Licencja.currentLicenseCount = 0;
        StaleMobilnySubiekt.MobilnySubiektStartUpFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Podmiot + ".xml");
        Common.Synchronization.concurrencyFlag.ApplicationNotStoping = true;
        Tools.checkIfInformationTableExist();
        poczta.DokumentyEmail.Initialize();
        nasluch = new Thread(Watki.Nasluchuj) { IsBackground = true };
        nasluch.Start(MobilnySerwer.rs);
        for (int i = 0; i < 100 && !MobilnySerwer.rs.IsRunning; i++)
            Thread.Sleep(50);
    }

    /// <summary>Nowe polaczenie PDA z obiektem RemoteObject na serwerze.</summary>
    public Pda Polacz(string idPda)
    {
        Pda pda = new Pda(new ORBClient("127.0.0.1", Port), idPda);
        polaczenia.Add(pda);
        return pda;
    }

    /// <summary>Konto mobilne operatora (ceny 1 i 2) i zalogowane nim urzadzenie.</summary>
    public Pda Zalogowany(string idPda, int operatorId = 1)
    {
        GlobalConnections.users.addMobileUser(operatorId, Podmiot, "(dowolna)", idPda, new ArrayList { 1, 2 }, null, true, true, 0);
        Pda pda = Polacz(idPda);
        Xunit.Assert.IsType<LoginResponse>(pda.Zaloguj(Hasla[operatorId]));
        return pda;
    }

    /// <summary>Czeka do 5 s, az warunek (np. sprzatanie po polaczeniu w watku serwera) bedzie spelniony.</summary>
    public static bool Czekaj(System.Func<bool> warunek)
    {
        for (int i = 0; i < 100 && !warunek(); i++)
            Thread.Sleep(50);
        return warunek();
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

/// <summary>Urzadzenie: ORBClient i obiekt RemoteObject; po zalogowaniu numer sesji (Tics).</summary>
public class Pda
{
    public readonly ORBClient Klient;
    public readonly ORBObject Obiekt;
    public readonly string Id;
    public long Tics;

    public Pda(ORBClient klient, string id)
    {
        Klient = klient;
        Obiekt = klient.createRemoteObject(SerwerTestowy.KlasaZdalna);
        Id = id;
    }

    /// <summary>Logowanie jak PDA (potem strumien jest szyfrowany); zwraca odpowiedz serwera.</summary>
    public FGSerializeable Zaloguj(string haslo, string staryIdPda = "")
    {
        var req = new LoginRequest { Id_pda = Id, Id_pda_old = staryIdPda, Sha1Pass = AlgSHA1.EncryptAndGetString(haslo) };
        FGSerializeable wynik = Obiekt.invokeLogOn("loguj", req, AlgMD5.EncryptAndGetString(haslo));
        if (wynik is LoginResponse)
            Tics = ((LoginResponse)wynik).Time;
        return wynik;
    }

    /// <summary>Polecenie z argumentami w sesji urzadzenia; blad serwera jako wyjatek "ErrorId: Msg".</summary>
    public Response Wywolaj(string polecenie, params object[] argumenty)
    {
        var req = new Request { Id_pda = Id, Tics = Tics };
        foreach (object a in argumenty)
            req.addArgument(a);
        FGSerializeable wynik = Obiekt.invoke(polecenie, req);
        if (wynik is Error)
            throw new System.Exception(((Error)wynik).ErrorId + ": " + ((Error)wynik).Msg);
        return (Response)wynik;
    }

    /// <summary>Czy serwer zamknal polaczenie: polecenie nie dostaje zadnej odpowiedzi (nawet bledu).</summary>
    public bool Rozlaczone(string polecenie = "Ping")
    {
        try
        {
            Obiekt.invoke(polecenie, new Request { Id_pda = Id, Tics = Tics });
            return false;
        }
        catch (System.Exception)
        {
            return true;
        }
    }

    /// <summary>Pierwsza wartosc odpowiedzi polecenia.</summary>
    public T Daj<T>(string polecenie, params object[] argumenty)
    {
        return (T)Wywolaj(polecenie, argumenty)[0];
    }
}
