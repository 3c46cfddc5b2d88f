using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using MobilnySubiektSerwer;
using Obiekty;
using Xunit;
using static BazaTestowa;

/// <summary>Kolejki zmian kontrahentow, towarow (zmiana stanu jako osobny rodzaj) i zdjec dla urzadzenia; zmiany w bazie wpisuja do nich wyzwalacze z Resources.</summary>
public class SynchronizacjaTests : IClassFixture<SerwerTestowy>
{
    /// <summary>
    /// The fixture is shared, so each test logs in with its own device id.
    /// </summary>
    private readonly SerwerTestowy serwer;

    public SynchronizacjaTests(SerwerTestowy serwer) { this.serwer = serwer; }

    [Fact]
    public void KolejkaKontrahentow()
    {
        Pda pda = serwer.Zalogowany("SKH");
        Assert.Equal(new ArrayList { 3, 1 }, pda.Daj<ArrayList>("ZwrocIdyKontrahentow"));
        Assert.Equal(new ArrayList { 1, 2, 3 }, pda.Daj<ArrayList>("ZwrocPorcjeIdowKontrahentow", 0));
        // Portion 0 holds all three contractor ids, so portion 1 is empty.
        Assert.Empty(pda.Daj<ArrayList>("ZwrocPorcjeIdowKontrahentow", 1));

        Assert.True(pda.Daj<bool>("OznaczWszystkichKontrahentowDoSynchronizacji"));
        Assert.Equal(3, pda.Daj<int>("LiczbaKontrahentowDoAktualizacji"));
        KontrahentSyncInfo jeden = pda.Daj<KontrahentSyncInfo>("SprawdzCzyBylaZmiana", 2);
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.dod, jeden.TypZmiany);
        Assert.Equal("BETA", jeden.Kontrahent.Symbol);
        Assert.True(pda.Daj<bool>("PotwierdzAktualizacjeKontrahenta", jeden.Id, jeden.NrZmiany));
        // After confirmation the contractor has no pending change and is reported as nieok.
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.nieok, pda.Daj<KontrahentSyncInfo>("SprawdzCzyBylaZmiana", 2).TypZmiany);
        // Kolejna zmiana: polecenie najpierw potwierdza poprzednia (argumenty), potem zwraca nastepna.
        var pobrani = new List<string> { jeden.Kontrahent.Symbol };
        // The loop ends at nieok. Each call passes the previous Id and NrZmiany to confirm it.
        // BETA was confirmed above and is added by hand.
        for (KontrahentSyncInfo s = pda.Daj<KontrahentSyncInfo>("ZwrocKontrahentaDoAktualizacji"); s.TypZmiany != (int)KontrahentSyncInfo.RodzajZmianyEnum.nieok;
             s = pda.Daj<KontrahentSyncInfo>("ZwrocKontrahentaDoAktualizacji", s.Id, s.NrZmiany))
            pobrani.Add(s.Kontrahent.Symbol);
        Assert.Equal(new[] { "ALFA", "BETA", "KOWALSKI" }, pobrani.OrderBy(x => x));
        Assert.Equal(0, pda.Daj<int>("LiczbaKontrahentowDoAktualizacji"));

        // Zmiana w bazie po synchronizacji; zmiana w trakcie pobierania podnosi numer, wiec stare potwierdzenie jej nie usuwa.
        Sql("UPDATE kh__Kontrahent SET kh_EMail = 'nowy@beta.example' WHERE kh_Id = 2");
        Assert.Equal(1, pda.Daj<int>("LiczbaKontrahentowDoAktualizacji"));
        KontrahentSyncInfo zmiana = pda.Daj<KontrahentSyncInfo>("ZwrocKontrahentaDoAktualizacji");
        Assert.Equal("nowy@beta.example", zmiana.Kontrahent.Email);
        // This change arrives while the previous one is being fetched, so NrZmiany goes up by 1.
        // The entry is removed only when it is confirmed with the new number.
        Sql("UPDATE kh__Kontrahent SET kh_Uwagi = 'x' WHERE kh_Id = 2");
        KontrahentSyncInfo ponownie = pda.Daj<KontrahentSyncInfo>("ZwrocKontrahentaDoAktualizacji", zmiana.Id, zmiana.NrZmiany);
        Assert.Equal(zmiana.NrZmiany + 1, ponownie.NrZmiany);
        pda.Wywolaj("PotwierdzAktualizacjeKontrahenta", ponownie.Id, ponownie.NrZmiany);

        Sql("DELETE FROM kh__Kontrahent WHERE kh_Id = 3");
        // A new feature on contractor 1 counts as a change, so together with the deletion of
        // contractor 3 there are 2 pending changes.
        Sql("INSERT INTO kh_CechaKh (ck_IdKhnt, ck_IdCecha) VALUES (1, 2)");
        Assert.Equal(2, pda.Daj<int>("LiczbaKontrahentowDoAktualizacji"));
        KontrahentSyncInfo usuniety = pda.Daj<KontrahentSyncInfo>("SprawdzCzyBylaZmiana", 3);
        Assert.Equal((int)KontrahentSyncInfo.RodzajZmianyEnum.usu, usuniety.TypZmiany);
        Assert.Equal(3, usuniety.Kontrahent.id);
        Assert.Equal(new[] { 1, 2, 3 }, pda.Daj<KontrahentSyncInfo>("SprawdzCzyBylaZmiana", 1).Kontrahent.Cechy.Cast<int>().OrderBy(c => c));

        // Usuniecie uzytkownika mobilnego czysci jego kolejke.
        new MobilnySerwer(false).Uzytkownicy_Usun(1);
        Assert.Equal(0, pda.Daj<int>("LiczbaKontrahentowDoAktualizacji"));
    }

    [Fact]
    public void KolejkaTowarowIZdjec()
    {
        Pda pda = serwer.Zalogowany("STW", 2);
        Assert.Equal(new ArrayList { 5, 1 }, pda.Daj<ArrayList>("ZwrocIdyTowarow"));
        Assert.Equal(new ArrayList { 1, 2, 3, 4, 5 }, pda.Daj<ArrayList>("ZwrocPorcjeIdowTowarow", 0));
        Assert.True(pda.Daj<bool>("OznaczWszystkieTowaryDoSynchronizacji"));
        Assert.Equal(5, pda.Daj<int>("LiczbaTowarowDoAktualizacji"));
        TowarSyncInfo jeden = pda.Daj<TowarSyncInfo>("SprawdzCzyBylaZmianaTw", 4);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarZmieniony, jeden.TypZmiany);
        Assert.Equal("ZESTAW", jeden.Towar.Symbol);
        Assert.True(pda.Daj<bool>("PotwierdzAktualizacje", jeden.Id, jeden.NrZmiany));
        var pobrane = new List<int> { jeden.Towar.id };
        for (TowarSyncInfo s = pda.Daj<TowarSyncInfo>("ZwrocTowarDoAktualizacji"); s.TypZmiany != (int)TowarSyncInfo.RodzajZmianyEnum.BrakMoreTowarowDoAktualizacji;
             s = pda.Daj<TowarSyncInfo>("ZwrocTowarDoAktualizacji", s.Id, s.NrZmiany))
            pobrane.Add(s.Towar.id);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, pobrane.OrderBy(x => x));
        Assert.Equal(0, pda.Daj<int>("LiczbaTowarowDoAktualizacji"));

        // A stock change is queued as its own kind. In the fixture data the available quantity is
        // 5 below st_Stan: 60 gives 55, and 70 gives 65.
        Sql("UPDATE tw_Stan SET st_Stan = 60 WHERE st_TowId = 1 AND st_MagId = 1");
        Assert.Equal(1, pda.Daj<int>("LiczbaTowarowDoAktualizacji"));
        TowarSyncInfo stan = pda.Daj<TowarSyncInfo>("SprawdzCzyBylaZmianaTw", 1);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyAktualizacjaStanu, stan.TypZmiany);
        Assert.Equal(55m, stan.Towar.IloscDostepna);
        pda.Wywolaj("PotwierdzAktualizacje", stan.Id, stan.NrZmiany);

        // The name and stock changes on goods 1 merge into a single TowarZmieniony entry with
        // NrZmiany 2.
        Sql("UPDATE tw__Towar SET tw_Nazwa = 'Kawa mielona' WHERE tw_Id = 1");
        Sql("UPDATE tw_Stan SET st_Stan = 70 WHERE st_TowId = 1 AND st_MagId = 1");
        // Goods 5 leaving mobile sale is reported as deleted. Goods 6 is not queued, so the count
        // is 2.
        Sql("UPDATE tw__Towar SET tw_SprzedazMobilna = 0 WHERE tw_Id = 5");
        Sql("UPDATE tw__Towar SET tw_Nazwa = 'Archiwum' WHERE tw_Id = 6");
        Assert.Equal(2, pda.Daj<int>("LiczbaTowarowDoAktualizacji"));
        TowarSyncInfo zmieniony = pda.Daj<TowarSyncInfo>("SprawdzCzyBylaZmianaTw", 1);
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarZmieniony, zmieniony.TypZmiany);
        Assert.Equal(new object[] { "Kawa mielona", 65m, 2 }, new object[] { zmieniony.Towar.Nazwa, zmieniony.Towar.IloscDostepna, zmieniony.NrZmiany });
        Assert.Equal((int)TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyUsuniety, pda.Daj<TowarSyncInfo>("SprawdzCzyBylaZmianaTw", 5).TypZmiany);

        // Zdjecia: glowne zdjecie ma tylko towar 3.
        Assert.True(pda.Daj<bool>("OznaczWszystkieZdjeciaDoSynchronizacji"));
        Assert.Equal(1, pda.Daj<int>("LiczbaZdjecDoAktualizacji"));
        // The two 16s are the box the image is sized to.
        ZmianaZdjecia zdjecie = pda.Daj<ZmianaZdjecia>("ZwrocZdjecieDoAktualizacji", 16, 16);
        Assert.Equal(new[] { (int)ZmianaZdjeciaEnum.zmieniono, 3 }, new[] { zdjecie.ZmianaZdjeciaEnum, zdjecie.IdTowaru });
        Assert.NotEmpty(zdjecie.Zdejcie);
        pda.Wywolaj("PotwierdzAktualizacje", zdjecie.IdZmiany, zdjecie.NumerZmiany);
        Assert.Equal((int)ZmianaZdjeciaEnum.koniecZmian, pda.Daj<ZmianaZdjecia>("ZwrocZdjecieDoAktualizacji", 16, 16).ZmianaZdjeciaEnum);
        // With the photo id the device already holds, nothing has changed. With -1, the current
        // photo is reported as changed.
        Assert.Equal((int)ZmianaZdjeciaEnum.koniecZmian, pda.Daj<ZmianaZdjecia>("ZwrocZmianeZdjecia", 3, zdjecie.Id, 16, 16).ZmianaZdjeciaEnum);
        Assert.Equal((int)ZmianaZdjeciaEnum.zmieniono, pda.Daj<ZmianaZdjecia>("ZwrocZmianeZdjecia", 3, -1, 16, 16).ZmianaZdjeciaEnum);

        Sql("INSERT INTO tw_ZdjecieTw (zd_IdTowar, zd_Glowne, zd_Zdjecie) SELECT 1, 1, zd_Zdjecie FROM tw_ZdjecieTw WHERE zd_IdTowar = 3");
        // Moving the main photo from goods 3 to goods 1 queues two entries. Their order is not
        // fixed, so they are sorted before the comparison.
        Sql("DELETE FROM tw_ZdjecieTw WHERE zd_IdTowar = 3");
        Assert.Equal(2, pda.Daj<int>("LiczbaZdjecDoAktualizacji"));
        ZmianaZdjecia pierwsza = pda.Daj<ZmianaZdjecia>("ZwrocZdjecieDoAktualizacji", 16, 16);
        pda.Wywolaj("PotwierdzAktualizacje", pierwsza.IdZmiany, pierwsza.NumerZmiany);
        ZmianaZdjecia druga = pda.Daj<ZmianaZdjecia>("ZwrocZdjecieDoAktualizacji", 16, 16);
        Assert.Equal(new[] { "0:1", "1:3" }, new[] { pierwsza, druga }.Select(z => z.ZmianaZdjeciaEnum + ":" + z.IdTowaru).OrderBy(z => z));
        Assert.Equal((int)ZmianaZdjeciaEnum.usunieto, pda.Daj<ZmianaZdjecia>("ZwrocZmianeZdjecia", 3, zdjecie.Id, 16, 16).ZmianaZdjeciaEnum);

        // Zdjecie wieksze od pola szerszego niz wysokie miesci sie w nim w swoich proporcjach.
        pda.Wywolaj("PotwierdzAktualizacje", druga.IdZmiany, druga.NumerZmiany);
        var png = new MemoryStream();
        // A 200×100 image fitted into 40×30 is scaled by min(40/200, 30/100) = 0.2, which gives
        // 40×20.
        using (var obraz = new Bitmap(200, 100)) obraz.Save(png, ImageFormat.Png);
        // The PNG bytes are written into the column as a hex literal.
        Sql("UPDATE tw_ZdjecieTw SET zd_Zdjecie = 0x" + BitConverter.ToString(png.ToArray()).Replace("-", "") + " WHERE zd_IdTowar = 1");
        ZmianaZdjecia szeroka = pda.Daj<ZmianaZdjecia>("ZwrocZdjecieDoAktualizacji", 40, 30);
        using (var obraz = Image.FromStream(new MemoryStream(szeroka.Zdejcie)))
            Assert.Equal(new[] { 1, 40, 20 }, new[] { szeroka.IdTowaru, obraz.Width, obraz.Height });
    }
}
