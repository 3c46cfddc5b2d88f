using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using MobilnySubiektSerwer;
using Obiekty;
using Xunit;

/// <summary>Kontrahenci na urzadzeniu przez nasluch (seed: 1 ALFA, 2 BETA, 3 KOWALSKI, 4 zablokowany; cecha 3 Mobilny: 1 i 3).</summary>
public class KontrahenciTests : IClassFixture<SerwerTestowy>
{
    /// <summary>
    /// The server is shared by all tests in the class, so each test logs in as its own device.
    /// </summary>
    private readonly SerwerTestowy serwer;

    public KontrahenciTests(SerwerTestowy serwer) { this.serwer = serwer; }

    static int[] Idy(DataTable t)
    {
        return t.Rows.Cast<DataRow>().Select(r => (int)r["Id"]).ToArray();
    }

    [Fact]
    public void SzukanieSzczegolyIPlatnosci()
    {
        Pda pda = serwer.Zalogowany("KH1");
        Assert.Equal(new ArrayList { 1, 1 }, pda.Daj<ArrayList>("FindKontrahent", "alfa sp", null, null, null, -2, -1, 10, 0));
        Assert.Equal(new[] { 1 }, Idy(pda.Daj<DataTable>("getMoreKontrahent", 0, false)));
        Assert.Equal(3, pda.Daj<DataTable>("getMoreKontrahent", 0, false).Columns.Count);
        Assert.Equal(new ArrayList { 1, 1 }, pda.Daj<ArrayList>("FindKontrahentInsTYNKT", "Kowal", 10, 0));
        // Cecha urzadzenia z okna zarzadzania ogranicza wyszukiwanie.
        var zarzadzanie = new MobilnySerwer(false);
        // Feature Mobilny is id 3, held by kontrahenci 1 and 3 only.
        zarzadzanie.Uzytkownicy_Modyfikuj(1, zarzadzanie.Kontrahenci_ZwrocCechy().Single(c => c.Nazwa == "Mobilny"), "KH1", new ArrayList { 1, 2 }, null, true, true, 0);
        Assert.Equal(3, pda.Daj<int>("GetCechaKh"));
        // Two kontrahenci match. With a page size of 1, page 1 holds kontrahent 3.
        Assert.Equal(new ArrayList { 2, 2 }, pda.Daj<ArrayList>("FindKontrahent", null, null, null, null, -2, -1, 1, 1));
        Assert.Equal(new[] { 3 }, Idy(pda.Daj<DataTable>("getMoreKontrahent", 1, false)));
        // With true the whole result is returned, and column 0 holds the id.
        Assert.Equal(new[] { 1, 3 }, pda.Daj<DataTable>("getMoreKontrahent", 0, true).Rows.Cast<DataRow>().Select(r => (int)r[0]));

        Kontrahent k = pda.Daj<Kontrahent>("ViewKontrahentDetails", 1);
        Assert.Equal("ALFA", k.Symbol);
        Assert.Equal("Alfa Sp. z o.o.", k.Nazwa);
        Assert.Equal(new[] { "22 111 22 33", "22 111 22 34" }, k.Telefony.Cast<Telefon>().Select(t => t.Numer).OrderBy(n => n));
        Assert.True(k.Telefony.Cast<Telefon>().Single(t => t.TelefonCzyFaks).Rodzaj == 3);
        Assert.Equal(1, k.RodzajKontaktu);
        Assert.Equal(14, k.Termin);
        Assert.Equal(2500m, k.KredytMaksWartoscSpoznionegoKredytu);
        Assert.Equal(new ArrayList { 1, 3 }, k.Cechy);
        Assert.Equal("Nowak", k.PodstawowyPracownikNazwisko);
        // Of 1730.50 in receivables, 1230.50 is overdue, in one document 30 days old.
        Assert.Equal(1730.50m, k.SumaNaleznosci);
        Assert.Equal(200m, k.SplatyNaleznosci);
        Assert.Equal(2, k.LiczbaKredytowanychDokumentow);
        Assert.Equal(new[] { 0m, 320.99m, 0m, 0m, 0m }, pda.Daj<DataTable>("SumyZINKontrahenta", 2).Rows.Cast<DataRow>().Select(r => (decimal)r[0]));

        PrzeterminowanePlatnosci p = pda.Daj<PrzeterminowanePlatnosci>("ZwrocInformacjeOPrzeterminowanychPlatnosciach", 1);
        Assert.Equal(1, p.LiczbaDokumentow);
        Assert.Equal(1230.50m, p.SumaNaleznosci);
        Assert.Equal(DateTime.Today.AddDays(-30), p.NajstarszyDokument.Date);
        Assert.Equal(0, pda.Daj<PrzeterminowanePlatnosci>("ZwrocInformacjeOPrzeterminowanychPlatnosciach", 2).LiczbaDokumentow);
    }

