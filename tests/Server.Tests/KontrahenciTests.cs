using System;
using System.Collections;
using System.Data;
using System.Linq;
using Kontrahenci;
using Obiekty;
using serwer.test;
using Xunit;

/// <summary>Kontrahenci na urzadzeniu (seed: 1 ALFA, 2 BETA, 3 KOWALSKI, 4 zablokowany).</summary>
public class KontrahenciTests : IClassFixture<BazaTestowa>
{
    static int[] Idy(DataTable t)
    {
        return t.Rows.Cast<DataRow>().Select(r => (int)r["Id"]).ToArray();
    }

    [Fact]
    public void SzukanieSzczegolyIPlatnosci()
    {
        long tics = SesjaUrzadzenia.Otworz("KH1");
        KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI("KH1", tics);

        Assert.Equal(new ArrayList { 1, 1 }, api.FindKontrahent("alfa sp", null, null, null, -2, -1, 10, -1, 0));
        Assert.Equal(new[] { 1 }, Idy(api.GetMoreKontrahent(0, false)));
        Assert.Equal(new ArrayList { 2, 2 }, api.FindKontrahent(null, null, null, null, -2, 3, 1, -1, 1));
        Assert.Equal(new[] { 3 }, Idy(api.GetMoreKontrahent(1, false)));
        Assert.Equal(new[] { 1, 3 }, api.GetMoreKontrahent(0, true).Rows.Cast<DataRow>().Select(r => (int)r[0]));
        Assert.Equal(new ArrayList { 1, 1 }, api.FindKontrahentInsTYNKT("Kowal", 10, -1, 0));
        Assert.Equal(3, api.GetMoreKontrahent(0, false).Columns.Count);

        Kontrahent k = api.ViewKontrahentDetails(1);
        Assert.Equal("ALFA", k.Symbol);
        Assert.Equal("Alfa Sp. z o.o.", k.Nazwa);
        Assert.Equal(new[] { "22 111 22 33", "22 111 22 34" }, k.Telefony.Cast<Telefon>().Select(t => t.Numer).OrderBy(n => n));
        Assert.True(k.Telefony.Cast<Telefon>().Single(t => t.TelefonCzyFaks).Rodzaj == 3);
        Assert.Equal(1, k.RodzajKontaktu);
        Assert.Equal(14, k.Termin);
        Assert.Equal(2500m, k.KredytMaksWartoscSpoznionegoKredytu);
        Assert.Equal(new ArrayList { 1, 3 }, k.Cechy);
        Assert.Equal("Nowak", k.PodstawowyPracownikNazwisko);
        Assert.Equal(1730.50m, k.SumaNaleznosci);
        Assert.Equal(200m, k.SplatyNaleznosci);
        Assert.Equal(2, k.LiczbaKredytowanychDokumentow);
        Assert.Equal(new[] { 0m, 320.99m, 0m, 0m, 0m }, api.SumyZobowiazanINaleznosci(2).Rows.Cast<DataRow>().Select(r => (decimal)r[0]));

        PrzeterminowanePlatnosci p = api.ZwrocInformacjeOPrzeterminowanychPlatnosciach(1);
        Assert.Equal(1, p.LiczbaDokumentow);
        Assert.Equal(1230.50m, p.SumaNaleznosci);
        Assert.Equal(DateTime.Today.AddDays(-30), p.NajstarszyDokument.Date);
        Assert.Equal(0, api.ZwrocInformacjeOPrzeterminowanychPlatnosciach(2).LiczbaDokumentow);
    }

    [Fact]
    public void DodanieIZmiana()
    {
        long tics = SesjaUrzadzenia.Otworz("KH2", 2);
        KontrahenciAPI api = DataBaseProvider.getKontrahenciAPI("KH2", tics);
        Kontrahent k = new Kontrahent
        {
            Symbol = "NOWY", Nazwa = "Nowy klient", PelnaNazwa = "Nowy klient sp. j.", Ulica = "Nowa", NrDomu = "2", NrLokalu = "",
            Miejscowosc = "Gdańsk", KodPocztowy = "80-001", NIP = "5840000005", PESEL = "", REGON = "", Email = "nowy@example.com", WWW = "",
            Uwagi = "", Wojewodztwo = 1, RodzajKontaktu = 2, KredytMaksLiczbaDokumentow = 3, KredytMaksWartoscDokumentu = 1000,
            Telefony = new ArrayList { new Telefon(false, 2, "500 600 700", "Komórka", true) }, Cechy = new ArrayList { 2 },
            PodstawowyPracownikImie = "Ewa", PodstawowyPracownikNazwisko = "Lis"
        };
        int id = api.AddKontrahent(k);
        Assert.True(id > 4);
        Kontrahent zapisany = api.ViewKontrahentDetails(id);
        Assert.Equal("Nowy klient", zapisany.Nazwa);
        Assert.Equal(2, zapisany.RodzajKontaktu);
        Assert.Equal(3, zapisany.KredytMaksLiczbaDokumentow);
        Assert.Equal(1000m, zapisany.KredytMaksWartoscDokumentu);
        Assert.Equal("500 600 700", ((Telefon)zapisany.Telefony[0]).Numer);
        Assert.Equal(new ArrayList { 2 }, zapisany.Cechy);
        Assert.Equal("Lis", zapisany.PodstawowyPracownikNazwisko);
        Assert.Throws<Exception>(() => api.AddKontrahent(k));

        zapisany.Email = "inny@example.com";
        zapisany.Telefony = new ArrayList();
        api.UpdateKontrahent(zapisany, 0);
        Kontrahent zmieniony = api.ViewKontrahentDetails(id);
        Assert.Equal("inny@example.com", zmieniony.Email);
        Assert.Empty(zmieniony.Telefony);
        Assert.Equal("Nowy klient", zmieniony.Nazwa);
    }
}
