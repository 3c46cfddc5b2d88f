-- Stand-in for SQL Server used for tries and tests: the small seed company (README.md, "Seed").
-- T-SQL, loaded through the stand-in's translator after erp.sql; ids of IDENTITY columns follow
-- the order of the rows.

INSERT INTO sl_Magazyn VALUES (1, 'MAG', 'Magazyn główny')
INSERT INTO sl_Kasa VALUES (1, 'KAS', 'Kasa główna')
INSERT INTO sl_CechaKh VALUES (1, 'Hurt'), (2, 'Detal'), (3, 'Mobilny')
INSERT INTO sl_CechaTw VALUES (1, 'Promocja'), (2, 'Nowość')
INSERT INTO sl_GrupaKh VALUES (1, 'Stali klienci'), (2, 'Nowi klienci')
INSERT INTO sl_GrupaTw VALUES (1, 'Napoje'), (2, 'Słodycze')
INSERT INTO sl_Wojewodztwo VALUES (1, 'mazowieckie'), (2, 'małopolskie'), (3, 'wielkopolskie')
INSERT INTO sl_Panstwo VALUES (1, 'Polska'), (2, 'Niemcy')
INSERT INTO sl_RodzajKontaktu VALUES (1, 'Telefon'), (2, 'E-mail'), (3, 'Faks')
INSERT INTO sl_FormaPlatnosci VALUES (1, 'Gotówka', 0), (2, 'Przelew 14 dni', 14)
GO

-- Customers 1-4 (4 is blocked); their main addresses are adr_Id 1-4, the own company's is 5.
INSERT INTO kh__Kontrahent (kh_Symbol, kh_REGON, kh_WWW, kh_EMail, kh_PlatOdroczone, kh_MaxDokKred, kh_MaxWartDokKred, kh_MaxWartKred,
  kh_MaxDniSp, kh_Uwagi, kh_PrefKontakt, kh_IdGrupa, kh_ProcGotowka, kh_IdFormaP, kh_MaxWartSp, kh_PESEL, kh_Rodzaj, kh_Zablokowany)
VALUES ('ALFA', '012345678', 'www.alfa.example', 'biuro@alfa.example', 1, 5, 10000, 20000, 3, 'Stały klient', 'Telefon', 1, 0, 2, 2500, NULL, 0, 0),
  ('BETA', '', '', 'beta@beta.example', 0, 0, 0, 0, 0, '', 'E-mail', 2, 5, 1, 0, NULL, 2, 0),
  ('KOWALSKI', '', '', '', 0, 0, 0, 0, 0, '', NULL, NULL, 0, NULL, 0, '80010112345', 0, 0),
  ('ZAMKNIETY', '', '', '', 0, 0, 0, 0, 0, 'Zablokowany', NULL, NULL, 0, NULL, 0, NULL, 0, 1)
INSERT INTO adr__Ewid (adr_IdObiektu, adr_TypAdresu, adr_Nazwa, adr_NazwaPelna, adr_Ulica, adr_NrDomu, adr_NrLokalu, adr_Miejscowosc, adr_Kod,
  adr_IdWojewodztwo, adr_IdPanstwo, adr_NIP)
VALUES (1, 1, 'Alfa Sp. z o.o.', 'Alfa Spółka z ograniczoną odpowiedzialnością', 'Marszałkowska', '10', '5', 'Warszawa', '00-001', 1, 1, '5213000001'),
  (2, 1, 'Beta s.c.', 'Beta spółka cywilna', 'Floriańska', '3', '', 'Kraków', '31-019', 2, 1, '6762000002'),
  (3, 1, 'Jan Kowalski', 'Jan Kowalski', 'Polna', '7', '', 'Poznań', '60-101', 3, 1, ''),
  (4, 1, 'Zamknięty Sp. j.', 'Zamknięty Spółka jawna', 'Krótka', '1', '', 'Łódź', '90-001', NULL, 1, '7272000004'),
  (1, 8, 'Firma Testowa', 'Firma Testowa Sp. z o.o.', 'Testowa', '1', '', 'Warszawa', '00-950', 1, 1, '5250000000')
