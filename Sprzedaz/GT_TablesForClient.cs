using System;
using System.Collections;
using System.Data;
using Obiekty;
using org.fg.sORB;
using SubiektGTDatabase;

namespace Sprzedaz
{
    /// <summary>Tabele slownikowe dla urzadzenia (jedna na sesje urzadzenia) i sprawdzanie ich zmian.</summary>
    public class GT_TablesForClient
    {
        private DatabaseAPI dba;

        /// <summary>
        /// Tabela systemu, ktorej zmiany (wyzwalacze createTablicaTrigger) oznaczaja zmiane tabeli
        /// z TableEnum: nazwy z GT_ReadOnlySynchronizedTables i tabele pozostalych wartosci.
        /// Numeracja nie ma tabeli: zmienia sie z kazdym dokumentem.
        /// </summary>
        private static readonly Hashtable tabeleZmian = new Hashtable(GT_ReadOnlySynchronizedTables.TableNames)
        {
            { TableEnum.ParametryDokumentow, "dok_Parametr" }, { TableEnum.Uprawnienia, "UzytkownicyMobilni" },
            { TableEnum.DanePodmiotu, "adr__Ewid" }, { TableEnum.Definiowalne, "dok_Definiowalny" },
            { TableEnum.PolaWlasneDokumenty, "pw_Pole" }, { TableEnum.FlagiWlasne, "fl__Flagi" }
        };

        /// <summary>Zaklada brakujace wyzwalacze zmian tabel; blad jest logowany, sesja powstaje i tak.</summary>
        public GT_TablesForClient(DatabaseAPI db)
        {
            // Missing triggers are created on every new session. A failure is logged per table, so
            // the other tables still get their trigger and the constructor does not throw.
            this.dba = db;
            // Numeracja has no entry in tabeleZmian, so it never gets a trigger.
            foreach (string tabela in new ArrayList(tabeleZmian.Values))
                try
                {
                    dba.createTablicaTrigger(tabela);
                }
                catch (Exception e)
                {
                    Logger.ErrorMsg(Logger.Tags.CREATE_DB, "GT_TablesForClient: " + tabela, e);
                }
        }

