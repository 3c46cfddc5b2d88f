using System;
using System.Collections;
using System.Linq;
using libraryForClientAndServer;
using org.fg.sORB;
using MobilnySubiektSerwer;
using SerwerWspolne;
using SubiektGTDatabase;
using serwer;
using serwer.test;
using Xunit;
using static BazaTestowa;

/// <summary>Uzgadnianie wersji i logowanie PDA przez nasluch.</summary>
public class LogowanieTests : IClassFixture<SerwerTestowy>
{
    /// <summary>
    /// The fixture is shared by every test in the class, so each test uses its own device ids.
    /// </summary>
    private readonly SerwerTestowy serwer;
    private readonly MobilnySerwer zarzadzanie = new MobilnySerwer(false);

    public LogowanieTests(SerwerTestowy serwer) { this.serwer = serwer; }

    [Fact]
    public void UzgodnienieWersji()
    {
        Pda pda = serwer.Polacz("WERSJA");
        Func<string, APPVersion> wersja = v => (APPVersion)pda.Obiekt.invoke("ProduktVersion", new APPVersion { ProductVersion = v });
        // The server answers with its own version, 1.7.0.0. Of the samples, 1.7.2 and newer are
        // allowed, while 1.6.9 and 0.9 are refused.
        Assert.Equal("1.7.0.0", wersja("1.7.2").ProductVersion);
        Assert.Equal(new[] { true, true, true, false, false }, new[] { "1.7.2", "1.8", "2.0.0", "1.6.9", "0.9" }.Select(v => wersja(v).ServerAllowConnection));
    }

    [Fact]
    public void ZnaneUrzadzenieZmianaIdentyfikatoraIBledneDane()
    {
        CechaKontrahenta mobilny = zarzadzanie.Kontrahenci_ZwrocCechy().Single(c => c.Nazwa == "Mobilny");
        // The last argument, 2, is what login later returns as Blokada.
        zarzadzanie.Uzytkownicy_Modyfikuj(1, mobilny, "LOG-A", new ArrayList { 1 }, null, true, true, 2);
        Pda pda = serwer.Polacz("LOG-A");
        // A wrong password gives error 4. An unknown device gives error 3, as the check below
        // shows.
        Assert.Equal(4, ((Error)pda.Zaloguj("zle")).ErrorId);
        var ok = Assert.IsType<LoginResponse>(pda.Zaloguj("jan123"));
        Assert.Equal(new object[] { 1, Global.Parametry.PodmiotGUID, mobilny.Id, 2, false }, new object[] { ok.IdMagazynu, ok.GUID, ok.CechaKh, ok.Blokada, ok.EmailOK });
        Assert.Equal(1, pda.Daj<int>("ZwrocIdTowaru", "5901234123457"));
        Assert.Equal(3, ((Error)serwer.Polacz("LOG-X").Zaloguj("jan123")).ErrorId);

        // Nowy identyfikator urzadzenia ze starym: konto i cecha przechodza na nowy, stary jest nieznany.
        var nowy = Assert.IsType<LoginResponse>(serwer.Polacz("LOG-B").Zaloguj("jan123", "LOG-A"));
        Assert.Equal(mobilny.Id, nowy.CechaKh);
        Assert.Equal(3, ((Error)serwer.Polacz("LOG-A").Zaloguj("jan123")).ErrorId);
    }

    [Fact]
    public void OdmowyZPowoduOperatoraCenIWolnychLicencji()
    {
        // User 2 is registered straight in GlobalConnections, not through MobilnySerwer.
        GlobalConnections.users.addMobileUser(2, serwer.Podmiot, "(dowolna)", "LOG-N", null, null, true, true, 0);
        Pda pda = serwer.Polacz("LOG-N");
        Func<int> blad = () => ((Error)pda.Zaloguj("anna")).ErrorId;
        // Kolejno: operator nieaktywny, bez magazynu, bez kasy, bez cen.
        Sql("UPDATE pd_Uzytkownik SET uz_Status = 0 WHERE uz_Id = 2");
        // Each update removes the previous cause before it adds the next one, so there is one
        // reason at a time: 6 inactive, 1 no warehouse, 12 no cash register, 11 no prices.
        Assert.Equal(6, blad());
        Sql("UPDATE pd_Uzytkownik SET uz_Status = 1, uz_IdMagazyn = NULL WHERE uz_Id = 2");
        Assert.Equal(1, blad());
        Sql("UPDATE pd_Uzytkownik SET uz_IdMagazyn = 1, uz_IdKasy = NULL WHERE uz_Id = 2");
        Assert.Equal(12, blad());
        Sql("UPDATE pd_Uzytkownik SET uz_IdKasy = 1 WHERE uz_Id = 2");
        Assert.Equal(11, blad());
        // Bez filtra cen wystarcza wolna licencja; odmowa z braku licencji nie zostawia sesji.
        zarzadzanie.Ceny_SetWybraneEnabled(false);
        // Error 8 is the licence refusal. The limit goes back to 5 in finally because the shared
        // fixture is used by later logins.
        Licencja.MaxLicenseCount = 0;
        try
        {
            Assert.Equal(8, blad());
            Assert.DoesNotContain("Anna Nowak", zarzadzanie.Uzytkownicy_GetAktywni());
        }
        finally
        {
            Licencja.MaxLicenseCount = 5;
        }
        Assert.IsType<LoginResponse>(pda.Zaloguj("anna"));
    }
}

