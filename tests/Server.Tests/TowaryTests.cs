using System.Collections;
using System.Data;
using System.Linq;
using Obiekty;
using Xunit;

/// <summary>
/// Towary na urzadzeniu przez nasluch (seed, magazyn 1: 1 KAWA-500, 2 HERBATA w opakowaniach po 3, 3 CZEKOLADA ze zdjeciem,
/// 4 ZESTAW z 1 i 2x3, 5 WODA bez stanu, 6 poza sprzedaza mobilna).
/// </summary>
public class TowaryTests : IClassFixture<SerwerTestowy>
{
    private readonly SerwerTestowy serwer;

    public TowaryTests(SerwerTestowy serwer) { this.serwer = serwer; }

    static object[] Kolumna(DataTable t, string nazwa)
    {
        return t.Rows.Cast<DataRow>().Select(r => r[nazwa]).ToArray();
    }

    [Fact]
    public void SzukanieSzczegolyKompletIStany()
    {
        Pda pda = serwer.Zalogowany("TW1");
        // The reply pairs a hit count with a page count; at ten rows per page the single match
        // gives one page.
        Assert.Equal(new ArrayList { 1, 1 }, pda.Daj<ArrayList>("FindTowar", "kawa", -1, -2, null, 10, false, 0, 2, false));
        DataRow kawa = pda.Daj<DataTable>("getMoreTowar", 0).Rows[0];
        Assert.Equal(new object[] { "KAWA-500", 45m, 5m, 1, 36m }, new[] { kawa["Symbol"], kawa["IloscDostepna"], kawa["IloscZarezerwowana"], kawa["Id"], kawa["Cena"] });
        // At two rows per page the four matches fill two pages in symbol order; goods 5 and 6 are
        // not among them.
        Assert.Equal(new ArrayList { 4, 2 }, pda.Daj<ArrayList>("FindTowar", null, -1, -2, null, 2, true, 0, 1, true));
        DataTable strona = pda.Daj<DataTable>("getMoreTowar", 0);
        Assert.Equal(new object[] { 3, 2 }, Kolumna(strona, "Id"));
        Assert.Equal(new object[] { 5.94m, 14.76m }, Kolumna(strona, "Cena"));
        Assert.Equal(30m, strona.Rows[1]["IloscDostepna"]);
        Assert.Equal(new object[] { 1, 4 }, Kolumna(pda.Daj<DataTable>("getMoreTowar", 1), "Id"));
        Assert.Equal(new ArrayList { 1, 1 }, pda.Daj<ArrayList>("FindTowarInsTYNKT", "Herb", 10, true, 0, 1, false));
        Assert.Equal(2, pda.Daj<DataTable>("getMoreTowar", 0).Rows[0]["Id"]);

        Towar t = pda.Daj<Towar>("ViewTowarDetails", 1);
        Assert.Equal("Kawa ziarnista 500 g", t.Nazwa);
        Assert.Equal(45m, t.IloscDostepna);
        // Equals the Cena of 36 returned for the same good by the first search.
        Assert.Equal(36m, ((Cena)t.Ceny[2]).netto);
        Assert.Equal(new ArrayList { "2000000000015" }, t.KodyKreskowe);
        Assert.Equal(new ArrayList { 1 }, t.Cechy);
        Assert.Equal("Czerwona", t.FlagaWlasna.Tekst);
        Assert.True(pda.Daj<Towar>("ViewTowarDetails", 3).ZdjecieId > 0);

        Assert.Equal(3, pda.Daj<int>("ZwrocIdTowaru", "2000000000039"));
        Assert.Equal(2, pda.Daj<int>("ZwrocIdTowaru", "5901234123464"));
        // An unknown barcode yields -1 rather than an exception.
        Assert.Equal(-1, pda.Daj<int>("ZwrocIdTowaru", "0000"));

        DataTable komplet = pda.Daj<DataTable>("ViewKompletDetails", 4);
        Assert.Equal(new object[] { "KAWA-500", "CZEKOLADA" }, Kolumna(komplet, "symbol"));
        Assert.Equal(new object[] { 1m, 2m }, Kolumna(komplet, "ilosc"));

        Assert.Equal(1, pda.Daj<int>("StanyTowarow"));
        DataTable stany = pda.Daj<DataTable>("GetMoreStany", 0);
        // Row order is not asserted, hence the sort; good 6 never appears in the stock list.
        Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, Kolumna(stany, "Id").OrderBy(i => (int)i));
        Assert.Equal(30m, stany.Rows.Cast<DataRow>().Single(r => (int)r["Id"] == 2)["IloscDostepna"]);
        // A page past the reported count comes back empty rather than failing.
        Assert.Equal(0, pda.Daj<DataTable>("GetMoreStany", 1).Rows.Count);
    }
}
