using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using libraryForClientAndServer;
using Kontrahenci;
using Obiekty;
using serwer.test;
using SubiektGTDatabase;
using Towary;
using Xunit;

/// <summary>Kolejka zmian kontrahentow dla urzadzenia; zmiany w bazie wpisuja do niej wyzwalacze z Resources.</summary>
public class SynchronizacjaKontrahentowTests : IClassFixture<BazaTestowa>
{
    public static void Sql(string sql)
    {
        new ConnectionAPI().RunSQL(sql, Global.Parametry.Podmiot);
    }

    [Fact]
    public void KolejkaKontrahentow()
    {
        long tics = SesjaUrzadzenia.Otworz("SKH");
        KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI("SKH", tics);

        Assert.Equal(new ArrayList { 3, 1 }, api.ZwrocIdyKontrahentow());
        Assert.Equal(new ArrayList { 1, 2, 3 }, api.ZwrocPorcjeIdowKontrahentow(0));
        Assert.Empty(api.ZwrocPorcjeIdowKontrahentow(1));

        Assert.True(api.OznaczWszystkichKontrahentowDoSynchronizacji());
        Assert.Equal(3, api.LiczbaKontrahentowDoAktualizacji());
        KontrahentSyncInfo jeden = api.ZwrocKontrahentaDoAktualizacji(2);
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.dod, jeden.TypZmiany);
        Assert.Equal("BETA", jeden.Kontrahent.Symbol);
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.nieok, api.ZwrocKontrahentaDoAktualizacji(2).TypZmiany);
        var pobrani = new List<string> { jeden.Kontrahent.Symbol };
        api.PotwierdzAktualizacjeKontrahenta(jeden.Id, jeden.NrZmiany);
        for (KontrahentSyncInfo s; (s = api.ZwrocKontrahentaDoAktualizacji(null)).TypZmiany != (int)KontrahentSyncInfo.RodzajZmianyEnum.nieok; )
        {
            pobrani.Add(s.Kontrahent.Symbol);
            api.PotwierdzAktualizacjeKontrahenta(s.Id, s.NrZmiany);
        }
        Assert.Equal(new[] { "ALFA", "BETA", "KOWALSKI" }, pobrani.OrderBy(x => x));
        Assert.Equal(0, api.LiczbaKontrahentowDoAktualizacji());

        // Zmiana w bazie po synchronizacji; zmiana w trakcie pobierania podnosi numer, wiec stare potwierdzenie jej nie usuwa.
        Sql("UPDATE kh__Kontrahent SET kh_EMail = 'nowy@beta.example' WHERE kh_Id = 2");
        Assert.Equal(1, api.LiczbaKontrahentowDoAktualizacji());
        KontrahentSyncInfo zmiana = api.ZwrocKontrahentaDoAktualizacji(null);
        Assert.Equal("nowy@beta.example", zmiana.Kontrahent.Email);
        Sql("UPDATE kh__Kontrahent SET kh_Uwagi = 'x' WHERE kh_Id = 2");
        api.PotwierdzAktualizacjeKontrahenta(zmiana.Id, zmiana.NrZmiany);
        KontrahentSyncInfo ponownie = api.ZwrocKontrahentaDoAktualizacji(null);
        Assert.Equal(zmiana.NrZmiany + 1, ponownie.NrZmiany);
        api.PotwierdzAktualizacjeKontrahenta(ponownie.Id, ponownie.NrZmiany);

        Sql("DELETE FROM kh__Kontrahent WHERE kh_Id = 3");
        Sql("INSERT INTO kh_CechaKh (ck_IdKhnt, ck_IdCecha) VALUES (1, 2)");
        Assert.Equal(2, api.LiczbaKontrahentowDoAktualizacji());
        KontrahentSyncInfo usuniety = api.ZwrocKontrahentaDoAktualizacji(3);
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.usu, usuniety.TypZmiany);
        Assert.Equal(3, usuniety.Kontrahent.id);
        Assert.Equal(new[] { 1, 2, 3 }, api.ZwrocKontrahentaDoAktualizacji(1).Kontrahent.Cechy.Cast<int>().OrderBy(c => c));

        // Usuniecie uzytkownika mobilnego czysci jego kolejke.
        GlobalConnections.users.removeMobileUser(1, Global.Parametry.Podmiot);
        Assert.Equal(0, api.LiczbaKontrahentowDoAktualizacji());
    }
}