/// <summary>Sesja polaczenia: polecenia przed zalogowaniem, numer sesji, czas polecenia, rozlaczenie.</summary>
public class SesjaTests : IClassFixture<SerwerTestowy>
{
    private readonly SerwerTestowy serwer;
    private readonly MobilnySerwer zarzadzanie = new MobilnySerwer(false);

    public SesjaTests(SerwerTestowy serwer) { this.serwer = serwer; }

    [Fact]
    public void PrzedZalogowaniemINumerSesji()
    {
        // Przed zalogowaniem wolno tylko ProduktVersion, loguj i Ping; inne polecenie zamyka polaczenie.
        Pda obcy = serwer.Polacz("SES-0");
        Assert.Equal(0, obcy.Daj<int>("Ping"));
        // Argument innego typu daje blad polecenia, wywolanie zwolnionego obiektu - blad ORB; polaczenie zostaje.
        Assert.IsType<Error>(obcy.Obiekt.invoke("ProduktVersion", new Request()));
        // A released object throws FGException when invoked, but the connection stays open.
        ORBObject zwolniony = obcy.Klient.createRemoteObject(SerwerTestowy.KlasaZdalna);
        zwolniony.release();
        Assert.Equal("object Index invalid", Assert.Throws<FGException>(() => zwolniony.invoke("Ping", new Request())).mMessage);
        // Calling a command other than the three allowed before login closes the connection.
        Assert.True(obcy.Rozlaczone("ZwrocIdTowaru"));

        Pda pda = serwer.Zalogowany("SES-1", 1);
        Assert.Equal(0, pda.Daj<int>("Ping"));
        // Ponowne logowanie na tym samym polaczeniu daje nowa sesje; polaczenie zostaje.
        Assert.IsType<LoginResponse>(pda.Zaloguj(SerwerTestowy.Hasla[1]));
        Assert.Equal(0, pda.Daj<int>("Ping"));
        Assert.Equal("echo", pda.Daj<string>("testConnection", "echo"));
        Assert.Empty(pda.Daj<System.Data.DataTable>("GetPodmiotData").Rows);
        // A Tics off by one makes every command fail, Ping included. It is put back right after.
        pda.Tics++;
        Assert.Contains("Zly numer sesji", Assert.Throws<Exception>(() => pda.Wywolaj("ZwrocIdTowaru", "5901234123457")).Message);
        Assert.Contains("Zly numer sesji", Assert.Throws<Exception>(() => pda.Wywolaj("Ping")).Message);
        pda.Tics--;
        // Ping zwraca 1, gdy urzadzenie nie ma juz konta mobilnego.
        zarzadzanie.Uzytkownicy_Usun(1);
        Assert.Equal(1, pda.Daj<int>("Ping"));
    }

    [Fact]
    public void PolecenieDluzszeNizTimeoutSerwera()
    {
        Pda pda = serwer.Zalogowany("SES-2", 2);
        int czas = Global.Parametry.TimeoutSerwera;
        // While the test holds the lock, the command cannot finish within 1 s and is aborted with
        // "przerwana". Once the lock is released, the same call succeeds. The timeout is restored
        // in finally.
        Global.Parametry.TimeoutSerwera = 1;
        try
        {
            // Polecenie czeka na blokade sesji (DataBaseProvider), ktora test trzyma dluzej niz TimeoutSerwera.
            lock (Common.Synchronization.concurrencyFlag)
                Assert.Contains("przerwana", Assert.Throws<Exception>(() => pda.Wywolaj("ZwrocIdTowaru", "5901234123457")).Message);
        }
        finally
        {
            Global.Parametry.TimeoutSerwera = czas;
        }
        Assert.Equal(1, pda.Daj<int>("ZwrocIdTowaru", "5901234123457"));
    }

    [Fact]
    public void ZakonczeniePolaczeniaZwalniaLicencjeISesje()
    {
        // The starting count is read first, because other sessions on the shared fixture may hold
        // licences.
        int wolne = Licencja.currentLicenseCount;
        Func<bool> zwolnione = () => Licencja.currentLicenseCount == wolne && !zarzadzanie.Uzytkownicy_GetAktywni().Any(u => u.Contains("Szef"));
        Pda pierwsze = serwer.Zalogowany("SES-3", 3);
        Assert.Equal(wolne + 1, Licencja.currentLicenseCount);
        Assert.False(zwolnione());

        // Logowanie tego samego urzadzenia z nowego polaczenia zamyka stare.
        Pda drugie = serwer.Polacz("SES-3");
        Assert.IsType<LoginResponse>(drugie.Zaloguj("szef"));
        Assert.True(pierwsze.Rozlaczone());
        // The new connection takes over the device's licence instead of taking a second one.
        Assert.Equal(wolne + 1, Licencja.currentLicenseCount);

        // Odlacz rozlacza urzadzenie z okna zarzadzania.
        zarzadzanie.Odlacz("SES-3");
        Assert.True(drugie.Rozlaczone());
        // Release after a disconnect is awaited with Czekaj, not checked at once.
        Assert.True(SerwerTestowy.Czekaj(zwolnione));
        // A second Odlacz throws because the device is no longer connected.
        Assert.Contains("nie jest w tej chwili", Assert.Throws<Exception>(() => zarzadzanie.Odlacz("SES-3")).Message);

        // Zamkniecie polaczenia przez PDA.
        Pda trzecie = serwer.Polacz("SES-3");
        Assert.IsType<LoginResponse>(trzecie.Zaloguj("szef"));
        Assert.False(zwolnione());
        trzecie.Klient.disConnect();
        Assert.True(SerwerTestowy.Czekaj(zwolnione));
    }
}
