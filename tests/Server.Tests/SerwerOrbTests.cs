using System;
using System.Collections;
using libraryForClientAndServer;
using org.fg.sORB;
using serwer.test;
using SubiektGTDatabase;
using Xunit;

public class SerwerOrbTests : IClassFixture<SerwerTestowy>
{
    private readonly SerwerTestowy serwer;

    public SerwerOrbTests(SerwerTestowy serwer) { this.serwer = serwer; }

    [Fact]
    public void WersjaLogowanieIPolecenie()
    {
        ORBObject o = serwer.Polacz();
        var wersja = (APPVersion)o.invoke("ProduktVersion", new APPVersion { ProductVersion = "1.7.2" });
        Assert.True(wersja.ServerAllowConnection);
        Assert.Equal("1.7.0.0", wersja.ProductVersion);
        Assert.False(((APPVersion)o.invoke("ProduktVersion", new APPVersion { ProductVersion = "1.6.9" })).ServerAllowConnection);

        GlobalConnections.users.addMobileUser(1, Global.Parametry.Podmiot, "(dowolna)", "PDA-ORB", new ArrayList { 1, 2 }, null, true, true, 0);
        var login = Assert.IsType<LoginResponse>(SerwerTestowy.Zaloguj(o, "PDA-ORB", "jan123"));
        Assert.Equal(1, login.IdMagazynu);
        Assert.Equal(Global.Parametry.PodmiotGUID, login.GUID);
        Response r = SerwerTestowy.Wywolaj(o, "ZwrocIdTowaru", "PDA-ORB", login.Time, "5901234123457");
        Assert.Equal(1, r[0]);
    }
}
