using System;
using System.Collections;
using libraryForClientAndServer;
using serwer;
using SubiektGTDatabase;
using Xunit;

/// <summary>Licencja: menedzer licencji odmawia; licznik uzytkownikow wzgledem MaxLicenseCount ustawionego w tescie.</summary>
public class LicencjaTests : IClassFixture<BazaTestowa>
{
    [Fact]
    public void LicencjaOdmowiona()
    {
        Assert.False(Licencja.SprawdzLicencjeGTPodmiotu());
        Assert.ThrowsAny<Exception>(() => Licencja.RefreshLicenseAndTryRunApp(Global.Parametry.Podmiot));
        Assert.False(Licencja.SprawdzCzyJestLicencja(Global.Parametry.Podmiot));
    }

    [Fact]
    public void LicencjeLiczoneWzgledemMaksimum()
    {
        GlobalConnections.users.addMobileUser(UzytkownicyTests.Operatorzy()[0], Global.Parametry.Podmiot, "(dowolna)", "PDA", new ArrayList { 1 }, null, true, true, 0);
        Licencja.currentLicenseCount = 0;
        Licencja.MaxLicenseCount = 1;
        Assert.True(Licencja.isUnusedLicense(true));
        Assert.False(Licencja.isUnusedLicense(false));
        Assert.True(Licencja.UseOneLicense());
        Licencja.ReleaseLicense();
        Licencja.MaxLicenseCount = 0;
        Assert.False(Licencja.UseOneLicense());
        Assert.False(Licencja.isUnusedLicense(true));
    }
}
