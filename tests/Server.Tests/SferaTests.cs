using System.IO;
using InsERT;
using SerwerWspolneNamespace;
using Xunit;

public class SferaTests
{
    [Fact]
    public void KonfiguracjaZapisanaWczytujeSieZPowrotem()
    {
        // Values are chosen so that each one can be told apart after the round trip through the
        // file.
        var zapisane = new Parameters { SerwerSQL = "serwer,1433", LoginSQL = "sa", HasloSQL = "Tajne!1", Podmiot = "Firma", Port = 5000,
            SferaCiagleAktywna = true, MailSmtpHost = "smtp", MailPassword = "poczta", MailEnabled = true };
        string plik = Path.GetTempFileName();
        Sfera.saveToXML(plik, zapisane);

        GT gt = new GT();
        gt.Wczytaj(plik);
        Assert.Equal("serwer,1433", gt.Serwer);
        Assert.Equal("sa", gt.Uzytkownik);
        Assert.Equal("Firma", gt.Baza);
        Assert.Equal(AutentykacjaEnum.gtaAutentykacjaMieszana, gt.Autentykacja);
        // The GT file holds the password RC4-encrypted. readAdditionalInformation returns it still
        // encrypted in EncryptedPwdSQL.
        Assert.Equal("Tajne!1", Tools.decryptRC4(gt.UzytkownikHaslo));

        var wczytane = new Parameters();
        // Defaults are set before reading. MailUser was never set when saving, so it stays null.
        wczytane.StartParameters();
        Sfera.readAdditionalInformation(plik, wczytane);
        File.Delete(plik);
        Assert.Equal(gt.UzytkownikHaslo, wczytane.EncryptedPwdSQL);
        Assert.Equal(5000, wczytane.Port);
        Assert.True(wczytane.SferaCiagleAktywna);
        Assert.Equal("smtp", wczytane.MailSmtpHost);
        Assert.Equal("poczta", wczytane.MailPassword);
        Assert.True(wczytane.MailEnabled);
        Assert.Null(wczytane.MailUser);
    }
}
