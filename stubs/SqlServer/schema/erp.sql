-- Stand-in for SQL Server used for tries and tests: the ERP tables and columns the program reads
-- or writes, and the ERP's two search procedures. T-SQL, loaded through the stand-in's own
-- translator; batches are separated by GO.

CREATE TABLE kh__Kontrahent (
  kh_Id int IDENTITY(1,1) PRIMARY KEY, kh_Symbol varchar(20) NOT NULL, kh_REGON varchar(20) NOT NULL DEFAULT '',
  kh_IdRabat int NULL, kh_Cena int NULL, kh_WWW varchar(50) NOT NULL DEFAULT '', kh_EMail varchar(255) NOT NULL DEFAULT '',
  kh_PlatOdroczone bit NOT NULL DEFAULT 0, kh_MaxDokKred int NOT NULL DEFAULT 0, kh_MaxWartDokKred money NOT NULL DEFAULT 0,
  kh_MaxWartKred money NOT NULL DEFAULT 0, kh_MaxDniSp int NOT NULL DEFAULT 0, kh_Uwagi varchar(500) NOT NULL DEFAULT '',
  kh_PrefKontakt varchar(50) NULL, kh_IdGrupa int NULL, kh_Zablokowany bit NOT NULL DEFAULT 0, kh_ProcGotowka money NOT NULL DEFAULT 0,
  kh_IdFormaP int NULL, kh_MaxWartSp money NOT NULL DEFAULT 0, kh_PESEL varchar(11) NULL, kh_Jednorazowy bit NOT NULL DEFAULT 0,
  kh_Rodzaj int NOT NULL DEFAULT 0)
GO
CREATE TABLE adr__Ewid (
  adr_Id int IDENTITY(1,1) PRIMARY KEY, adr_IdObiektu int NOT NULL, adr_TypAdresu int NOT NULL,
  adr_Nazwa varchar(50) NOT NULL DEFAULT '', adr_NazwaPelna varchar(255) NOT NULL DEFAULT '', adr_Ulica varchar(60) NOT NULL DEFAULT '',
  adr_NrDomu varchar(10) NOT NULL DEFAULT '', adr_NrLokalu varchar(10) NOT NULL DEFAULT '', adr_Miejscowosc varchar(40) NOT NULL DEFAULT '',
  adr_Kod varchar(8) NOT NULL DEFAULT '', adr_IdWojewodztwo int NULL, adr_IdPanstwo int NULL, adr_NIP varchar(20) NOT NULL DEFAULT '')
GO
CREATE TABLE tel__Ewid (
  tel_Id int IDENTITY(1,1) PRIMARY KEY, tel_IdAdresu int NOT NULL, tel_Faks bit NOT NULL DEFAULT 0, tel_Rodzaj int NOT NULL DEFAULT 0,
  tel_Nazwa varchar(20) NOT NULL DEFAULT '', tel_Numer varchar(35) NOT NULL DEFAULT '', tel_Podstawowy bit NOT NULL DEFAULT 0)
GO
CREATE TABLE nz__Finanse (
  nzf_Id int IDENTITY(1,1) PRIMARY KEY, nzf_IdObiektu int NOT NULL, nzf_Typ int NOT NULL, nzf_TypObiektu int NOT NULL,
  nzf_Wartosc money NOT NULL, nzf_Splata money NOT NULL DEFAULT 0, nzf_Zaliczka bit NOT NULL DEFAULT 0, nzf_TerminPlatnosci datetime NULL,
  nzf_IdDokumentu int NULL)
GO
CREATE TABLE kh_CechaKh (ck_IdKhnt int NOT NULL, ck_IdCecha int NOT NULL, PRIMARY KEY (ck_IdKhnt, ck_IdCecha))
GO
CREATE TABLE kh_Pracownik (
  pk_Id int IDENTITY(1,1) PRIMARY KEY, pk_IdKh int NOT NULL, pk_Imie varchar(20) NOT NULL DEFAULT '',
  pk_Nazwisko varchar(51) NOT NULL DEFAULT '', pk_Podstaw bit NOT NULL DEFAULT 0)
