using System.IO;
using InsERT;
using SerwerWspolneNamespace;
using Xunit;

public class SferaTests
{
    [Fact]
    public void KonfiguracjaZapisanaWczytujeSieZPowrotem()
    {
        var p = new Parameters { SerwerSQL = "serwer,1433", LoginSQL = "sa", HasloSQL = "Tajne!1", Podmiot = "Firma", Port = 5000,
            SferaCiagleAktywna = true, MailSmtpHost = "smtp", MailPassword = "poczta", MailEnabled = true };
        string plik = Path.GetTempFileName();
        Sfera.saveToXML(plik, p);

        GT gt = new GT();
        gt.Wczytaj(plik);
        Assert.Equal("serwer,1433", gt.Serwer);
        Assert.Equal("sa", gt.Uzytkownik);
        Assert.Equal("Firma", gt.Baza);
        Assert.Equal(AutentykacjaEnum.gtaAutentykacjaMieszana, gt.Autentykacja);
        Assert.Equal("Tajne!1", Tools.decryptRC4(gt.UzytkownikHaslo));

        var q = new Parameters();
        q.StartParameters();
        Sfera.readAdditionalInformation(plik, q);
        File.Delete(plik);
        Assert.Equal(gt.UzytkownikHaslo, q.EncryptedPwdSQL);
        Assert.Equal(5000, q.Port);
        Assert.True(q.SferaCiagleAktywna);
        Assert.Equal("smtp", q.MailSmtpHost);
        Assert.Equal("poczta", q.MailPassword);
        Assert.True(q.MailEnabled);
        Assert.Null(q.MailUser);
    }
}
