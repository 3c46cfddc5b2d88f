using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using libraryForClientAndServer;
using MobilnySubiektSerwer;
using Obiekty;
using serwer.test;
using SerwerWspolneNamespace;
using Sprzedaz;
using SubiektGTDatabase;
using Xunit;
using static BazaTestowa;

/// <summary>
/// Dokumenty, KP, wydruki, e-mail i slowniki przez nasluch (seed: kontrahent 1 ALFA,
/// towary 1-3, VAT 1 = 23%, 2 = 8%). Kazdy test ma wlasny serwer z baza, bo numery dokumentow rosna.
/// </summary>
public class DokumentyTests
{
    /// <summary>
    /// Document numbers end in the year, so expected values such as "FS 1/" + Rok are built from
    /// today's date.
    /// </summary>
    static readonly int Rok = DateTime.Today.Year;

    /// <summary>Serwer SMTP z pakietu netDumbster (tests/SmtpTestowy, pod .NET) na 127.0.0.1:port; konczy sie po zamknieciu wejscia.</summary>
    static Process SerwerSmtp(int port, string katalog)
    {
        // The path climbs four levels from the test output directory to the tests folder, so it
        // only works when SmtpTestowy has been built in Debug for net10.0.
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "SmtpTestowy", "bin", "Debug", "net10.0", "SmtpTestowy.dll");
        Process p = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " \"" + katalog + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        // Waiting for the GOTOWY line means the port is already listening before any mail is sent.
        Assert.Equal("GOTOWY", p.StandardOutput.ReadLine());
        return p;
    }

    /// <summary>
    /// The gross price is passed in rather than computed, so each caller states the value the
    /// server should accept.
    /// </summary>
    static Pozycja Poz(int towar, decimal ilosc, decimal netto, decimal brutto, int vat, decimal rabat = 0)
    {
        return new Pozycja { TowarId = towar, Ilosc = ilosc, CenaNettoPrzedRabatem = netto, CenaBruttoPrzedRabatem = brutto, VatId = vat, Rabat = rabat };
    }

    static string Blad(Action polecenie)
    {
        // Assert.Throws<Exception> matches only the exact Exception type, so a derived exception
        // from the server fails the test.
        return Assert.Throws<Exception>(polecenie).Message;
    }

    /// <summary>FS dla ALFA (80 + 49.50 netto, 8%), 50 zl na kredyt, z flaga i polem wlasnym; wystawiana w czesciach.</summary>
    static ArrayList WystawFaktureWCzesciach(Pda pda, string guid)
    {
        Dokument fs = new Dokument { TypDokumentu = 2, KontrahentId = 1, GUID = guid, LiczonyOdCenNetto = true, PlatnoscKredytKwota = 50,
            FlagaWlasna = new FlagaWlasna { Id = 3, TypObiektu = (int)FlagaWlasna.TypObiektuEnum.FS, Komentarz = "Dostawa jutro" } };
        PoleWlasne pole = new PoleWlasne { Id = 1, TypInt = (int)PoleWlasne.TypPolaWlasnego.Teskt };
        pole.Ustaw("ZAM-7");
        fs.PolaWlasne.Add(pole);
        // The header goes first and the positions follow in two batches. Only the finishing call
        // returns the id, number, net total and gross total.
        pda.Wywolaj("PrzeslijDokument", fs);
        pda.Wywolaj("DodajPozycje", new PaczkaPozycji { Pozycje = new ArrayList { Poz(1, 2, 40, 43.2m, 2) } });
        pda.Wywolaj("DodajPozycje", new PaczkaPozycji { Pozycje = new ArrayList { Poz(3, 10, 5.5m, 5.94m, 2, 10) } });
        return pda.Daj<ArrayList>("ZakonczWystawianieDokummentu");
    }

    [Fact]
    public void WystawianieSzukanieIPodglad()
    {
        using (SerwerTestowy serwer = new SerwerTestowy())
        {
            Pda pda = serwer.Zalogowany("DOK1");
            ArrayList fs = WystawFaktureWCzesciach(pda, "G-FS");
            int fsId = int.Parse((string)fs[0]);
            // Net 2 × 40 = 80 plus 10 × 5.50 less 10% = 49.50 gives 129.50. Gross at 8% is 86.40 +
            // 53.46 = 139.86.
            Assert.Equal(new ArrayList { fs[0], "FS 1/" + Rok, "129.50", "139.86" }, fs);
            // Issuing again with the same GUID returns the first result rather than a second
            // invoice.
            Assert.Equal(fs, pda.Daj<ArrayList>("WystawDokument", new Dokument { GUID = "G-FS", TypDokumentu = 2 }));
            // After the invoice is finished no issue is open, so finishing again fails.
            Assert.Contains("Nie rozpoczęto", Blad(() => pda.Wywolaj("ZakonczWystawianieDokummentu")));

            // W jednym wywolaniu: paragon bez kontrahenta, liczony od cen brutto.
            ArrayList pa = pda.Daj<ArrayList>("WystawDokument", new Dokument { TypDokumentu = 21, GUID = "G-PA", Pozycje = new ArrayList { Poz(2, 1, 12, 14.76m, 1) } });
            // Net 12 plus 23% VAT gives a gross of 14.76.
            Assert.Equal(new ArrayList { pa[0], "PA 1/" + Rok, "12.00", "14.76" }, pa);
            int paId = int.Parse((string)pa[0]);

            Assert.Equal(new ArrayList { 2, 1 }, pda.Daj<ArrayList>("findDokument", DateTime.Today, DateTime.Today, -1, -1, 10, true, 1, false, false, -1));
            Assert.Equal(new[] { "FS 1/" + Rok, "PA 1/" + Rok }, pda.Daj<DataTable>("getMoreDokument", 0).Rows.Cast<DataRow>().Select(r => (string)r["Numer"]));
            // Filtering by FS type leaves one match, and the 50 on credit shows up as Pozostalo.
            Assert.Equal(new ArrayList { 1, 1 }, pda.Daj<ArrayList>("findDokument", DateTime.Today, DateTime.Today, (int)DokumentEnum.FS, 1, 10, false, 0, true, true, -1));
            Assert.Equal(50m, (decimal)pda.Daj<DataTable>("getMoreDokument", 0).Rows[0]["Pozostalo"]);
            // A range ending yesterday excludes both documents issued today.
            Assert.Equal(new ArrayList { 0, 0 }, pda.Daj<ArrayList>("findDokument", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-1), -1, -1, 10, false, 0, false, false, -1));
            long tics = pda.Tics;
            // A wrong Tics value makes the server reject the session. The original value is
            // restored so the calls below still work.
            pda.Tics = 1;
            Assert.Contains("Zly numer sesji", Blad(() => pda.Wywolaj("findDokument", DateTime.Today, DateTime.Today, -1, -1, 10, false, 0, false, false, -1)));
            pda.Tics = tics;

            Dokument d = pda.Daj<Dokument>("viewDokumentDetails", fsId);
            Assert.Equal("FS 1/" + Rok, d.Symbol);
            Assert.Equal("Alfa Spółka z ograniczoną odpowiedzialnością", d.NazwaPelnaKontrahenta);
            Assert.Equal(new[] { "KAWA-500", "CZEKOLADA" }, d.Pozycje.Cast<Pozycja>().Select(p => p.TwSymbol));
            Assert.Equal(10m, ((Pozycja)d.Pozycje[1]).Rabat);
            Assert.Equal(139.86m, d.WartoscBrutto);
            Assert.Equal(50m, d.PozostaloDoZaplaty);
            // The flag text comes from the flag dictionary for id 3, not from the comment sent
            // with the invoice.
            Assert.Equal("Pilne", d.FlagaWlasna.Tekst);
            Assert.Equal("ZAM-7", ((PoleWlasne)d.PolaWlasne[0]).WartoscTekst);

            // The confirmation is true only for a GUID the server has issued.
            Assert.True(pda.Daj<bool>("PotwierdzDokument", "G-FS"));
            Assert.False(pda.Daj<bool>("PotwierdzDokument", "G-XX"));
            Hashtable kwoty = pda.Daj<Hashtable>("GetDocKwotyPozostale", new Hashtable { { fsId, 0m }, { paId, 0m } });
            Assert.Equal(50m, kwoty[fsId]);
            Assert.Equal(0m, kwoty[paId]);

            Hashtable urzadzenie = new Hashtable { { fsId, d.Timestamp }, { paId, 0L } };
            // While the held timestamp matches the server's, nothing needs syncing. The status
            // update below changes the invoice so that it does.
            Assert.Empty(pda.Daj<ArrayList>("GetDocToSynchronize", urzadzenie));
            Sql("UPDATE dok__Dokument SET dok_Status = 7 WHERE dok_Id = " + fsId);
            Assert.Equal(new ArrayList { fsId }, pda.Daj<ArrayList>("GetDocToSynchronize", urzadzenie));

            // Naglowki do pobrania: bez posiadanych, z cecha urzadzenia (cecha 2 nie ma kontrahent 1).
            DataTable posiadane = new DataTable();
            posiadane.Columns.Add("Id", typeof(int));
            posiadane.Rows.Add(paId);
            // The receipt is already in posiadane, so only the invoice is counted.
            Assert.Equal(1, pda.Daj<int>("GetNaglowkiDokumentow", posiadane, DateTime.Today, new DataTable(), false, false, 10));
            Assert.Equal(fsId, (int)pda.Daj<DataTable>("getMoreDokument", 0).Rows.Cast<DataRow>().Single()["Id"]);
            var zarzadzanie = new MobilnySerwer(false);
            // Feature 2 is missing from kontrahent 1, so once it is the device feature the invoice
            // is filtered out as well.
            zarzadzanie.Uzytkownicy_Modyfikuj(1, zarzadzanie.Kontrahenci_ZwrocCechy().Single(c => c.Id == 2), "DOK1", new ArrayList { 1, 2 }, null, true, true, 0);
            Assert.Equal(0, pda.Daj<int>("GetNaglowkiDokumentow", posiadane, DateTime.Today, null, false, false, 10));
        }
    }

    [Fact]
    public void BledyWystawiania()
    {
        using (SerwerTestowy serwer = new SerwerTestowy())
        {
            Pda pda = serwer.Zalogowany("DOK2");
            Func<int> liczba = () => (int)pda.Daj<ArrayList>("findDokument", DateTime.Today, DateTime.Today, -1, -1, 10, false, 0, false, false, -1)[0];
            int przed = liczba();
            // The fixed number 5 is reused on purpose, so the second issue of the same document
            // hits a taken number.
            Dokument mm = new Dokument { TypDokumentu = 16, KontrahentId = 2, Numer = 5, Rozszerzenie = "M", Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } };
            Assert.Contains("Kontrahent", Blad(() => pda.Wywolaj("WystawDokument", new Dokument { TypDokumentu = 2, KontrahentId = 99, Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } })));
            Assert.Contains("Towar", Blad(() => pda.Wywolaj("WystawDokument", new Dokument { TypDokumentu = 2, KontrahentId = 1, Pozycje = new ArrayList { Poz(999, 1, 1, 1, 1) } })));
            pda.Wywolaj("WystawDokument", mm);
            string zajety = Blad(() => pda.Wywolaj("WystawDokument", mm));
            Assert.Contains("Błąd systemu handlowego", zajety);
            Assert.Contains("zajęty", zajety);
            Assert.Contains("nie zawiera pozycji", Blad(() => pda.Wywolaj("WystawDokument", new Dokument { TypDokumentu = 2, KontrahentId = 1 })));
            // Of all the calls above, only the first MM issue created a document.
            Assert.Equal(przed + 1, liczba());
            Assert.Contains("Nie rozpoczęto", Blad(() => pda.Wywolaj("DodajPozycje", new PaczkaPozycji())));
        }
    }

    [Fact]
    public void WplataKP()
    {
        using (SerwerTestowy serwer = new SerwerTestowy())
        {
            Pda pda = serwer.Zalogowany("DOK3");
            // Seed: naleznosc 2 kontrahenta 1, pozostalo 500.
            KP kp = new KP { GUID = "G-KP", KontrahentId = 1, IdNaleznosci = 2, NumerNaleznosci = "FS 5/" + Rok, WartoscPoczatkowaWaluta = 150, Data = DateTime.Today };
            KPResult wynik = pda.Daj<KPResult>("wystawKP", kp);
            Assert.Equal("KP 1/" + Rok, wynik.NumerPelny);
            Assert.Equal("Zapłata za FS 5/" + Rok, wynik.Tytulem);
            Assert.Equal(150m, wynik.Rozliczenia[2]);
            // A repeat with the same GUID returns the same KP and settles the amount only once:
            // 500 − 150 = 350 remains, not 200.
            KPResult ponownie = pda.Daj<KPResult>("wystawKP", kp);
            Assert.Equal(wynik.Id, ponownie.Id);
            Assert.Equal(150m, ponownie.Rozliczenia[2]);
            Assert.Equal(350m, (decimal)new ConnectionAPI().RunSqlQueryScalar("SELECT nzf_Wartosc FROM nz__Finanse WHERE nzf_Id = 2", Global.Parametry.Podmiot));
            Assert.True(pda.Daj<bool>("PotwierdzKP", "G-KP"));
            Assert.Contains("99", Blad(() => pda.Wywolaj("wystawKP", new KP { KontrahentId = 99, WartoscPoczatkowaWaluta = 10 })));
        }
    }

    [Fact]
    public void WydrukIEmail()
    {
        using (SerwerTestowy serwer = new SerwerTestowy())
        {
            Pda pda = serwer.Zalogowany("DOK4");
            int fs = int.Parse((string)WystawFaktureWCzesciach(pda, null)[0]);
            int pa = int.Parse((string)pda.Daj<ArrayList>("WystawDokument", new Dokument { TypDokumentu = 21, Pozycje = new ArrayList { Poz(2, 1, 12, 14.76m, 1) } })[0]);

            Wydruk tekst = pda.Daj<Wydruk>("printDokument", fs, (byte)Wydruk.TypWydruku.TEKSTOWY, false);
            Assert.Equal("FS 1/" + Rok, tekst.Numer);
            foreach (string s in new[] { "FS 1/" + Rok, "ORYGINAŁ", "Alfa Spółka z ograniczoną odpowiedzialnością", "KAWA-500", "CZEKOLADA", "Razem netto: 129.50, razem brutto: 139.86" })
                Assert.Contains(s, tekst.Tekst_Get());
            // The last argument selects the copy, so this PDF says KOPIA while the text print
            // above says ORYGINAŁ. Two documents give two pages.
            Wydruk pdf = pda.Daj<Wydruk>("printDokuments", new ArrayList { fs, pa }, (byte)Wydruk.TypWydruku.GRAFICZNY, true);
            string dane = Encoding.ASCII.GetString(pdf.Data);
            Assert.StartsWith("%PDF-1.4", dane);
            Assert.EndsWith("%%EOF\n", dane);
            foreach (string s in new[] { "/Count 2", "(Faktura sprzedazy FS 1/" + Rok + ")", "(Paragon PA 1/" + Rok + ")", "(KOPIA)", "(Razem netto: 12.00, razem brutto: 14.76)" })
                Assert.Contains(s, dane);
            Assert.Contains("Nie ma dokumentu o identyfikatorze 999", Blad(() => pda.Wywolaj("printDokument", 999, (byte)Wydruk.TypWydruku.TEKSTOWY, false)));

            int port = BazaTestowa.WolnyPort();
            // The mailbox directory is named after the port, so parallel runs do not share files.
            string skrzynka = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "smtp" + port)).FullName;
            using (Process smtp = SerwerSmtp(port, skrzynka))
            {
                var zarzadzanie = new MobilnySerwer(false);
                // Mail is not configured yet, but sending still puts the message in the queue
                // shown in the grid.
                Assert.False(pda.Daj<bool>("emailOK"));
                pda.Wywolaj("wyslijEmail", fs, "klient@example.com", true);
                Assert.Equal("FS 1/" + Rok, zarzadzanie.Maile_GetPocztaForGrid().Rows.Cast<DataRow>().Single()["Dokument"]);

                Parameters p = serwer.Parametry();
                p.MailEnabled = true; p.MailFrom = "serwer@example.com"; p.MailSmtpHost = "127.0.0.1"; p.MailPort = port; p.MailUser = "serwer";
                zarzadzanie.Maile_AplikujZmiany(p);
                Assert.True(pda.Daj<bool>("emailOK"));
                // The test SMTP server saves the first message as 1.eml in the mailbox directory.
                string eml = Path.Combine(skrzynka, "1.eml");
                // Plik powstaje przed odpowiedzia serwera SMTP, a wiersz znika dopiero po Send: czekam na oba, zanim zatrzymam watek.
                for (int i = 0; i < 100 && (!File.Exists(eml) || zarzadzanie.Maile_GetPocztaForGrid().Rows.Count > 0); i++)
                    Thread.Sleep(100);
                // The mail thread is stopped before the SMTP server's input is closed, which ends
                // that server.
                zarzadzanie.Maile_Stop();
                smtp.StandardInput.Close();
                string mail = File.ReadAllText(eml);
                Assert.Contains("Subject: Potwierdzenie transakcji: FS 1/" + Rok, mail);
                Assert.Contains("To: klient@example.com", mail);
                Assert.Contains("filename=\"FS 1_" + Rok + ".pdf\"", mail);
                // The attachment is base64 wrapped into lines, so line breaks are removed first.
                // The 12-byte prefix is a multiple of 3, so its encoding is an exact prefix of the
                // whole file's encoding.
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4\n1 0")), mail.Replace("\r\n", ""));
                Assert.Empty(zarzadzanie.Maile_GetPocztaForGrid().Rows);
            }
        }
    }

    [Fact]
    public void SlownikiIIchZmiany()
    {
        using (SerwerTestowy serwer = new SerwerTestowy())
        {
            Pda pda = serwer.Zalogowany("DOK5");
            Func<TableEnum, DataTable> tabela = t => pda.Daj<DataTable>("GetTable", (int)t);
            Assert.Equal(5, tabela(TableEnum.StawkiVAT).Rows.Count);
            Assert.Equal("Detaliczna", tabela(TableEnum.TowaryPoziomyCen).Rows[0]["twp_NazwaCeny1"]);
            Assert.Equal("Firma Testowa Sp. z o.o.", tabela(TableEnum.DanePodmiotu).Rows[0]["NazwaPelna"]);
            Assert.Equal(2, tabela(TableEnum.ParametryDokumentow).Rows.Count);
            Assert.Equal(true, tabela(TableEnum.Uprawnienia).Rows[0]["OfflineOk"]);
            Assert.Equal(new[] { "Pilne", "Sprawdzony" }, tabela(TableEnum.FlagiWlasne).Rows.Cast<DataRow>().Select(r => (string)r["Tekst"]).OrderBy(t => t));
            Assert.Equal("Numer zamówienia klienta", tabela(TableEnum.PolaWlasneDokumenty).Rows[0]["Nazwa"]);
            Assert.Contains("Nieznana tabela: 99", Blad(() => pda.Wywolaj("GetTable", 99)));
            pda.Wywolaj("WystawDokument", new Dokument { TypDokumentu = 2, KontrahentId = 1, Pozycje = new ArrayList { Poz(1, 1, 40, 43.2m, 2) } });
            // One issued FS moves the FS numbering to 1.
            Assert.Equal(1, tabela(TableEnum.Numeracja).Select("Typ = 2").Single()["Numer"]);

            // The database clock is used because the comparison is against modification times
            // stored by the server.
            long teraz = ((DateTime)new ConnectionAPI().RunSqlQueryScalar("SELECT getdate()", Global.Parametry.Podmiot)).Ticks;
            byte[] przed = pda.Daj<byte[]>("CheckTableModtimes", teraz);
            // There is one byte per TableEnum value, indexed by that value. A 1 marks a table
            // changed since the given ticks.
            Assert.Equal(Enum.GetValues(typeof(TableEnum)).Length, przed.Length);
            Assert.Equal(0, przed[(int)TableEnum.StawkiVAT]);
            Assert.Equal(1, przed[(int)TableEnum.Numeracja]);
            // The pause puts the VAT update strictly after teraz.
            Thread.Sleep(20);
            Sql("UPDATE sl_StawkaVAT SET vat_Nazwa = '23%' WHERE vat_Id = 1");
            byte[] po = pda.Daj<byte[]>("CheckTableModtimes", teraz);
            Assert.Equal(1, po[(int)TableEnum.StawkiVAT]);
            // The VAT change does not mark unrelated tables.
            Assert.Equal(0, po[(int)TableEnum.Rabaty]);
        }
    }
}
