using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using libraryForClientAndServer;
using MobilnySubiektSerwer;
using org.fg.sORB;
using poczta;
using SerwerWspolneNamespace;
using Xunit;

public class PocztaTests : IClassFixture<BazaTestowa>
{
    private readonly BazaTestowa baza;

    public PocztaTests(BazaTestowa baza)
    {
        this.baza = baza;
        // xUnit builds a new instance for each test, so every test starts with this database's
        // parameters even after another test changed Podmiot.
        Global.Parametry = baza.Parametry();
    }

    private readonly MobilnySerwer serwer = new MobilnySerwer(false);

    /// <summary>
    /// Rows are sorted by ID, so index 0 is always the first mail queued.
    /// </summary>
    private DataRow[] Wiersze() { return serwer.Maile_GetPocztaForGrid().Select("", "ID"); }

    [Fact]
    public void KolejkaMaili()
    {
        StaleMobilnySubiekt.MobilnySubiektStartUpFile = Path.GetTempFileName();
        DokumentyEmail.Initialize();
        CultureInfo kultura = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("pl-PL"); // data dodania w kulturze serwera to dd.MM.yyyy
        try
        {
            DokumentyEmail.WyslijDokument(1, "Firma O'Neil", "jan@example.com", "FS 1/2026", "Magazyn", "2026-12-14", "", "1");
            DokumentyEmail.WyslijDokument(2, "Hurt", "zly-adres", "FS 2/2026", "Magazyn", "2026-12-14", "", "1");
        }
        finally { CultureInfo.CurrentCulture = kultura; }
        DataRow[] maile = Wiersze();
        Assert.Equal(2, maile.Length);
        Assert.Equal("Firma O'Neil", maile[0]["Kontrahent"]);
        Assert.Equal("zly-adres", maile[1]["Adres e-mail"]);
        Assert.Equal(DateTime.Today, ((DateTime)maile[0]["Data dodania"]).Date);

        // Przy wylaczonej poczcie watek wysylki nie rusza; wlaczony zapisuje blad przy kazdym mailu bez pliku wydruku.
        Parameters p = baza.Parametry();
        p.MailFrom = "serwer@example.com"; p.MailSmtpHost = "127.0.0.1"; p.MailPort = 25; p.MailUser = "serwer";
        serwer.Maile_AplikujZmiany(p);
        // The send thread gets a second to run. With MailEnabled still false, no row may get an
        // error.
        Thread.Sleep(1000);
        maile = Wiersze();
        serwer.Maile_Stop();
        Assert.All(maile, w => Assert.IsType<DBNull>(w["error"]));
        p.MailEnabled = true;
        // Baza chwilowo niedostepna: watek wysylki pyta dalej i po powrocie bazy zapisuje bledy.
        string podmiot = Global.Parametry.Podmiot;
        // For 1.5 s the database name points at a missing database, so the send thread first meets
        // a database error. The loop then waits up to 100 × 100 ms = 10 s for an error on the
        // second mail.
        Global.Parametry.Podmiot = "BrakTakiejBazy";
        serwer.Maile_AplikujZmiany(p);
        Thread.Sleep(1500);
        Global.Parametry.Podmiot = podmiot;
        for (int i = 0; i < 100 && Wiersze()[1]["error"] is DBNull; i++)
            Thread.Sleep(100);
        serwer.Maile_Stop();
        // Maile_Stop leaves mail switched off in the global parameters.
        Assert.False(Global.Parametry.MailEnabled);
        maile = Wiersze();
        Assert.Contains("Niepoprawny format", (string)maile[1]["error"]);
        Assert.Contains("Brak pliku wydruku", (string)maile[0]["error"]);

        int pierwszy = (int)maile[0]["ID"], drugi = (int)maile[1]["ID"];
        serwer.Maile_ResetujBlad(pierwszy);
        Assert.IsType<DBNull>(Wiersze()[0]["error"]);
        Assert.IsType<string>(Wiersze()[1]["error"]);
        serwer.Maile_ZmienAdres(drugi, "anna@example.com");
        Assert.Equal("anna@example.com", Wiersze()[1]["Adres e-mail"]);
        Assert.IsType<DBNull>(Wiersze()[1]["error"]);
        // An error is put on every row so that the reset-all call has something to clear.
        BazaTestowa.Sql("UPDATE dok_Email SET error = 'x'");
        serwer.Maile_ResetujWszystkieBledy();
        Assert.All(Wiersze(), w => Assert.IsType<DBNull>(w["error"]));

        serwer.Maile_UsunEmail(pierwszy);
        Assert.Equal(drugi, (int)Wiersze().Single()["ID"]);
        serwer.Maile_UsunWszystkie();
        Assert.Empty(Wiersze());
    }

    [Fact]
    public void BladBazyJestLogowanyIRzucany()
    {
        // The error log goes to a fresh temp file, so the check below sees only this test's entry.
        StaleMobilnySubiekt.Error_file = Path.GetTempFileName();
        Logger.WlaczLogowanie();
        Global.Parametry.Podmiot = "BrakTakiejBazy";
        Assert.ThrowsAny<Exception>(() => DokumentyEmail.Initialize());
        Assert.Contains("C_DB_EX", File.ReadAllText(StaleMobilnySubiekt.Error_file));
    }
}
