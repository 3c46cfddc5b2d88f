using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using libraryForClientAndServer;
using SubiektGTDatabase;
using Xunit;

/// <summary>Uzytkownicy mobilni, jak nimi zarzadza MobilnySerwer (GlobalConnections.users).</summary>
public class UzytkownicyTests : IClassFixture<BazaTestowa>
{
    /// <summary>Aktywni operatorzy podmiotu.</summary>
    public static int[] Operatorzy()
    {
        return GlobalConnections.users.listaUzytkownikowPodmiotu(Global.Parametry.Podmiot).Rows.Cast<DataRow>().Where(r => (bool)r["Status"]).Select(r => (int)r["Id"]).ToArray();
    }

    static DataRow Wiersz(int id)
    {
        return GlobalConnections.users.listaUzytkownikowPodmiotu(Global.Parametry.Podmiot).Rows.Cast<DataRow>().Single(r => (int)r["Id"] == id);
    }

    [Fact]
    public void DodajListaZmienNumeracjaUsun()
    {
        var u = GlobalConnections.users;
        string p = Global.Parametry.Podmiot;
        int id = Operatorzy()[0];
        DataRow cecha = new ConnectionAPI().GetKontrahenciCechy().Rows[0];

        u.addMobileUser(id, p, (string)cecha[1], "PDA1", new ArrayList { 1, 2 }, new ArrayList { "FS", "PA" }, true, false, 3);
        Assert.Equal("PDA1", Wiersz(id)["ID_PDA"]);
        Assert.Equal(cecha[0], Wiersz(id)["um_Cecha"]);
        Assert.Equal(new[] { id }, u.listaUzytkownikowMobilnychPodmiotu(p).Rows.Cast<DataRow>().Select(r => (int)r["Id"]));
        Assert.Equal(new ArrayList { "FS", "PA" }, u.UstawieniaNumeracji(p, id));
        DataRow login = u.loguj("PDA1", p).Rows[0];
        Assert.Equal(id, login["Id"]);
        Assert.Equal(3, login["blokada"]);
        Assert.NotNull(u.usersPass("PDA1", p));

        u.updateMobileUser(p, id, "(dowolna)", "PDA2", new ArrayList { 3 }, new ArrayList { "FV" }, false, true, 0);
        u.changeID(id, "PDA3", p);
        Assert.Equal(DBNull.Value, Wiersz(id)["um_Cecha"]);
        Assert.Equal(0, u.loguj("PDA2", p).Rows.Count);
        Assert.Equal(1, u.loguj("PDA3", p).Rows.Count);
        Assert.Equal(new ArrayList { "FV" }, u.UstawieniaNumeracji(p, id));

        u.removeMobileUser(id, p);
        Assert.Equal(DBNull.Value, Wiersz(id)["ID_PDA"]);
        Assert.Null(u.usersPass("PDA3", p));
        Assert.Empty(u.UstawieniaNumeracji(p, id));
    }
}

/// <summary>Widocznosc cen: domyslne, uzytkownika, wszyscy/wybrani i filtr.</summary>
public class CenyTests : IClassFixture<BazaTestowa>
{
    static int[] Widoczne(DataTable t)
    {
        return t.Rows.Cast<DataRow>().Where(r => (bool)r["Widocznosc"]).Select(r => (int)r["ID"]).ToArray();
    }

    [Fact]
    public void WidocznoscCen()
    {
        var u = GlobalConnections.users;
        string p = Global.Parametry.Podmiot;
        Assert.Equal(Enumerable.Range(1, 10), u.GetCenyDomyslnie(p).Cast<int>());
        u.SetCenyDomyslne(new Dictionary<int, bool> { { 1, false }, { 10, false } }, p);
        Assert.Equal(Enumerable.Range(2, 8), u.GetCenyDomyslnie(p).Cast<int>());
        Assert.Equal(10, u.GetCeny_ID(p).Count);
        Assert.Equal(2, u.GetCeny_String(p)[u.GetCeny_ID(p)[2]]);

        int a = UzytkownicyTests.Operatorzy()[0], b = UzytkownicyTests.Operatorzy()[1];
        u.addMobileUser(a, p, "(dowolna)", "A", new ArrayList { 1, 2 }, null, true, true, 0);
        u.addMobileUser(b, p, "(dowolna)", "B", new ArrayList { 2 }, null, true, true, 0);
        Assert.Equal(new[] { 1, 2 }, Widoczne(u.GetCenyUzytkownika(a, p)));
        Assert.Equal(new[] { 2 }, Widoczne(u.GetCenyWszyscy(p)));
        u.SetCenyWybrani(new[] { b }, new Dictionary<int, bool> { { 1, true }, { 5, true } }, p);
        Assert.Equal(new[] { 1, 2 }, Widoczne(u.GetCenyWybrani(new[] { a, b }, p)));
        Assert.Equal(new[] { 1, 2, 5 }, Widoczne(u.GetCenyUzytkownika(b, p)));

        u.SetCenyWszyscy(new Dictionary<int, bool> { { 1, false }, { 2, false } }, p);
        Assert.Empty(Widoczne(u.GetCenyUzytkownika(a, p)));
        Assert.True(u.GetCenyWybraneEnabled(p));
        Assert.False(u.SprawdzCenyUzytkownika(a, p));
        Assert.True(u.SprawdzCenyUzytkownika(b, p));
        u.SetCenyWybraneEnabled(p, false);
        Assert.False(u.GetCenyWybraneEnabled(p));
        Assert.True(u.SprawdzCenyUzytkownika(a, p));
    }
}