GO
CREATE TABLE sl_RodzajKontaktu (rk_Id int PRIMARY KEY, rk_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_FormaPlatnosci (fp_Id int PRIMARY KEY, fp_Nazwa varchar(50) NOT NULL, fp_Termin int NOT NULL DEFAULT 0)
GO
CREATE TABLE xkh_Ewid (khx_IdSource int NOT NULL, khx_Entry varchar(50) NOT NULL)
GO
CREATE TABLE tw__Towar (
  tw_Id int IDENTITY(1,1) PRIMARY KEY, tw_IdGrupa int NULL, tw_JednMiarySprz varchar(10) NOT NULL DEFAULT 'szt.',
  tw_Nazwa varchar(50) NOT NULL, tw_Opis varchar(255) NOT NULL DEFAULT '', tw_IdRabat int NULL, tw_Rodzaj int NOT NULL DEFAULT 1,
  tw_Symbol varchar(20) NOT NULL, tw_IdVatSp int NULL, tw_Uwagi varchar(255) NOT NULL DEFAULT '',
  tw_PodstKodKresk varchar(20) NOT NULL DEFAULT '', tw_Zablokowany bit NOT NULL DEFAULT 0, tw_PKWiU varchar(20) NOT NULL DEFAULT '',
  tw_IdOpakowanie int NULL, tw_SprzedazMobilna bit NOT NULL DEFAULT 0, tw_JMSprzInna bit NOT NULL DEFAULT 0)
GO
CREATE TABLE tw_JednMiary (jm_IdTowar int NOT NULL, jm_IdJednMiary varchar(10) NOT NULL, jm_Przelicznik money NOT NULL, PRIMARY KEY (jm_IdTowar, jm_IdJednMiary))
GO
CREATE TABLE tw_Stan (st_TowId int NOT NULL, st_MagId int NOT NULL, st_Stan money NOT NULL DEFAULT 0, st_StanRez money NOT NULL DEFAULT 0, PRIMARY KEY (st_TowId, st_MagId))
GO
CREATE TABLE tw_Cena (
  tc_IdTowar int PRIMARY KEY,
  tc_CenaNetto1 money NULL, tc_CenaNetto2 money NULL, tc_CenaNetto3 money NULL, tc_CenaNetto4 money NULL, tc_CenaNetto5 money NULL,
  tc_CenaNetto6 money NULL, tc_CenaNetto7 money NULL, tc_CenaNetto8 money NULL, tc_CenaNetto9 money NULL, tc_CenaNetto10 money NULL,
  tc_CenaBrutto1 money NULL, tc_CenaBrutto2 money NULL, tc_CenaBrutto3 money NULL, tc_CenaBrutto4 money NULL, tc_CenaBrutto5 money NULL,
  tc_CenaBrutto6 money NULL, tc_CenaBrutto7 money NULL, tc_CenaBrutto8 money NULL, tc_CenaBrutto9 money NULL, tc_CenaBrutto10 money NULL,
  tc_Zysk1 money NULL, tc_Zysk2 money NULL, tc_Zysk3 money NULL, tc_Zysk4 money NULL, tc_Zysk5 money NULL,
  tc_Zysk6 money NULL, tc_Zysk7 money NULL, tc_Zysk8 money NULL, tc_Zysk9 money NULL, tc_Zysk10 money NULL)
GO
CREATE TABLE tw_Parametr (
  twp_Id int PRIMARY KEY,
  twp_NazwaCeny1 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny2 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny3 varchar(30) NOT NULL DEFAULT '',
  twp_NazwaCeny4 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny5 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny6 varchar(30) NOT NULL DEFAULT '',
  twp_NazwaCeny7 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny8 varchar(30) NOT NULL DEFAULT '', twp_NazwaCeny9 varchar(30) NOT NULL DEFAULT '',
  twp_NazwaCeny10 varchar(30) NOT NULL DEFAULT '')
GO
CREATE TABLE tw_CechaTw (cht_IdTowar int NOT NULL, cht_IdCecha int NOT NULL, PRIMARY KEY (cht_IdTowar, cht_IdCecha))
GO
CREATE TABLE tw_KodKreskowy (kk_Id int IDENTITY(1,1) PRIMARY KEY, kk_IdTowar int NOT NULL, kk_Kod varchar(20) NOT NULL)
GO
CREATE TABLE tw_ZdjecieTw (zd_Id int IDENTITY(1,1) PRIMARY KEY, zd_IdTowar int NOT NULL, zd_Glowne bit NOT NULL DEFAULT 0, zd_Zdjecie image NULL)
GO
CREATE TABLE tw_Komplet (kpl_IdKomplet int NOT NULL, kpl_IdSkladnik int NOT NULL, kpl_Liczba money NOT NULL, PRIMARY KEY (kpl_IdKomplet, kpl_IdSkladnik))
GO
CREATE TABLE fl__Flagi (flg_Id int PRIMARY KEY, flg_IdGrupy int NOT NULL, flg_Numer int NOT NULL, flg_Text varchar(20) NOT NULL DEFAULT '')
GO
CREATE TABLE fl_Wartosc (
  flw_IdGrupyFlag int NOT NULL, flw_IdFlagi int NULL, flw_IdObiektu int NOT NULL, flw_Komentarz varchar(50) NOT NULL DEFAULT '',
  flw_CzasOstatniejZmiany datetime NULL, PRIMARY KEY (flw_IdGrupyFlag, flw_IdObiektu))
GO
CREATE TABLE xtw_Ewid (twx_IdSource int NOT NULL, twx_Entry varchar(50) NOT NULL)
GO
CREATE TABLE pd_Uzytkownik (
  uz_Id int IDENTITY(1,1) PRIMARY KEY, uz_Imie varchar(20) NULL, uz_Nazwisko varchar(51) NULL, uz_IdKasy int NULL,
  uz_IdMagazyn int NULL, uz_Status bit NOT NULL DEFAULT 1, uz_Haslo varchar(255) NULL)
GO
CREATE TABLE sl_Magazyn (mag_Id int PRIMARY KEY, mag_Symbol varchar(3) NOT NULL, mag_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_Kasa (ks_Id int PRIMARY KEY, ks_Symbol varchar(3) NOT NULL, ks_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_CechaKh (ckh_Id int PRIMARY KEY, ckh_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_CechaTw (ctw_Id int PRIMARY KEY, ctw_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_GrupaKh (grk_Id int PRIMARY KEY, grk_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_GrupaTw (grt_Id int PRIMARY KEY, grt_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_Wojewodztwo (woj_Id int PRIMARY KEY, woj_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_Panstwo (pa_Id int PRIMARY KEY, pa_Nazwa varchar(50) NOT NULL)
GO

-- Sales documents (dok_Typ 2 FS, 4 RS, 10 PZ, 11 WZ, 16 ZK, 21 PA; dok_Status as StatusDokumentuEnum),
-- their positions (prices before discount, values after it) and cash receipts (dks_Typ 17 KP).
CREATE TABLE dok__Dokument (
  dok_Id int IDENTITY(1,1) PRIMARY KEY, dok_Typ int NOT NULL, dok_Podtyp int NOT NULL DEFAULT 0, dok_Nr int NOT NULL,
  dok_NrRoz varchar(10) NOT NULL DEFAULT '', dok_NrPelny varchar(30) NOT NULL, dok_PlatnikId int NULL, dok_OdbiorcaId int NULL,
  dok_MagId int NOT NULL, dok_DataWyst datetime NOT NULL, dok_DataSprzedazy datetime NOT NULL, dok_Status int NOT NULL DEFAULT 8,
  dok_Tytul varchar(50) NOT NULL DEFAULT '', dok_Podtytul varchar(50) NOT NULL DEFAULT '', dok_MscWyst varchar(40) NOT NULL DEFAULT '',
  dok_Uwagi varchar(500) NOT NULL DEFAULT '', dok_KatId int NULL, dok_CenyPoziom int NULL, dok_CenyLiczonaOdNetto bit NOT NULL DEFAULT 1,
  dok_PlatGotowka money NOT NULL DEFAULT 0, dok_PlatKredyt money NOT NULL DEFAULT 0, dok_PlatTermin datetime NULL,
  dok_WartNetto money NOT NULL DEFAULT 0, dok_WartBrutto money NOT NULL DEFAULT 0, dok_Odebral varchar(40) NOT NULL DEFAULT '',
  dok_Wystawil varchar(40) NOT NULL DEFAULT '', dok_PersonelId int NULL)
GO
CREATE TABLE dok_Pozycja (
  ob_Id int IDENTITY(1,1) PRIMARY KEY, ob_DokHanId int NOT NULL, ob_Lp int NOT NULL, ob_TowId int NOT NULL, ob_Ilosc money NOT NULL,
  ob_Jm varchar(10) NOT NULL DEFAULT '', ob_Rabat money NOT NULL DEFAULT 0, ob_CenaNetto money NOT NULL, ob_CenaBrutto money NOT NULL,
  ob_WartNetto money NOT NULL, ob_WartBrutto money NOT NULL, ob_VatId int NULL, ob_VatProc money NOT NULL DEFAULT 0)
GO
CREATE TABLE dks__Dokument (
  dks_Id int IDENTITY(1,1) PRIMARY KEY, dks_Typ int NOT NULL, dks_Nr int NOT NULL, dks_NrPelny varchar(30) NOT NULL, dks_KasaId int NOT NULL,
  dks_PodmiotId int NULL, dks_DataWyst datetime NOT NULL, dks_Kwota money NOT NULL, dks_Tytulem varchar(200) NOT NULL DEFAULT '',
  dks_Opis varchar(500) NOT NULL DEFAULT '', dks_Wplacil varchar(100) NOT NULL DEFAULT '', dks_Wystawil varchar(40) NOT NULL DEFAULT '',
  dks_KatId int NULL, dks_IdNaleznosci int NULL, dks_Rozliczono money NOT NULL DEFAULT 0)
GO
-- Document settings per type and subtype, user-defined document kinds, custom fields (pwp_TypObiektu
-- 1 customer, 2 document; pwp_Typ as PoleWlasne.TypPolaWlasnego) and their values.
CREATE TABLE dok_Parametr (
  dpr_Typ int NOT NULL, dpr_Podtyp int NOT NULL, dpr_KatId int NULL, dpr_Tytul varchar(50) NOT NULL DEFAULT '',
  dpr_Podtytul varchar(50) NOT NULL DEFAULT '', dpr_MscWyst varchar(40) NOT NULL DEFAULT '', dpr_CenyPoziom int NULL,
  dpr_LiczonyOdNetto bit NOT NULL DEFAULT 1, dpr_KontrolaWartosci int NOT NULL DEFAULT 0, dpr_Prog int NOT NULL DEFAULT 0,
  dpr_WartoscProgu money NOT NULL DEFAULT 0, dpr_IdDefiniowalny int NOT NULL DEFAULT 0, PRIMARY KEY (dpr_Typ, dpr_Podtyp))
GO
CREATE TABLE dok_Definiowalny (ddf_Id int PRIMARY KEY, ddf_Typ int NOT NULL, ddf_Nazwa varchar(50) NOT NULL, ddf_Symbol varchar(5) NOT NULL)
GO
CREATE TABLE pw_Pole (
  pwp_Id int PRIMARY KEY, pwp_TypObiektu int NOT NULL, pwp_Nazwa varchar(50) NOT NULL, pwp_Typ int NOT NULL,
  pwp_Wymagane bit NOT NULL DEFAULT 0, pwp_WartoscDomyslna varchar(255) NULL, pwp_Pole varchar(30) NOT NULL)
GO
CREATE TABLE pw_Wartosc (
  pww_IdPola int NOT NULL, pww_IdObiektu int NOT NULL, pww_Tekst varchar(255) NULL, pww_Data datetime NULL, pww_Liczba int NULL,
  pww_Kwota money NULL, PRIMARY KEY (pww_IdPola, pww_IdObiektu))
GO
CREATE TABLE sl_StawkaVAT (vat_Id int PRIMARY KEY, vat_Nazwa varchar(10) NOT NULL, vat_Stawka money NOT NULL)
GO
CREATE TABLE sl_Kategoria (kat_Id int PRIMARY KEY, kat_Nazwa varchar(50) NOT NULL)
GO
CREATE TABLE sl_Rabat (rb_Id int PRIMARY KEY, rb_Nazwa varchar(50) NOT NULL, rb_Procent money NOT NULL)
GO
CREATE TABLE kh_Parametr (khp_Id int PRIMARY KEY, khp_IdFormaP int NOT NULL, khp_MaxDniSp int NOT NULL DEFAULT 0)
GO
CREATE TABLE dok_Promocja (prm_Id int PRIMARY KEY, prm_Nazwa varchar(50) NOT NULL, prm_DataOd datetime NOT NULL, prm_DataDo datetime NOT NULL, prm_Rabat money NOT NULL)
GO
CREATE TABLE dok_PromocjaTowar (prt_IdPromocji int NOT NULL, prt_IdTowaru int NOT NULL, PRIMARY KEY (prt_IdPromocji, prt_IdTowaru))
GO
CREATE TABLE dok_PromocjaKontrahent (prk_IdPromocji int NOT NULL, prk_IdKontrahenta int NOT NULL, PRIMARY KEY (prk_IdPromocji, prk_IdKontrahenta))
GO

-- Customers whose search words (xkh_Ewid) start with @search; @cecha -1 = any attribute.
-- Columns: Symbol, Nazwa, Id, and the NIP as a fourth column (the program drops it).
CREATE PROCEDURE spxKhEwid_Select_mobilnySubiekt
  @search nvarchar(100) = NULL, @count int = 100, @rodzaj int = 5, @warand bit = NULL, @cecha int = -1
AS
SELECT TOP (@count) k.kh_Symbol AS Symbol, a.adr_Nazwa AS Nazwa, k.kh_Id AS Id, a.adr_NIP AS NIP
FROM kh__Kontrahent k INNER JOIN adr__Ewid a ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
WHERE k.kh_Zablokowany = 0 AND k.kh_Jednorazowy = 0 AND k.kh_Rodzaj IN (0, 2)
  AND (@search IS NULL OR k.kh_Id IN (SELECT khx_IdSource FROM xkh_Ewid WHERE khx_Entry LIKE @search + '%'))
  AND (ISNULL(@cecha, -1) = -1 OR k.kh_Id IN (SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha = @cecha))
ORDER BY k.kh_Symbol, k.kh_Id
GO

-- Mobile-sale products whose search words (xtw_Ewid) start with @search, with the stock of
-- warehouse @magId in the sales unit, the price of level @poziomCen (net or gross) and the flag.
-- @stzero = 0 leaves out products with nothing available.
CREATE PROCEDURE spxTwEwid_Select_mobilnySubiekt
  @search nvarchar(100) = NULL, @count int = 100, @magId int = 1, @stzero bit = 1, @rezerw bit = 0, @warand bit = NULL,
  @poziomCen int = 1, @brutto bit = 0
AS
SELECT TOP (@count) t.tw_Symbol AS Symbol, t.tw_Nazwa AS Nazwa,
  (s.st_Stan - s.st_StanRez) / t.Przelicznik AS IloscDostepna, s.st_StanRez / t.Przelicznik AS IloscZarezerwowana, t.tw_Id AS Id,
  ISNULL(CASE ISNULL(@poziomCen, 1)
    WHEN 1 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto1 ELSE c.tc_CenaNetto1 END
    WHEN 2 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto2 ELSE c.tc_CenaNetto2 END
    WHEN 3 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto3 ELSE c.tc_CenaNetto3 END
    WHEN 4 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto4 ELSE c.tc_CenaNetto4 END
    WHEN 5 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto5 ELSE c.tc_CenaNetto5 END
    WHEN 6 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto6 ELSE c.tc_CenaNetto6 END
    WHEN 7 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto7 ELSE c.tc_CenaNetto7 END
    WHEN 8 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto8 ELSE c.tc_CenaNetto8 END
    WHEN 9 THEN CASE @brutto WHEN 1 THEN c.tc_CenaBrutto9 ELSE c.tc_CenaNetto9 END
    ELSE CASE @brutto WHEN 1 THEN c.tc_CenaBrutto10 ELSE c.tc_CenaNetto10 END END, 0) AS Cena,
  ISNULL(f.flg_Numer, -1) AS Flaga, 1 AS Rankk
FROM (SELECT tw_Id, tw_Symbol, tw_Nazwa, CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary
        WHERE jm_IdTowar = tw_Id AND jm_IdJednMiary = tw_JednMiarySprz) ELSE CAST(1 AS Money) END AS Przelicznik
      FROM tw__Towar WHERE tw_SprzedazMobilna = 1 AND tw_Zablokowany = 0) t
  INNER JOIN tw_Stan s ON s.st_TowId = t.tw_Id AND s.st_MagId = @magId
  LEFT JOIN tw_Cena c ON c.tc_IdTowar = t.tw_Id
  LEFT JOIN fl_Wartosc w ON w.flw_IdObiektu = t.tw_Id AND w.flw_IdGrupyFlag = 19
  LEFT JOIN fl__Flagi f ON f.flg_Id = w.flw_IdFlagi
WHERE (@search IS NULL OR t.tw_Id IN (SELECT twx_IdSource FROM xtw_Ewid WHERE twx_Entry LIKE @search + '%'))
  AND (@stzero IS NULL OR @stzero = 1 OR s.st_Stan - s.st_StanRez > 0)
ORDER BY t.tw_Symbol, t.tw_Id
