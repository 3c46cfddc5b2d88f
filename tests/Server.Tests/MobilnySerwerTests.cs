using System.IO;
using MobilnySubiektSerwer;
using SerwerWspolne;
using SerwerWspolneNamespace;
using Xunit;

public class MobilnySerwerTests : IClassFixture<BazaTestowa>
{
    private readonly BazaTestowa baza;

    public MobilnySerwerTests(BazaTestowa baza) { this.baza = baza; }

    [Fact]
    public void StartBezKonfiguracjiAPotemOdmowaLicencji()
    {
        // A file name built from the test database name, in the temp folder, keeps this test from
        // picking up a configuration saved by another test.
        StaleMobilnySubiekt.MobilnySubiektStartUpFile = Path.Combine(Path.GetTempPath(), "Konfiguracja" + baza.Podmiot + ".xml");
        var serwer = new MobilnySerwer(true);
        Assert.Equal(KonfiguracjaEnum.KONFIGURACJA_BRAK, serwer.ZwrocStanKonfiguracji());
        Assert.Equal("Brak konfiguracji serwera.", serwer.ZwrocBladUruchomienia());

        var ustawienia = baza.Parametry();
        ustawienia.Adres = "127.0.0.1";
        ustawienia.Port = BazaTestowa.WolnyPort();
        // Konfiguruj saves the file before the rights check fails. That is why a second server
        // built from the file ends in the same KONFIGURACJA_ZLA state.
        var blad = Assert.Throws<System.Exception>(() => serwer.Konfiguruj(ustawienia));
        Assert.Contains("Niepoprawne uprawnienia dla podmiotu: " + baza.Podmiot, blad.Message);
        Assert.Equal(KonfiguracjaEnum.KONFIGURACJA_ZLA, serwer.ZwrocStanKonfiguracji());
        Assert.True(File.Exists(StaleMobilnySubiekt.MobilnySubiektStartUpFile));

        // Ponowne uruchomienie z zapisanego pliku konczy sie ta sama odmowa.
        var drugi = new MobilnySerwer(true);
        Assert.Equal(KonfiguracjaEnum.KONFIGURACJA_ZLA, drugi.ZwrocStanKonfiguracji());
        Assert.Contains("Niepoprawne uprawnienia", drugi.ZwrocBladUruchomienia());
    }

    [Fact]
    public void ZatrzymajKonczyNasluchIPolaczenia()
    {
        using (var nasluch = new SerwerTestowy())
        {
            Pda pda = nasluch.Zalogowany("STOP");
            new MobilnySerwer(false).Zatrzymaj();
            Assert.False(MobilnySerwer.rs.IsRunning);
            Assert.True(pda.Rozlaczone());
            Assert.ThrowsAny<System.Exception>(() => nasluch.Polacz("STOP2"));
            // After Zatrzymaj the licence counter is back to zero and the session is gone, so a
            // lookup by the old PDA id and Tics throws KeyNotFoundException.
            Assert.Equal(0, serwer.Licencja.currentLicenseCount);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => serwer.test.DataBaseProvider.getTowaryAPI(pda.Id, pda.Tics));
        }
    }
}
