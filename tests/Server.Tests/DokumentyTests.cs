using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using libraryForClientAndServer;
using Obiekty;
using poczta;
using serwer.test;
using SerwerWspolneNamespace;
using Sprzedaz;
using SubiektGTDatabase;
using Xunit;

/// <summary>
/// Dokumenty, KP, wydruki, e-mail i slowniki tak, jak wola je RemoteObject (seed: kontrahent 1 ALFA,
/// towary 1-3, VAT 1 = 23%, 2 = 8%). Kazdy test ma wlasna baze, bo numery dokumentow rosna.
/// </summary>
public class DokumentyTests
{
    static readonly int Rok = DateTime.Today.Year;

    static void Sql(string sql) { new ConnectionAPI().RunSQL(sql, Global.Parametry.Podmiot); }

    static DokumentyAPI Api(string pda) { return DataBaseProvider.getDokumentyAPI(pda, SesjaUrzadzenia.Otworz(pda)); }

    /// <summary>Serwer SMTP z pakietu netDumbster (tests/SmtpTestowy, pod .NET) na 127.0.0.1:port; konczy sie po zamknieciu wejscia.</summary>
    static Process SerwerSmtp(int port, string katalog)
    {
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "SmtpTestowy", "bin", "Debug", "net10.0", "SmtpTestowy.dll");
        Process p = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " \"" + katalog + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        Assert.Equal("GOTOWY", p.StandardOutput.ReadLine());
        return p;
    }

    static Pozycja Poz(int towar, decimal ilosc, decimal netto, decimal brutto, int vat, decimal rabat = 0)
    {
        return new Pozycja { TowarId = towar, Ilosc = ilosc, CenaNettoPrzedRabatem = netto, CenaBruttoPrzedRabatem = brutto, VatId = vat, Rabat = rabat };
    }

    /// <summary>FS dla ALFA (80 + 49.50 netto, 8%), 50 zl na kredyt, z flaga i polem wlasnym; wystawiana w czesciach.</summary>
    static ArrayList WystawFaktureWCzesciach(DokumentyAPI api, string guid)
    {
        Dokument fs = new Dokument { TypDokumentu = 2, KontrahentId = 1, GUID = guid, LiczonyOdCenNetto = true, PlatnoscKredytKwota = 50,
            FlagaWlasna = new FlagaWlasna { Id = 3, TypObiektu = 4, Komentarz = "Dostawa jutro" } };
        PoleWlasne pole = new PoleWlasne { Id = 1, TypInt = 3 };
        pole.Ustaw("ZAM-7");
        fs.PolaWlasne.Add(pole);
        api.RozpocznijDokument(fs);
        api.DodajPozycje(new PaczkaPozycji { Pozycje = new ArrayList { Poz(1, 2, 40, 43.2m, 2) } });
        api.DodajPozycje(new PaczkaPozycji { Pozycje = new ArrayList { Poz(3, 10, 5.5m, 5.94m, 2, 10) } });
        return api.WystawDokument(null);
    }

    [Fact]
    public void WystawianieSzukanieIPodglad()
    {
        using (BazaTestowa baza = new BazaTestowa())
        {
            DokumentyAPI api = Api("DOK1");
            ArrayList fs = WystawFaktureWCzesciach(api, "G-FS");
            int fsId = (int)fs[0];
            Assert.Equal(new ArrayList { fsId, "FS 1/" + Rok, 129.50m, 139.86m }, fs);
            Assert.Equal(fs, api.WystawDokument(new Dokument { GUID = "G-FS", TypDokumentu = 2 }));
            Assert.Throws<DokumentException>(() => api.WystawDokument(null));

            // W jednym wywolaniu: paragon bez kontrahenta, liczony od cen brutto.
            ArrayList pa = api.WystawDokument(new Dokument { TypDokumentu = 21, GUID = "G-PA", Pozycje = new ArrayList { Poz(2, 1, 12, 14.76m, 1) } });
            Assert.Equal(new ArrayList { pa[0], "PA 1/" + Rok, 12.00m, 14.76m }, pa);

            Assert.Equal(new ArrayList { 2, 1 }, api.FindDokument(DateTime.Today, DateTime.Today, -1, -1, 10, true, 1, false, false, -1));
            Assert.Equal(new[] { "FS 1/" + Rok, "PA 1/" + Rok }, api.GetMoreDokument(0).Rows.Cast<DataRow>().Select(r => (string)r["Numer"]));
            Assert.Equal(new ArrayList { 1, 1 }, api.FindDokument(DateTime.Today, DateTime.Today, (int)DokumentEnum.FS, 1, 10, false, 0, true, true, -1));
            Assert.Equal(50m, (decimal)api.GetMoreDokument(0).Rows[0]["Pozostalo"]);
            Assert.Equal(new ArrayList { 0, 0 }, api.FindDokument(DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-1), -1, -1, 10, false, 0, false, false, -1));

            Dokument d = api.ViewDokumentDetails(fsId);
            Assert.Equal("FS 1/" + Rok, d.Symbol);
            Assert.Equal("Alfa Spółka z ograniczoną odpowiedzialnością", d.NazwaPelnaKontrahenta);
            Assert.Equal(new[] { "KAWA-500", "CZEKOLADA" }, d.Pozycje.Cast<Pozycja>().Select(p => p.TwSymbol));
            Assert.Equal(10m, ((Pozycja)d.Pozycje[1]).Rabat);
            Assert.Equal(139.86m, d.WartoscBrutto);
            Assert.Equal(50m, d.PozostaloDoZaplaty);
            Assert.Equal("Pilne", d.FlagaWlasna.Tekst);
            Assert.Equal("ZAM-7", ((PoleWlasne)d.PolaWlasne[0]).WartoscTekst);

            Assert.True(api.PotwierdzWystawienieDokumentu("G-FS"));
            Assert.False(api.PotwierdzWystawienieDokumentu("G-XX"));
            Hashtable kwoty = api.GetDocKwotyPozostale(new Hashtable { { fsId, 0m }, { pa[0], 0m } });
            Assert.Equal(50m, kwoty[fsId]);
            Assert.Equal(0m, kwoty[pa[0]]);

            Hashtable urzadzenie = new Hashtable { { fsId, d.Timestamp }, { pa[0], 0L } };
            Assert.Empty(api.GetDocToSynchronize(urzadzenie));
            Sql("UPDATE dok__Dokument SET dok_Status = 7 WHERE dok_Id = " + fsId);
            Assert.Equal(new ArrayList { fsId }, api.GetDocToSynchronize(urzadzenie));

            DataTable posiadane = new DataTable();
            posiadane.Columns.Add("Id", typeof(int));
            posiadane.Rows.Add(pa[0]);
            Assert.Equal(1, api.GetNaglowkiDokumentow(posiadane, DateTime.Today, new DataTable(), false, false, 10, -1));
            Assert.Equal(fsId, (int)api.GetMoreDokument(0).Rows.Cast<DataRow>().Single()["Id"]);
            Assert.Equal(0, api.GetNaglowkiDokumentow(posiadane, DateTime.Today, null, false, false, 10, 2));
        }
    }

    [Fact]
    public void BledyWystawiania()
    {
        using (BazaTestowa baza = new BazaTestowa())
        {
            DokumentyAPI api = Api("DOK2");
            Func<int> liczba = () => (int)api.FindDokument(DateTime.Today, DateTime.Today, -1, -1, 10, false, 0, false, false, -1)[0];
            int przed = liczba();
            Assert.Contains("Kontrahent", Assert.Throws<COMException>(() =>
                api.WystawDokument(new Dokument { TypDokumentu = 2, KontrahentId = 99, Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } })).Message);
            Assert.Contains("Towar", Assert.Throws<COMException>(() =>
                api.WystawDokument(new Dokument { TypDokumentu = 2, KontrahentId = 1, Pozycje = new ArrayList { Poz(999, 1, 1, 1, 1) } })).Message);
            api.WystawDokument(new Dokument { TypDokumentu = 16, KontrahentId = 2, Numer = 5, Rozszerzenie = "M", Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } });
            Assert.Contains("zajęty", Assert.Throws<COMException>(() =>
                api.WystawDokument(new Dokument { TypDokumentu = 16, KontrahentId = 2, Numer = 5, Rozszerzenie = "M", Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } })).Message);
            Assert.Throws<DokumentException>(() => api.WystawDokument(new Dokument { TypDokumentu = 2, KontrahentId = 1 }));
            Assert.Equal(przed + 1, liczba());
            Assert.Throws<DokumentException>(() => api.DodajPozycje(new PaczkaPozycji()));
        }
    }

    [Fact]
    public void WplataKP()
    {
        using (BazaTestowa baza = new BazaTestowa())
        {
            DokumentyAPI api = Api("DOK3");
            // Seed: naleznosc 2 kontrahenta 1, pozostalo 500.
            KP kp = new KP { GUID = "G-KP", KontrahentId = 1, IdNaleznosci = 2, NumerNaleznosci = "FS 5/" + Rok, WartoscPoczatkowaWaluta = 150, Data = DateTime.Today };
            KPResult wynik = api.Wystaw(kp);
            Assert.Equal("KP 1/" + Rok, wynik.NumerPelny);
            Assert.Equal("Zapłata za FS 5/" + Rok, wynik.Tytulem);
            Assert.Equal(150m, wynik.Rozliczenia[2]);
            KPResult ponownie = api.Wystaw(kp);
            Assert.Equal(wynik.Id, ponownie.Id);
            Assert.Equal(150m, ponownie.Rozliczenia[2]);
            Assert.Equal(350m, (decimal)new ConnectionAPI().RunSqlQueryScalar("SELECT nzf_Wartosc FROM nz__Finanse WHERE nzf_Id = 2", Global.Parametry.Podmiot));
            Assert.True(api.PotwierdzWystawienieKP("G-KP"));
            Assert.Throws<COMException>(() => api.Wystaw(new KP { KontrahentId = 99, WartoscPoczatkowaWaluta = 10 }));
        }
    }

    [Fact]
    public void WydrukIEmail()
    {
        using (BazaTestowa baza = new BazaTestowa())
        {
            DokumentyAPI api = Api("DOK4");
            int fs = (int)WystawFaktureWCzesciach(api, null)[0];
            int pa = (int)api.WystawDokument(new Dokument { TypDokumentu = 21, Pozycje = new ArrayList { Poz(2, 1, 12, 14.76m, 1) } })[0];

            Wydruk tekst = api.GetFile(fs, (byte)Wydruk.TypWydruku.TEKSTOWY, false);
            Assert.Equal("FS 1/" + Rok, tekst.Numer);
            foreach (string s in new[] { "FS 1/" + Rok, "ORYGINAŁ", "Alfa Spółka z ograniczoną odpowiedzialnością", "KAWA-500", "CZEKOLADA", "Razem netto: 129.50, razem brutto: 139.86" })
                Assert.Contains(s, tekst.Tekst_Get());
            Wydruk pdf = api.GetFiles(new ArrayList { fs, pa }, (byte)Wydruk.TypWydruku.GRAFICZNY, true);
            string dane = Encoding.ASCII.GetString(pdf.Data);
            Assert.StartsWith("%PDF-1.4", dane);
            Assert.EndsWith("%%EOF\n", dane);
            foreach (string s in new[] { "/Count 2", "(Faktura sprzedazy FS 1/" + Rok + ")", "(Paragon PA 1/" + Rok + ")", "(KOPIA)", "(Razem netto: 12.00, razem brutto: 14.76)" })
                Assert.Contains(s, dane);
            Assert.Throws<DokumentException>(() => api.GetFile(999, 1, false));

            TcpListener wolny = new TcpListener(IPAddress.Loopback, 0);
            wolny.Start();
            int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
            wolny.Stop();
            string skrzynka = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "smtp" + port)).FullName;
            using (Process smtp = SerwerSmtp(port, skrzynka))
            {
                StaleMobilnySubiekt.MobilnySubiektStartUpFile = Path.GetTempFileName();
                DokumentyEmail.Initialize();
                api.WyslijDokument(fs, "klient@example.com", true);
                Assert.Equal("FS 1/" + Rok, DokumentyEmail.GetPocztaForGrid().Rows.Cast<DataRow>().Single()["Dokument"]);

                Parameters p = baza.Parametry();
                p.MailEnabled = true; p.MailFrom = "serwer@example.com"; p.MailSmtpHost = "127.0.0.1"; p.MailPort = port; p.MailUser = "serwer";
                DokumentyEmail.ApplyNewSettings(p);
                string eml = Path.Combine(skrzynka, "1.eml");
                for (int i = 0; i < 100 && !File.Exists(eml); i++)
                    Thread.Sleep(100);
                DokumentyEmail.Stop();
                smtp.StandardInput.Close();
                string mail = File.ReadAllText(eml);
                Assert.Contains("Subject: Potwierdzenie transakcji: FS 1/" + Rok, mail);
                Assert.Contains("To: klient@example.com", mail);
                Assert.Contains("filename=\"FS 1_" + Rok + ".pdf\"", mail);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4\n1 0")), mail.Replace("\r\n", ""));
                Assert.Empty(DokumentyEmail.GetPocztaForGrid().Rows);
            }
        }
    }

    [Fact]
    public void SlownikiIIchZmiany()
    {
        using (BazaTestowa baza = new BazaTestowa())
        {
            long tics = SesjaUrzadzenia.Otworz("DOK5");
            GT_TablesForClient gt = DataBaseProvider.getGT_Tables("DOK5", tics);
            Assert.Equal(5, gt.GetTable((int)TableEnum.StawkiVAT).Rows.Count);
            Assert.Equal("Detaliczna", gt.GetTable((int)TableEnum.TowaryPoziomyCen).Rows[0]["twp_NazwaCeny1"]);
            Assert.Equal("Firma Testowa Sp. z o.o.", gt.GetTable((int)TableEnum.DanePodmiotu).Rows[0]["NazwaPelna"]);
            Assert.Equal(2, gt.GetTable((int)TableEnum.ParametryDokumentow).Rows.Count);
            Assert.Equal(true, gt.GetTable((int)TableEnum.Uprawnienia).Rows[0]["OfflineOk"]);
            Assert.Equal(new[] { "Pilne", "Sprawdzony" }, gt.GetTable((int)TableEnum.FlagiWlasne).Rows.Cast<DataRow>().Select(r => (string)r["Tekst"]).OrderBy(t => t));
            Assert.Equal("Numer zamówienia klienta", gt.GetTable((int)TableEnum.PolaWlasneDokumenty).Rows[0]["Nazwa"]);
            Assert.Throws<ArgumentException>(() => gt.GetTable(99));
            DataBaseProvider.getDokumentyAPI("DOK5", tics).WystawDokument(new Dokument { TypDokumentu = 2, KontrahentId = 1, Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } });
            Assert.Equal(1, gt.GetTable((int)TableEnum.Numeracja).Select("Typ = 2").Single()["Numer"]);

            long teraz = ((DateTime)new ConnectionAPI().RunSqlQueryScalar("SELECT getdate()", Global.Parametry.Podmiot)).Ticks;
            byte[] przed = gt.CheckSlownikModtime(teraz);
            Assert.Equal(Enum.GetValues(typeof(TableEnum)).Length, przed.Length);
            Assert.Equal(0, przed[(int)TableEnum.StawkiVAT]);
            Assert.Equal(1, przed[(int)TableEnum.Numeracja]);
            Thread.Sleep(20);
            Sql("UPDATE sl_StawkaVAT SET vat_Nazwa = '23%' WHERE vat_Id = 1");
            byte[] po = gt.CheckSlownikModtime(teraz);
            Assert.Equal(1, po[(int)TableEnum.StawkiVAT]);
            Assert.Equal(0, po[(int)TableEnum.Rabaty]);
        }
    }
}
