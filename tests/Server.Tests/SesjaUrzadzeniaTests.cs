using System;
using System.Collections.Generic;
using System.Data;
using DbManLib;
using libraryForClientAndServer;
using SubiektGTDatabase;
using serwer.test;
using Xunit;

/// <summary>Sesja urzadzenia tak, jak otwiera ja loguj w RemoteObject: konto mobilne operatora i DataBaseProvider.addNewDataBase.</summary>
public static class SesjaUrzadzenia
{
    /// <summary>Zaklada konto mobilne operatora (seed: 1 = Jan Kowalski) i otwiera sesje; zwraca numer sesji.</summary>
    public static long Otworz(string idPda, int operatorId = 1)
    {
        string p = Global.Parametry.Podmiot;
        GlobalConnections.users.addMobileUser(operatorId, p, "(dowolna)", idPda, null, null, true, true, 0);
        DataRow u = GlobalConnections.users.loguj(idPda, p).Rows[0];
        string pass = GlobalConnections.users.usersPass(idPda, p);
        long tics = DateTime.Now.Ticks;
        DataBaseProvider.addNewDataBase(p, (string)u["Imie"], (string)u["Nazwisko"], (int)u["Id"], idPda, pass, new CoScramblerClass().Decode(pass, 16), tics);
        return tics;
    }
}

public class SesjaUrzadzeniaTests : IClassFixture<BazaTestowa>
{
    [Fact]
    public void SesjaSprawdzaNumerISieKonczy()
    {
        long tics = SesjaUrzadzenia.Otworz("SESJA1");
        Assert.NotNull(DataBaseProvider.getKontrahenciAPI("SESJA1", tics));
        Assert.NotNull(DataBaseProvider.getTowaryAPI("SESJA1", tics));
        Assert.Equal(0, DataBaseProvider.GetUserInfo("SESJA1", tics));
        Assert.Contains("Jan Kowalski", DataBaseProvider.GetActiveUsers());
        Assert.Throws<Exception>(() => DataBaseProvider.getKontrahenciAPI("SESJA1", tics + 1));
        Assert.Throws<Exception>(() => DataBaseProvider.getTowaryAPI("SESJA1", tics - 1));
        Assert.Throws<Exception>(() => DataBaseProvider.GetUserInfo("SESJA1", tics + 1));

        // Ponowne logowanie: skrypty juz sa w bazie (pierwszy konczy sie bledem), sesja powstaje i tak.
        long nowa = tics + 1000;
        DataBaseProvider.addNewDataBase(Global.Parametry.Podmiot, "Jan", "Kowalski", 1, "SESJA1", null, null, nowa);
        Assert.Throws<Exception>(() => DataBaseProvider.getTowaryAPI("SESJA1", tics));
        Assert.Equal(1, DataBaseProvider.getTowaryAPI("SESJA1", nowa).GetID("5901234123457"));

        DataBaseProvider.deleteDataBase("SESJA1");
        Assert.Throws<KeyNotFoundException>(() => DataBaseProvider.getKontrahenciAPI("SESJA1", nowa));
        Assert.Equal(0, DataBaseProvider.GetUserInfo("SESJA1", nowa));
    }
}