INSERT INTO tel__Ewid (tel_IdAdresu, tel_Faks, tel_Rodzaj, tel_Nazwa, tel_Numer, tel_Podstawowy)
VALUES (1, 0, 1, 'Biuro', '22 111 22 33', 1), (1, 1, 3, 'Faks', '22 111 22 34', 0), (2, 0, 2, 'Komórka', '600 100 200', 1)
INSERT INTO kh_CechaKh VALUES (1, 1), (1, 3), (2, 2), (3, 3)
INSERT INTO kh_Pracownik (pk_IdKh, pk_Imie, pk_Nazwisko, pk_Podstaw) VALUES (1, 'Anna', 'Zielińska', 0), (1, 'Piotr', 'Nowak', 1)
INSERT INTO xkh_Ewid VALUES (1, 'ALFA'), (1, 'Alfa'), (1, '5213000001'), (2, 'BETA'), (2, 'Beta'), (2, '6762000002'),
  (3, 'KOWALSKI'), (3, 'Jan'), (3, 'Kowalski'), (4, 'ZAMKNIETY')
-- Settlements (nzf_TypObiektu 1): 39 receivable, 40 liability, 41 payment; customer 1 has one
-- receivable overdue by 30 days and one not yet due, customer 2 a liability.
INSERT INTO nz__Finanse (nzf_IdObiektu, nzf_Typ, nzf_TypObiektu, nzf_Wartosc, nzf_Splata, nzf_Zaliczka, nzf_TerminPlatnosci)
VALUES (1, 39, 1, 1230.50, 0, 0, getdate() + -30), (1, 39, 1, 500, 100, 0, getdate() + 10), (1, 41, 1, 200, 0, 1, getdate() + -5),
  (2, 40, 1, 320.99, 0, 0, getdate() + 7)
GO

-- Products 1-6: 4 is a set of 1 and 3, 5 has no stock, 6 is not for mobile sale.
INSERT INTO tw__Towar (tw_Symbol, tw_Nazwa, tw_Opis, tw_IdGrupa, tw_Rodzaj, tw_JednMiarySprz, tw_JMSprzInna, tw_PodstKodKresk, tw_IdVatSp,
  tw_PKWiU, tw_SprzedazMobilna, tw_Zablokowany)
VALUES ('KAWA-500', 'Kawa ziarnista 500 g', 'Arabika', 1, 1, 'szt.', 0, '5901234123457', 1, '10.83.11', 1, 0),
  ('HERBATA', 'Herbata czarna', 'Opakowanie po 3 szt.', 1, 1, 'opak.', 1, '5901234123464', 1, '', 1, 0),
  ('CZEKOLADA', 'Czekolada gorzka', '', 2, 1, 'szt.', 0, '5901234123471', 1, '', 1, 0),
  ('ZESTAW', 'Zestaw prezentowy', 'Kawa i dwie czekolady', NULL, 8, 'szt.', 0, '5901234123488', 1, '', 1, 0),
  ('WODA-05', 'Woda mineralna 0,5 l', '', 1, 1, 'szt.', 0, '5901234123495', 1, '', 1, 0),
  ('ARCHIWUM', 'Towar wycofany', '', NULL, 1, 'szt.', 0, '', NULL, '', 0, 0)
INSERT INTO tw_JednMiary VALUES (2, 'opak.', 3)
INSERT INTO tw_Stan VALUES (1, 1, 50, 5), (2, 1, 100, 10), (3, 1, 200, 0), (4, 1, 10, 0), (5, 1, 0, 0), (6, 1, 5, 0)
INSERT INTO tw_Cena (tc_IdTowar, tc_CenaNetto1, tc_CenaNetto2, tc_CenaNetto3, tc_CenaBrutto1, tc_CenaBrutto2, tc_CenaBrutto3)
VALUES (1, 40, 36, 34, 43.2, 38.88, 36.72), (2, 12, 10.8, 10, 14.76, 13.28, 12.3), (3, 5.5, 5, 4.8, 5.94, 5.4, 5.18),
  (4, 50, 45, 42, 54, 48.6, 45.36), (5, 1.5, 1.4, 1.3, 1.85, 1.72, 1.6), (6, 10, 9, 8, 12.3, 11.07, 9.84)
