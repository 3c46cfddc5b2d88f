using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MobilnySubiektSerwer;
using SerwerWspolne;
using Xunit;

/// <summary>Uzytkownicy mobilni przez wywolania zarzadzania MobilnySerwer (seed: operatorzy 1-3, cechy 1 Hurt, 3 Mobilny).</summary>
public class UzytkownicyTests : IClassFixture<BazaTestowa>
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own server; only the
    /// fixture is shared.
    /// </summary>
    private readonly MobilnySerwer serwer = new MobilnySerwer(false);

    /// <summary>
    /// Id -1 means no feature: it is stored as DBNull in um_Cecha but kept as -1 in the PDA map.
    /// </summary>
    public static readonly CechaKontrahenta Dowolna = new CechaKontrahenta { Id = -1, Nazwa = "(dowolna)" };

    DataRow Wiersz(int id)
    {
        return serwer.Uzytkownicy_ZwrocListe().Rows.Cast<DataRow>().Single(r => (int)r["Id"] == id);
    }

    [Fact]
    public void ModyfikacjaNumeracjaIUsuniecie()
    {
        CechaKontrahenta hurt = serwer.Kontrahenci_ZwrocCechy().Single(c => c.Id == 1);
        Assert.Equal("Hurt", hurt.Nazwa);
        serwer.Uzytkownicy_Modyfikuj(1, hurt, "PDA1", new ArrayList { 1, 2 }, new ArrayList { "FS", "PA" }, true, false, 3);
        Assert.Equal(new object[] { "PDA1", 1, true, false, 3 }, new[] { "ID_PDA", "um_Cecha", "OfflineOk", "PodgladInnychOk", "blokada" }.Select(k => Wiersz(1)[k]));
        // userIdPdaAndCecha is static, so this check reads state shared by all server instances.
        Assert.Equal(1, MobilnySerwer.userIdPdaAndCecha["PDA1"]);
        Assert.Equal(new ArrayList { "FS", "PA" }, serwer.Uzytkownicy_ZwrocUstawieniaNumeracji(1));

        // A second modification replaces the numbering list rather than appending to it.
        serwer.Uzytkownicy_Modyfikuj(1, Dowolna, "PDA2", new ArrayList { 3 }, new ArrayList { "FV" }, false, true, 0);
        Assert.Equal(new object[] { "PDA2", DBNull.Value }, new[] { Wiersz(1)["ID_PDA"], Wiersz(1)["um_Cecha"] });
        Assert.Equal(-1, MobilnySerwer.userIdPdaAndCecha["PDA2"]);
        Assert.Equal(new ArrayList { "FV" }, serwer.Uzytkownicy_ZwrocUstawieniaNumeracji(1));

        // Removal keeps the user row and clears only the PDA id and the numbering.
        serwer.Uzytkownicy_Usun(1);
        Assert.Equal(DBNull.Value, Wiersz(1)["ID_PDA"]);
        Assert.Empty(serwer.Uzytkownicy_ZwrocUstawieniaNumeracji(1));
    }
}

/// <summary>Widocznosc cen: domyslne, uzytkownika, wszyscy i wybrani (filtr: LogowanieTests).</summary>
public class CenyTests : IClassFixture<BazaTestowa>
{
    static int[] Widoczne(DataTable t)
    {
        return t.Rows.Cast<DataRow>().Where(r => (bool)r["Widocznosc"]).Select(r => (int)r["ID"]).ToArray();
    }

    [Fact]
    public void WidocznoscCen()
    {
        var s = new MobilnySerwer(false);
        // By default prices 1 to 10 are all visible; hiding 1 and 10 leaves 2 to 9.
        Assert.Equal(Enumerable.Range(1, 10), s.Ceny_GetDomyslnie().Cast<int>());
        s.Ceny_SetDomyslne(new Dictionary<int, bool> { { 1, false }, { 10, false } });
        Assert.Equal(Enumerable.Range(2, 8), s.Ceny_GetDomyslnie().Cast<int>());
        Assert.Equal(10, s.Ceny_GetIDy().Count);
        Assert.Equal(2, s.Ceny_GetNazwy()[s.Ceny_GetIDy()[2]]);

        // The fourth argument sets the prices this user sees; the numbering list may be null.
        s.Uzytkownicy_Modyfikuj(1, UzytkownicyTests.Dowolna, "A", new ArrayList { 1, 2 }, null, true, true, 0);
        s.Uzytkownicy_Modyfikuj(2, UzytkownicyTests.Dowolna, "B", new ArrayList { 2 }, null, true, true, 0);
        Assert.Equal(new[] { 1, 2 }, Widoczne(s.Ceny_GetCenyUzytkownika(1)));
        // Only prices visible to every user are marked, so {1,2} and {2} give {2}.
        Assert.Equal(new[] { 2 }, Widoczne(s.Ceny_GetWszyscy()));
        s.Ceny_SetWybrani(new[] { 2 }, new Dictionary<int, bool> { { 1, true }, { 5, true } });
        // Selected users intersect the same way: user 1 has {1,2}, user 2 now {1,2,5}.
        Assert.Equal(new[] { 1, 2 }, Widoczne(s.Ceny_GetWybrani(new[] { 1, 2 })));
        Assert.Equal(new[] { 1, 2, 5 }, Widoczne(s.Ceny_GetCenyUzytkownika(2)));

        // Hiding for everyone overrides the grants to user 2, which keeps only price 5.
        s.Ceny_SetWszyscy(new Dictionary<int, bool> { { 1, false }, { 2, false } });
        Assert.Empty(Widoczne(s.Ceny_GetCenyUzytkownika(1)));
        Assert.Equal(new[] { 5 }, Widoczne(s.Ceny_GetCenyUzytkownika(2)));
    }
}
