using System;
using System.Collections;
using libraryForClientAndServer;
using MobilnySubiektSerwer;
using serwer;
using Xunit;

/// <summary>Licencja: menedzer licencji odmawia; wolne licencje wzgledem MaxLicenseCount ustawionego w tescie.</summary>
public class LicencjaTests : IClassFixture<BazaTestowa>
{
    private readonly BazaTestowa baza;

    public LicencjaTests(BazaTestowa baza) { this.baza = baza; }

    [Fact]
    public void LicencjaOdmowiona()
    {
        // With no licence granted by the licence manager, the refresh throws a COMException whose
        // message contains "Brak licencji".
        Exception e = Assert.ThrowsAny<Exception>(() => Licencja.RefreshLicenseAndTryRunApp(Global.Parametry.Podmiot));
        Assert.IsType<System.Runtime.InteropServices.COMException>(e);
        Assert.Contains("Brak licencji", e.Message);
        var biezace = Global.Parametry;
        Assert.False(new MobilnySerwer(false).Licencje_SprawdzCzyJest(baza.Parametry()));
        // A failed licence check must leave Global.Parametry as the same object, not replace it
        // with the parameters it was given.
        Assert.Same(biezace, Global.Parametry);
    }

    [Fact]
    public void WolneLicencje()
    {
        var serwer = new MobilnySerwer(false);
        serwer.Uzytkownicy_Modyfikuj(1, UzytkownicyTests.Dowolna, "PDA", new ArrayList { 1 }, null, true, true, 0);
        // The test sets the limit directly. With 1, the call with true reports a free licence and
        // the call with false does not. With 0, neither does.
        Licencja.MaxLicenseCount = 1;
        Assert.True(serwer.Licencje_JestWolna(true));
        Assert.False(serwer.Licencje_JestWolna(false));
        Licencja.MaxLicenseCount = 0;
        Assert.False(serwer.Licencje_JestWolna(true));
    }
}