UPDATE tw_Cena SET tc_CenaNetto4 = tc_CenaNetto3, tc_CenaNetto5 = tc_CenaNetto3, tc_CenaNetto6 = tc_CenaNetto3, tc_CenaNetto7 = tc_CenaNetto3,
  tc_CenaNetto8 = tc_CenaNetto3, tc_CenaNetto9 = tc_CenaNetto3, tc_CenaNetto10 = tc_CenaNetto3, tc_CenaBrutto4 = tc_CenaBrutto3,
  tc_CenaBrutto5 = tc_CenaBrutto3, tc_CenaBrutto6 = tc_CenaBrutto3, tc_CenaBrutto7 = tc_CenaBrutto3, tc_CenaBrutto8 = tc_CenaBrutto3,
  tc_CenaBrutto9 = tc_CenaBrutto3, tc_CenaBrutto10 = tc_CenaBrutto3
INSERT INTO tw_Parametr VALUES (1, 'Detaliczna', 'Hurtowa', 'Specjalna', 'Cena 4', 'Cena 5', 'Cena 6', 'Cena 7', 'Cena 8', 'Cena 9', 'Cena 10')
INSERT INTO tw_CechaTw VALUES (1, 1), (3, 2)
INSERT INTO tw_KodKreskowy (kk_IdTowar, kk_Kod) VALUES (1, '2000000000015'), (3, '2000000000039')
INSERT INTO tw_Komplet VALUES (4, 1, 1), (4, 3, 2)
-- A 2x2 red PNG, the main picture of product 3.
INSERT INTO tw_ZdjecieTw (zd_IdTowar, zd_Glowne, zd_Zdjecie)
VALUES (3, 1, 0x89504E470D0A1A0A0000000D4948445200000002000000020802000000FDD49A730000001049444154789C6338212707440C100A001F260411A28F22AF0000000049454E44AE426082)
INSERT INTO fl__Flagi VALUES (1, 19, 1, 'Czerwona'), (2, 19, 2, 'Zielona')
INSERT INTO fl_Wartosc VALUES (19, 1, 1, 'Sprawdzić termin', getdate())
INSERT INTO xtw_Ewid VALUES (1, 'KAWA-500'), (1, 'Kawa'), (2, 'HERBATA'), (2, 'Herbata'), (3, 'CZEKOLADA'), (3, 'Czekolada'),
  (4, 'ZESTAW'), (4, 'Zestaw'), (5, 'WODA-05'), (5, 'Woda'), (6, 'ARCHIWUM')
GO

-- Documents: VAT rates, categories, discounts, settings of FS and PA, a document kind, a custom
-- field of documents, document flags (groups 4 FS, 6 PA), promotions; no documents yet.
INSERT INTO sl_StawkaVAT VALUES (1, '23', 23), (2, '8', 8), (3, '5', 5), (4, '0', 0), (5, 'zw', 0)
INSERT INTO sl_Kategoria VALUES (1, 'Sprzedaż'), (2, 'Sprzedaż mobilna')
INSERT INTO sl_Rabat VALUES (1, 'Stały klient', 5)
INSERT INTO kh_Parametr VALUES (1, 1, 0)
INSERT INTO dok_Parametr (dpr_Typ, dpr_Podtyp, dpr_KatId, dpr_Tytul, dpr_MscWyst, dpr_CenyPoziom) VALUES (2, 0, 2, 'Faktura', 'Warszawa', 1), (21, 0, NULL, '', 'Warszawa', NULL)
INSERT INTO dok_Definiowalny VALUES (1, 16, 'Zamówienie mobilne', 'ZM')
INSERT INTO pw_Pole (pwp_Id, pwp_TypObiektu, pwp_Nazwa, pwp_Typ, pwp_Wymagane, pwp_Pole) VALUES (1, 2, 'Numer zamówienia klienta', 3, 0, 'pww_Tekst')
INSERT INTO fl__Flagi VALUES (3, 4, 1, 'Pilne'), (4, 6, 2, 'Sprawdzony')
INSERT INTO dok_Promocja VALUES (1, 'Kawa taniej', getdate() + -1, getdate() + 30, 10)
INSERT INTO dok_PromocjaTowar VALUES (1, 1)
INSERT INTO dok_PromocjaKontrahent VALUES (1, 1)
GO

-- Operators; uz_Haslo = Encode(password, 16) (README.md): jan123, anna, szef.
INSERT INTO pd_Uzytkownik (uz_Imie, uz_Nazwisko, uz_IdKasy, uz_IdMagazyn, uz_Haslo)
VALUES ('Jan', 'Kowalski', 1, 1, '007A0070007C002200260026'), ('Anna', 'Nowak', 1, 1, '0071007F007C0072'), ('Szef', NULL, 1, 1, '0063006B00770075')