    [Fact]
    public void DodanieIZmiana()
    {
        Pda pda = serwer.Zalogowany("KH2", 2);
        Kontrahent k = new Kontrahent
        {
            Symbol = "NOWY", Nazwa = "Nowy klient", PelnaNazwa = "Nowy klient sp. j.", Ulica = "Nowa", NrDomu = "2", NrLokalu = "",
            Miejscowosc = "Gdańsk", KodPocztowy = "80-001", NIP = "5840000005", PESEL = "", REGON = "", Email = "nowy@example.com", WWW = "",
            Uwagi = "", Wojewodztwo = 1, RodzajKontaktu = 2, KredytMaksLiczbaDokumentow = 3, KredytMaksWartoscDokumentu = 1000.50m,
            Telefony = new ArrayList { new Telefon(false, 2, "500 600 700", "Komórka", true) }, Cechy = new ArrayList { 2 },
            PodstawowyPracownikImie = "Ewa", PodstawowyPracownikNazwisko = "Lis"
        };
        // Serwer w kulturze pl-PL (przecinek dziesietny) zapisuje ulamkowy limit wartosci dokumentu.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pl-PL");
        int id;
        try { id = pda.Daj<int>("addKontrahent", k); }
        finally { CultureInfo.DefaultThreadCurrentCulture = null; }
        // Ids 1 to 4 are taken by the seed.
        Assert.True(id > 4);
        Kontrahent zapisany = pda.Daj<Kontrahent>("ViewKontrahentDetails", id);
        Assert.Equal("Nowy klient", zapisany.Nazwa);
        Assert.Equal(2, zapisany.RodzajKontaktu);
        Assert.Equal(3, zapisany.KredytMaksLiczbaDokumentow);
        Assert.Equal(1000.50m, zapisany.KredytMaksWartoscDokumentu);
        Assert.Equal("500 600 700", ((Telefon)zapisany.Telefony[0]).Numer);
        Assert.Equal(new ArrayList { 2 }, zapisany.Cechy);
        Assert.Equal("Lis", zapisany.PodstawowyPracownikNazwisko);
        // Adding the same kontrahent a second time is refused.
        Assert.Contains("nie został dodany", Assert.Throws<Exception>(() => pda.Wywolaj("addKontrahent", k)).Message);

        // Polecenie bierze kontrahenta z argumentu 0, a kolejny parametr z argumentu 2.
        zapisany.Email = "inny@example.com";
        zapisany.Telefony = new ArrayList();
        // An empty phone list removes the saved phones, while fields that were not edited stay as
        // they were.
        Assert.True(pda.Daj<bool>("UpdateKontrahent", zapisany, null, 0));
        Kontrahent zmieniony = pda.Daj<Kontrahent>("ViewKontrahentDetails", id);
        Assert.Equal("inny@example.com", zmieniony.Email);
        Assert.Empty(zmieniony.Telefony);
        Assert.Equal("Nowy klient", zmieniony.Nazwa);
    }
}