        /// <summary>Tabela dla wartosci TableEnum; nieznana wartosc rzuca ArgumentException.</summary>
        public DataTable GetTable(int table)
        {
            // The cast does not validate the value. A number outside TableEnum falls through to
            // the ArgumentException at the end.
            TableEnum tabela = (TableEnum)table;
            // TableNames is checked first and answered with SELECT *. A value listed there must
            // not also be added among tabeleZmian's own entries: the Hashtable initializer uses
            // Add, which throws on a duplicate key and fails type initialization.
            if (GT_ReadOnlySynchronizedTables.TableNames.ContainsKey(tabela))
                return DokumentyAPI.Zapytanie(dba, "SELECT * FROM " + GT_ReadOnlySynchronizedTables.TableNames[tabela]);
            switch (tabela)
            {
                case TableEnum.ParametryDokumentow:
                    // ISNULL maps a missing category or price level to -1, so these columns never
                    // hold DBNull.
                    return DokumentyAPI.Zapytanie(dba, "SELECT dpr_Typ AS Typ, dpr_Podtyp AS Podtyp, ISNULL(dpr_KatId, -1) AS KategoriaId, dpr_Tytul AS Tytul,"
                        + " dpr_Podtytul AS Podtytul, dpr_MscWyst AS MiejsceWystawienia, ISNULL(dpr_CenyPoziom, -1) AS PoziomCenyId, dpr_LiczonyOdNetto AS LiczonyOdCenNetto,"
                        + " dpr_KontrolaWartosci AS KontrolaWartosci, dpr_Prog AS Prog, dpr_WartoscProgu AS WartoscProgu, dpr_IdDefiniowalny AS DefiniowalnyId FROM dok_Parametr");
                case TableEnum.Uprawnienia:
                    // Only the row of the session's user is returned. An unknown ident gives an
                    // empty table.
                    return DokumentyAPI.Zapytanie(dba, "SELECT um_OfflineOk AS OfflineOk, um_PodgladInnychOk AS PodgladInnychOk, um_Blokada AS Blokada FROM UzytkownicyMobilni"
                        + " WHERE um_Ident = @ident", DokumentyAPI.P("@ident", dba.userIdentId));
                case TableEnum.DanePodmiotu:
                    return DokumentyAPI.Zapytanie(dba, "SELECT adr_Nazwa AS Nazwa, adr_NazwaPelna AS NazwaPelna, adr_Ulica AS Ulica, adr_NrDomu AS NrDomu, adr_NrLokalu AS NrLokalu,"
                        + " adr_Kod AS KodPocztowy, adr_Miejscowosc AS Miejscowosc, adr_NIP AS NIP FROM adr__Ewid WHERE adr_TypAdresu = 8");
                // @rok is 1 January of the server's current local year. UNION ALL takes column
                // names from the first SELECT, so KP rows come back with Rozszerzenie ''.
                case TableEnum.Numeracja:
                    // Ostatnie numery biezacego roku: dokumenty wedlug typu i rozszerzenia, KP osobno.
                    return DokumentyAPI.Zapytanie(dba, "SELECT dok_Typ AS Typ, dok_NrRoz AS Rozszerzenie, MAX(dok_Nr) AS Numer FROM dok__Dokument WHERE dok_DataWyst >= @rok"
                        + " GROUP BY dok_Typ, dok_NrRoz UNION ALL SELECT dks_Typ, '', MAX(dks_Nr) FROM dks__Dokument WHERE dks_DataWyst >= @rok GROUP BY dks_Typ",
                        DokumentyAPI.P("@rok", new DateTime(DateTime.Today.Year, 1, 1)));
                case TableEnum.Definiowalne:
                    return DokumentyAPI.Zapytanie(dba, "SELECT ddf_Id AS Id, ddf_Typ AS Typ, ddf_Nazwa AS Nazwa, ddf_Symbol AS Symbol FROM dok_Definiowalny");
                case TableEnum.PolaWlasneDokumenty:
                    return DokumentyAPI.Zapytanie(dba, "SELECT pwp_Id AS Id, pwp_Nazwa AS Nazwa, pwp_Typ AS TypInt, pwp_Wymagane AS Wymagane, pwp_Pole AS Pole FROM pw_Pole"
                        + " WHERE pwp_TypObiektu = @typ", DokumentyAPI.P("@typ", DokumentyAPI.TypObiektuPolaWlasne));
                case TableEnum.FlagiWlasne:
                    // Flags of goods (TW) are left out.
                    return DokumentyAPI.Zapytanie(dba, "SELECT flg_Id AS Id, flg_IdGrupy AS TypObiektu, flg_Numer AS Ikona, flg_Text AS Tekst FROM fl__Flagi WHERE flg_IdGrupy <> @towary",
                        DokumentyAPI.P("@towary", (int)FlagaWlasna.TypObiektuEnum.TW));
            }
            throw new ArgumentException("Nieznana tabela: " + table);
        }

        /// <summary>Dla kazdej wartosci TableEnum (indeks): 1, gdy tabela zmienila sie po chwili ticks, inaczej 0.</summary>
        public byte[] CheckSlownikModtime(long ticks)
        {
            // The array is indexed by (int)tabela. TableEnum values must run 0..n-1 without gaps,
            // or this indexing fails.
            byte[] zmiany = new byte[Enum.GetValues(typeof(TableEnum)).Length];
            // Numeracja is always reported as changed and, through short-circuit, is never looked
            // up. Every other TableEnum value needs an entry in tabeleZmian.
            foreach (TableEnum tabela in Enum.GetValues(typeof(TableEnum)))
                zmiany[(int)tabela] = (byte)(tabela == TableEnum.Numeracja || dba.checkTablicaModtime((string)tabeleZmian[tabela]) > ticks ? 1 : 0);
            return zmiany;
        }
    }
}