/// <summary>Kolejki zmian towarow (zmiana stanu jako osobny rodzaj) i zdjec.</summary>
public class SynchronizacjaTowarowTests : IClassFixture<BazaTestowa>
{
    [Fact]
    public void KolejkaTowarowIZdjec()
    {
        long tics = SesjaUrzadzenia.Otworz("STW");
        TowaryAPI api = DataBaseProvider.getTowaryAPI("STW", tics);

        Assert.Equal(new ArrayList { 5, 1 }, api.ZwrocIdyTowarow());
        Assert.Equal(new ArrayList { 1, 2, 3, 4, 5 }, api.ZwrocPorcjeIdow(0));
        Assert.True(api.OznaczWszystkieTowaryDoSynchronizacji());
        Assert.Equal(5, api.LiczbaTowarowDoAktualizacji());
        TowarSyncInfo jeden = api.ZwrocTowarDoAktualizacji(4);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarZmieniony, jeden.TypZmiany);
        Assert.Equal("ZESTAW", jeden.Towar.Symbol);
        var pobrane = new List<int> { jeden.Towar.id };
        api.PotwierdzAktualizacje(jeden.Id, jeden.NrZmiany);
        for (TowarSyncInfo s; (s = api.ZwrocTowarDoAktualizacji(null)).TypZmiany != (int)TowarSyncInfo.RodzajZmianyEnum.BrakMoreTowarowDoAktualizacji; )
        {
            pobrane.Add(s.Towar.id);
            api.PotwierdzAktualizacje(s.Id, s.NrZmiany);
        }
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, pobrane.OrderBy(x => x));
        Assert.Equal(0, api.LiczbaTowarowDoAktualizacji());

        SynchronizacjaKontrahentowTests.Sql("UPDATE tw_Stan SET st_Stan = 60 WHERE st_TowId = 1 AND st_MagId = 1");
        Assert.Equal(1, api.LiczbaTowarowDoAktualizacji());
        TowarSyncInfo stan = api.ZwrocTowarDoAktualizacji(1);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyAktualizacjaStanu, stan.TypZmiany);
        Assert.Equal(55m, stan.Towar.IloscDostepna);
        api.PotwierdzAktualizacje(stan.Id, stan.NrZmiany);

        SynchronizacjaKontrahentowTests.Sql("UPDATE tw__Towar SET tw_Nazwa = 'Kawa mielona' WHERE tw_Id = 1");
        SynchronizacjaKontrahentowTests.Sql("UPDATE tw_Stan SET st_Stan = 70 WHERE st_TowId = 1 AND st_MagId = 1");
        SynchronizacjaKontrahentowTests.Sql("UPDATE tw__Towar SET tw_SprzedazMobilna = 0 WHERE tw_Id = 5");
        SynchronizacjaKontrahentowTests.Sql("UPDATE tw__Towar SET tw_Nazwa = 'Archiwum' WHERE tw_Id = 6");
        Assert.Equal(2, api.LiczbaTowarowDoAktualizacji());
        TowarSyncInfo zmieniony = api.ZwrocTowarDoAktualizacji(1);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarZmieniony, zmieniony.TypZmiany);
        Assert.Equal(new object[] { "Kawa mielona", 65m, 2 }, new object[] { zmieniony.Towar.Nazwa, zmieniony.Towar.IloscDostepna, zmieniony.NrZmiany });
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyUsuniety, api.ZwrocTowarDoAktualizacji(5).TypZmiany);

        // Zdjecia: glowne zdjecie ma tylko towar 3.
        Assert.True(api.OznaczWszystkieZdjeciaDoSynchronizacji());
        Assert.Equal(1, api.LiczbaZdjecDoAktualizacji());
        ZmianaZdjecia zdjecie = api.ZwrocZdjecieDoAktualizacji(null, 16, 16);
        Assert.Equal(new[] { 0, 3 }, new[] { zdjecie.ZmianaZdjeciaEnum, zdjecie.IdTowaru });
        Assert.NotEmpty(zdjecie.Zdejcie);
        api.PotwierdzAktualizacje(zdjecie.IdZmiany, zdjecie.NumerZmiany);
        Assert.Equal(2, api.ZwrocZdjecieDoAktualizacji(null, 16, 16).ZmianaZdjeciaEnum);
        Assert.Equal(2, api.ZwrocZmianeZdjecia(3, zdjecie.Id, 16, 16).ZmianaZdjeciaEnum);
        Assert.Equal(0, api.ZwrocZmianeZdjecia(3, -1, 16, 16).ZmianaZdjeciaEnum);

        SynchronizacjaKontrahentowTests.Sql("INSERT INTO tw_ZdjecieTw (zd_IdTowar, zd_Glowne, zd_Zdjecie) SELECT 1, 1, zd_Zdjecie FROM tw_ZdjecieTw WHERE zd_IdTowar = 3");
        SynchronizacjaKontrahentowTests.Sql("DELETE FROM tw_ZdjecieTw WHERE zd_IdTowar = 3");
        Assert.Equal(2, api.LiczbaZdjecDoAktualizacji());
        ZmianaZdjecia nowe = api.ZwrocZdjecieDoAktualizacji(1, 16, 16), usuniete = api.ZwrocZdjecieDoAktualizacji(3, 16, 16);
        Assert.Equal(new[] { 0, 1 }, new[] { nowe.ZmianaZdjeciaEnum, usuniete.ZmianaZdjeciaEnum });
        Assert.Equal(1, api.ZwrocZmianeZdjecia(3, zdjecie.Id, 16, 16).ZmianaZdjeciaEnum);
    }
}
