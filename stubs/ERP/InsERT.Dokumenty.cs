// Stand-in for the ERP's COM automation objects (namespace InsERT): sales documents, cash receipts
// and their printouts, used because the real ones cannot run here. What is saved through them is
// written with parameterized SQL to the tables the project's own queries read (dok__Dokument,
// dok_Pozycja, nz__Finanse, dks__Dokument). Printing writes a plain text rendering of the saved
// documents, or a minimal PDF (one built-in font, ASCII) holding the same text.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace InsERT
{
    /// <summary>Document type codes (dok_Typ) the stand-in knows: mnemonic and name.</summary>
    internal static class TypyDokumentow
    {
        internal const int KP = 17;
        internal const int Paragon = 21;
        internal const int Naleznosc = 39;

        private static readonly Dictionary<int, string[]> typy = new Dictionary<int, string[]>
        {
            { 2, new[] { "FS", "Faktura sprzedaży" } }, { 4, new[] { "RS", "Rachunek sprzedaży" } },
            { 10, new[] { "PZ", "Przyjęcie zewnętrzne" } }, { 11, new[] { "WZ", "Wydanie zewnętrzne" } },
            { 16, new[] { "ZK", "Zamówienie od klienta" } }, { KP, new[] { "KP", "Dowód wpłaty" } }, { Paragon, new[] { "PA", "Paragon" } }
        };

        internal static bool Znany(int typ) { return typy.ContainsKey(typ); }

        internal static string Nazwa(int typ) { return typy[typ][1]; }

        /// <summary>For example (2, 7, "A", 2026) gives "FS 7/A/2026".</summary>
        internal static string NumerPelny(int typ, int numer, string rozszerzenie, int rok)
        {
            return typy[typ][0] + " " + numer + (string.IsNullOrEmpty(rozszerzenie) ? "" : "/" + rozszerzenie) + "/" + rok;
        }

        internal static int Id(object wartosc) { return Convert.ToInt32(wartosc); }

        internal static COMException Blad(string komunikat) { return new COMException(komunikat, Hresult.EFail); }
    }

    /// <summary>The document register, under both of its names.</summary>
    internal sealed class Dokumenty : SuDokumenty, SuDokumentyManager
    {
        private readonly Sesja sesja;

        internal Dokumenty(Sesja sesja) { this.sesja = sesja; }

        public object Dodaj(int typ) { return this.DodajDokument(typ); }

        public SuDokument DodajDokument(int typ)
        {
            if (!TypyDokumentow.Znany(typ) || typ == TypyDokumentow.KP)
                throw new COMException("Nieobsługiwany typ dokumentu " + typ + ".", Hresult.EInvalidArg);
            return new DokumentObiekt(this.sesja, typ);
        }

        public void DrukujDoPliku(object[] idy, string plik, FormatWydrukuEnum format, bool kopia)
        {
            List<List<string>> strony = new List<List<string>>();
            using (SqlConnection c = this.sesja.Polacz())
                foreach (object id in idy)
                    strony.Add(Wydruk.Strona(c, TypyDokumentow.Id(id), kopia));
            if (format == FormatWydrukuEnum.gtaFormatPdf)
                File.WriteAllBytes(plik, Wydruk.Pdf(strony));
            else
                File.WriteAllText(plik, string.Join("\r\n\f", strony.Select(s => string.Join("\r\n", s) + "\r\n")), new UTF8Encoding(false));
        }
    }

    /// <summary>A new document: setters record column values, Zapisz checks and writes them.</summary>
    internal sealed class DokumentObiekt : SuDokument
    {
        private readonly Sesja sesja;
        private readonly int typ;
        private readonly Dictionary<string, object> dok = new Dictionary<string, object>();
        private readonly Pozycje pozycje;
        private int numer;
        private string rozszerzenie = "";
        private DateTime dataWystawienia = DateTime.Today;
        private bool odNetto = true;
        private int id;
        private string numerPelny = "";
        private decimal netto, brutto;
        private bool zamkniety;

        internal DokumentObiekt(Sesja sesja, int typ)
        {
            this.sesja = sesja;
            this.typ = typ;
            this.pozycje = new Pozycje(sesja);
        }

        public int Podtyp { set { this.dok["dok_Podtyp"] = value; } }
        public object KontrahentId { set { this.dok["dok_PlatnikId"] = TypyDokumentow.Id(value); } }
        public object OdbiorcaId { set { this.dok["dok_OdbiorcaId"] = TypyDokumentow.Id(value); } }
        public object MagazynId { set { this.dok["dok_MagId"] = TypyDokumentow.Id(value); } }
        public int Numer { set { this.numer = value; } }
        public string Rozszerzenie { set { this.rozszerzenie = value ?? ""; } }
        public DateTime DataWystawienia { set { this.dataWystawienia = value; } }
        public DateTime DataSprzedazy { set { this.dok["dok_DataSprzedazy"] = value; } }
        public int Status { set { this.dok["dok_Status"] = value; } }
        public string Tytul { set { this.dok["dok_Tytul"] = value ?? ""; } }
        public string Podtytul { set { this.dok["dok_Podtytul"] = value ?? ""; } }
        public string MiejsceWystawienia { set { this.dok["dok_MscWyst"] = value ?? ""; } }
        public string Uwagi { set { this.dok["dok_Uwagi"] = value ?? ""; } }
        public object KategoriaId { set { this.dok["dok_KatId"] = TypyDokumentow.Id(value); } }
        public object PoziomCenyId { set { this.dok["dok_CenyPoziom"] = TypyDokumentow.Id(value); } }
        public bool LiczonyOdCenNetto { set { this.odNetto = value; } }
        public decimal PlatnoscGotowkaKwota { set { this.dok["dok_PlatGotowka"] = value; } }
        public decimal PlatnoscKredytKwota { set { this.dok["dok_PlatKredyt"] = value; } }
        public DateTime PlatnoscKredytTermin { set { this.dok["dok_PlatTermin"] = value; } }
        public string Odebral { set { this.dok["dok_Odebral"] = value ?? ""; } }
        public string Wystawil { set { this.dok["dok_Wystawil"] = value ?? ""; } }
        public object OperatorId { set { this.dok["dok_PersonelId"] = TypyDokumentow.Id(value); } }
        public SuPozycje Pozycje { get { return this.pozycje; } }
        public object Identyfikator { get { return this.id; } }
        public string NumerPelny { get { return this.numerPelny; } }
        public decimal WartoscNetto { get { return this.netto; } }
        public decimal WartoscBrutto { get { return this.brutto; } }

        /// <summary>
        /// Needs a known payer (a receipt may have none), a warehouse, positions with a quantity
        /// above zero and a free number; a credit payment becomes a receivable of the payer.
        /// Everything is checked before the first row is written.
        /// </summary>
        public void Zapisz()
        {
            if (this.zamkniety || this.id != 0)
                throw TypyDokumentow.Blad("Dokument jest zamknięty albo już zapisany.");
            if (this.pozycje.Lista.Count == 0)
                throw TypyDokumentow.Blad("Dokument nie zawiera pozycji.");
            if (this.pozycje.Lista.Any(p => p.Ilosc <= 0))
                throw TypyDokumentow.Blad("Ilość pozycji musi być większa od zera.");
            if (!this.dok.ContainsKey("dok_MagId"))
                throw TypyDokumentow.Blad("Nie wybrano magazynu.");
            object platnik;
            this.dok.TryGetValue("dok_PlatnikId", out platnik);
            if (platnik == null && this.typ != TypyDokumentow.Paragon)
                throw TypyDokumentow.Blad("Dokument wymaga kontrahenta.");
            try
            {
                using (SqlConnection c = this.sesja.Polacz())
                {
                    if (platnik != null && Sql.Wiersze(c, "SELECT kh_Id FROM kh__Kontrahent WHERE kh_Id = @p0", platnik).Count == 0)
                        throw TypyDokumentow.Blad("Kontrahent o identyfikatorze " + platnik + " nie istnieje.");
                    DateTime rok = new DateTime(this.dataWystawienia.Year, 1, 1);
                    List<int> zajete = Sql.Wiersze(c, "SELECT dok_Nr FROM dok__Dokument WHERE dok_Typ = @p0 AND dok_NrRoz = @p1 AND dok_DataWyst >= @p2 AND dok_DataWyst < @p3",
                        this.typ, this.rozszerzenie, rok, rok.AddYears(1)).Select(w => (int)w[0]).ToList();
                    int nr = this.numer > 0 ? this.numer : zajete.DefaultIfEmpty(0).Max() + 1;
                    string pelny = TypyDokumentow.NumerPelny(this.typ, nr, this.rozszerzenie, rok.Year);
                    if (zajete.Contains(nr))
                        throw TypyDokumentow.Blad("Numer " + pelny + " jest już zajęty.");
                    foreach (Pozycja p in this.pozycje.Lista)
                        p.Przelicz(c, this.odNetto);

                    this.dok["dok_Typ"] = this.typ;
                    this.dok["dok_Nr"] = nr;
                    this.dok["dok_NrRoz"] = this.rozszerzenie;
                    this.dok["dok_NrPelny"] = pelny;
                    this.dok["dok_DataWyst"] = this.dataWystawienia;
                    if (!this.dok.ContainsKey("dok_DataSprzedazy"))
                        this.dok["dok_DataSprzedazy"] = this.dataWystawienia;
                    this.dok["dok_CenyLiczonaOdNetto"] = this.odNetto;
                    this.dok["dok_WartNetto"] = this.pozycje.Lista.Sum(p => p.WartNetto);
                    this.dok["dok_WartBrutto"] = this.pozycje.Lista.Sum(p => p.WartBrutto);
                    Sql.Wstaw(c, "dok__Dokument", this.dok);
                    int nowy = Sql.Liczba(c, "SELECT MAX(dok_Id) FROM dok__Dokument WHERE dok_NrPelny = @p0", pelny);
                    int lp = 0;
                    foreach (Pozycja p in this.pozycje.Lista)
                        Sql.Wstaw(c, "dok_Pozycja", new Dictionary<string, object> { { "ob_DokHanId", nowy }, { "ob_Lp", ++lp }, { "ob_TowId", p.TowarId },
                            { "ob_Ilosc", p.Ilosc }, { "ob_Jm", p.Jm }, { "ob_Rabat", p.Rabat }, { "ob_CenaNetto", p.CenaNetto }, { "ob_CenaBrutto", p.CenaBrutto },
                            { "ob_WartNetto", p.WartNetto }, { "ob_WartBrutto", p.WartBrutto }, { "ob_VatId", p.VatId }, { "ob_VatProc", p.Stawka } });
                    object kredyt, termin;
                    if (platnik != null && this.dok.TryGetValue("dok_PlatKredyt", out kredyt) && (decimal)kredyt > 0)
                        Sql.Wstaw(c, "nz__Finanse", new Dictionary<string, object> { { "nzf_IdObiektu", platnik }, { "nzf_Typ", TypyDokumentow.Naleznosc },
                            { "nzf_TypObiektu", 1 }, { "nzf_Wartosc", kredyt }, { "nzf_TerminPlatnosci", this.dok.TryGetValue("dok_PlatTermin", out termin) ? termin : this.dataWystawienia },
                            { "nzf_IdDokumentu", nowy } });
                    this.id = nowy;
                    this.numerPelny = pelny;
                    this.netto = (decimal)this.dok["dok_WartNetto"];
                    this.brutto = (decimal)this.dok["dok_WartBrutto"];
                }
            }
            catch (SqlException e)
            {
                throw TypyDokumentow.Blad("Nie udało się zapisać dokumentu: " + e.Message);
            }
        }

        public void Zamknij()
        {
            this.zamkniety = true;
        }
    }

    internal sealed class Pozycje : SuPozycje
    {
        private readonly Sesja sesja;
        internal readonly List<Pozycja> Lista = new List<Pozycja>();

        internal Pozycje(Sesja sesja) { this.sesja = sesja; }

        public object Dodaj(object towarId)
        {
            object[] tw = this.sesja.Wiersze("SELECT tw_Id, tw_JednMiarySprz, tw_IdVatSp FROM tw__Towar WHERE tw_Id = @p0", TypyDokumentow.Id(towarId)).FirstOrDefault();
            if (tw == null)
                throw TypyDokumentow.Blad("Towar o identyfikatorze " + towarId + " nie istnieje.");
            Pozycja p = new Pozycja { TowarId = (int)tw[0], Jm = (string)tw[1], VatId = tw[2] as int? };
            this.Lista.Add(p);
            return p;
        }
    }

    /// <summary>A position; Przelicz sets the rate and the values from the prices before discount.</summary>
    internal sealed class Pozycja : SuPozycja
    {
        internal int TowarId;
        internal int? VatId;
        internal string Jm;
        internal decimal Ilosc, Rabat, CenaNetto, CenaBrutto, Stawka, WartNetto, WartBrutto;

        public decimal IloscJm { set { this.Ilosc = value; } }
        string SuPozycja.Jm { set { this.Jm = value ?? ""; } }
        public decimal RabatProcent { set { this.Rabat = value; } }
        public decimal CenaNettoPrzedRabatem { set { this.CenaNetto = value; } }
        public decimal CenaBruttoPrzedRabatem { set { this.CenaBrutto = value; } }
        object SuPozycja.VatId { set { this.VatId = TypyDokumentow.Id(value); } }

        /// <summary>
        /// From net prices: value net = price after discount x quantity, gross = net plus VAT;
        /// from gross prices the other way round. Amounts are rounded to 0.01.
        /// </summary>
        internal void Przelicz(SqlConnection c, bool odNetto)
        {
            object[] vat = this.VatId == null ? null : Sql.Wiersze(c, "SELECT vat_Stawka FROM sl_StawkaVAT WHERE vat_Id = @p0", this.VatId).FirstOrDefault();
            this.Stawka = vat == null ? 0 : (decimal)vat[0];
            decimal mnoznik = 1 + this.Stawka / 100;
            if (odNetto)
            {
                this.WartNetto = Math.Round(Math.Round(this.CenaNetto * (1 - this.Rabat / 100), 2) * this.Ilosc, 2);
                this.WartBrutto = Math.Round(this.WartNetto * mnoznik, 2);
            }
            else
            {
                this.WartBrutto = Math.Round(Math.Round(this.CenaBrutto * (1 - this.Rabat / 100), 2) * this.Ilosc, 2);
                this.WartNetto = Math.Round(this.WartBrutto / mnoznik, 2);
            }
        }
    }

    internal sealed class Finanse : FinManager
    {
        private readonly Sesja sesja;

        internal Finanse(Sesja sesja) { this.sesja = sesja; }

        public DokumentKasowy DodajKP(object kasaId)
        {
            if (this.sesja.Wiersze("SELECT ks_Id FROM sl_Kasa WHERE ks_Id = @p0", TypyDokumentow.Id(kasaId)).Count == 0)
                throw TypyDokumentow.Blad("Kasa o identyfikatorze " + kasaId + " nie istnieje.");
            return new KasowyObiekt(this.sesja, TypyDokumentow.Id(kasaId));
        }
    }

    /// <summary>A new cash receipt; Zapisz writes it and pays the chosen receivable with it, up to what is left.</summary>
    internal sealed class KasowyObiekt : DokumentKasowy
    {
        private readonly Sesja sesja;
        private readonly Dictionary<string, object> dks = new Dictionary<string, object>();
        private DateTime data = DateTime.Today;
        private decimal kwota;
        private object naleznosc;
        private int id;
        private string numerPelny = "";
        private decimal rozliczono;
        private bool zamkniety;

        internal KasowyObiekt(Sesja sesja, int kasaId)
        {
            this.sesja = sesja;
            this.dks["dks_KasaId"] = kasaId;
        }

        public object KontrahentId { set { this.dks["dks_PodmiotId"] = TypyDokumentow.Id(value); } }
        public DateTime DataWystawienia { set { this.data = value; } }
        public decimal Kwota { set { this.kwota = value; } }
        public string Tytulem { set { this.dks["dks_Tytulem"] = value ?? ""; } }
        public string Opis { set { this.dks["dks_Opis"] = value ?? ""; } }
        public string Wplacil { set { this.dks["dks_Wplacil"] = value ?? ""; } }
        public string Wystawil { set { this.dks["dks_Wystawil"] = value ?? ""; } }
        public object KategoriaId { set { this.dks["dks_KatId"] = TypyDokumentow.Id(value); } }
        public object NaleznoscId { set { this.naleznosc = TypyDokumentow.Id(value); } }
        public object Identyfikator { get { return this.id; } }
        public string NumerPelny { get { return this.numerPelny; } }
        public decimal KwotaRozliczona { get { return this.rozliczono; } }

        public void Zapisz()
        {
            if (this.zamkniety || this.id != 0)
                throw TypyDokumentow.Blad("Dokument kasowy jest zamknięty albo już zapisany.");
            if (this.kwota <= 0)
                throw TypyDokumentow.Blad("Kwota wpłaty musi być większa od zera.");
            object kontrahent;
            if (!this.dks.TryGetValue("dks_PodmiotId", out kontrahent))
                throw TypyDokumentow.Blad("Dowód wpłaty wymaga kontrahenta.");
            try
            {
                using (SqlConnection c = this.sesja.Polacz())
                {
                    if (Sql.Wiersze(c, "SELECT kh_Id FROM kh__Kontrahent WHERE kh_Id = @p0", kontrahent).Count == 0)
                        throw TypyDokumentow.Blad("Kontrahent o identyfikatorze " + kontrahent + " nie istnieje.");
                    decimal pozostalo = 0;
                    if (this.naleznosc != null)
                    {
                        object[] nz = Sql.Wiersze(c, "SELECT nzf_Wartosc FROM nz__Finanse WHERE nzf_Id = @p0 AND nzf_Typ = @p1 AND nzf_IdObiektu = @p2",
                            this.naleznosc, TypyDokumentow.Naleznosc, kontrahent).FirstOrDefault();
                        if (nz == null)
                            throw TypyDokumentow.Blad("Należność o identyfikatorze " + this.naleznosc + " nie istnieje.");
                        pozostalo = (decimal)nz[0];
                    }
                    DateTime rok = new DateTime(this.data.Year, 1, 1);
                    int nr = Sql.Wiersze(c, "SELECT dks_Nr FROM dks__Dokument WHERE dks_DataWyst >= @p0 AND dks_DataWyst < @p1", rok, rok.AddYears(1))
                        .Select(w => (int)w[0]).DefaultIfEmpty(0).Max() + 1;
                    string pelny = TypyDokumentow.NumerPelny(TypyDokumentow.KP, nr, "", rok.Year);
                    decimal rozliczenie = Math.Min(this.kwota, Math.Max(pozostalo, 0));
                    this.dks["dks_Typ"] = TypyDokumentow.KP;
                    this.dks["dks_Nr"] = nr;
                    this.dks["dks_NrPelny"] = pelny;
                    this.dks["dks_DataWyst"] = this.data;
                    this.dks["dks_Kwota"] = this.kwota;
                    this.dks["dks_IdNaleznosci"] = this.naleznosc;
                    this.dks["dks_Rozliczono"] = rozliczenie;
                    Sql.Wstaw(c, "dks__Dokument", this.dks);
                    this.id = Sql.Liczba(c, "SELECT MAX(dks_Id) FROM dks__Dokument WHERE dks_NrPelny = @p0", pelny);
                    if (rozliczenie > 0)
                        Sql.Wykonaj(c, "UPDATE nz__Finanse SET nzf_Wartosc = nzf_Wartosc - @p0, nzf_Splata = nzf_Splata + @p0 WHERE nzf_Id = @p1", rozliczenie, this.naleznosc);
                    this.numerPelny = pelny;
                    this.rozliczono = rozliczenie;
                }
            }
            catch (SqlException e)
            {
                throw TypyDokumentow.Blad("Nie udało się zapisać dowodu wpłaty: " + e.Message);
            }
        }

        public void Zamknij()
        {
            this.zamkniety = true;
        }
    }

    /// <summary>Printouts: the lines of one saved document, and a PDF of pages of lines.</summary>
    internal static class Wydruk
    {
        private static string Kwota(object wartosc) { return ((decimal)wartosc).ToString("0.00", CultureInfo.InvariantCulture); }

        internal static List<string> Strona(SqlConnection c, int id, bool kopia)
        {
            object[] dokument = Sql.Wiersze(c, "SELECT d.dok_Typ, d.dok_NrPelny, d.dok_DataWyst, d.dok_WartNetto, d.dok_WartBrutto, k.kh_Symbol, a.adr_NazwaPelna, a.adr_Ulica, a.adr_NrDomu, a.adr_Kod, a.adr_Miejscowosc, a.adr_NIP"
                + " FROM dok__Dokument d LEFT JOIN kh__Kontrahent k ON k.kh_Id = d.dok_PlatnikId LEFT JOIN adr__Ewid a ON a.adr_IdObiektu = d.dok_PlatnikId AND a.adr_TypAdresu = 1 WHERE d.dok_Id = @p0", id).FirstOrDefault();
            if (dokument == null)
                throw TypyDokumentow.Blad("Dokument o identyfikatorze " + id + " nie istnieje.");
            object[] firma = Sql.Wiersze(c, "SELECT adr_NazwaPelna, adr_NIP FROM adr__Ewid WHERE adr_TypAdresu = 8").FirstOrDefault() ?? new object[] { "", "" };
            List<string> linie = new List<string>
            {
                TypyDokumentow.Nazwa((int)dokument[0]) + " " + dokument[1], kopia ? "KOPIA" : "ORYGINAŁ", "Data wystawienia: " + ((DateTime)dokument[2]).ToString("yyyy-MM-dd"),
                "Sprzedawca: " + firma[0] + ", NIP " + firma[1],
                dokument[5] is DBNull ? "Nabywca: -" : string.Format("Nabywca: {0}, {1}, {2} {3}, {4} {5}, NIP {6}", dokument[5], dokument[6], dokument[7], dokument[8], dokument[9], dokument[10], dokument[11]),
                "Lp. Symbol, nazwa: ilość x cena netto, rabat % = wartość netto / brutto"
            };
            foreach (object[] p in Sql.Wiersze(c, "SELECT p.ob_Lp, t.tw_Symbol, t.tw_Nazwa, p.ob_Ilosc, p.ob_Jm, p.ob_CenaNetto, p.ob_Rabat, p.ob_WartNetto, p.ob_WartBrutto"
                + " FROM dok_Pozycja p INNER JOIN tw__Towar t ON t.tw_Id = p.ob_TowId WHERE p.ob_DokHanId = @p0 ORDER BY p.ob_Lp", id))
                linie.Add(string.Format("{0}. {1}, {2}: {3} {4} x {5}, {6}% = {7} / {8}", p[0], p[1], p[2], ((decimal)p[3]).ToString("0.###", CultureInfo.InvariantCulture),
                    p[4], Kwota(p[5]), Kwota(p[6]), Kwota(p[7]), Kwota(p[8])));
            linie.Add("Razem netto: " + Kwota(dokument[3]) + ", razem brutto: " + Kwota(dokument[4]));
            return linie;
        }

        /// <summary>Polish letters lose their marks; other characters outside ASCII become '?'.</summary>
        private static string Ascii(string tekst)
        {
            StringBuilder wynik = new StringBuilder();
            foreach (char z in tekst.Replace('ł', 'l').Replace('Ł', 'L').Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(z) != UnicodeCategory.NonSpacingMark)
                    wynik.Append(z < 128 ? z : '?');
            return wynik.ToString().Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        /// <summary>One A4 page per document, Helvetica 9 pt; objects 1-3 are catalog, pages and font.</summary>
        internal static byte[] Pdf(List<List<string>> strony)
        {
            List<string> obiekty = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", strony.Select((s, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + strony.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            for (int i = 0; i < strony.Count; i++)
            {
                string tresc = "BT /F1 9 Tf 11 TL 40 800 Td " + string.Join(" ", strony[i].Select(l => "(" + Ascii(l) + ") Tj T*")) + " ET";
                obiekty.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                obiekty.Add("<< /Length " + tresc.Length + " >>\nstream\n" + tresc + "\nendstream");
            }
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> polozenia = new List<int>();
            for (int i = 0; i < obiekty.Count; i++)
            {
                polozenia.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(obiekty[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(obiekty.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int p in polozenia)
                pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(obiekty.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
