/*
 * Builds, once in the static constructor, a lookup from TableEnum values to table-name strings and
 * hands it out through TableNames. The getter returns the same Hashtable instance on every call,
 * so any Add or Remove made through it is seen by every later caller.
 */
using System.Collections;

namespace Obiekty
{
    /// <summary>
    /// Mapuje podane tabele na jej nazwy
    /// </summary>
    public static class GT_ReadOnlySynchronizedTables
    {
        private static Hashtable tableNames;

        public static Hashtable TableNames
        {
            get { return GT_ReadOnlySynchronizedTables.tableNames; }
        }

        static GT_ReadOnlySynchronizedTables()
        {
            // Keys are boxed TableEnum values, so a lookup must pass a TableEnum; a plain int with
            // the same value is not equal to them, and the indexer then returns null.
            tableNames = new Hashtable();
            tableNames.Add(TableEnum.KontrahenciCechy, "sl_CechaKh");
            tableNames.Add(TableEnum.KontrahenciGrupy, "sl_GrupaKh");
            tableNames.Add(TableEnum.Panstwa, "sl_Panstwo");
            tableNames.Add(TableEnum.KontrahenciParametry, "kh_Parametr");
            tableNames.Add(TableEnum.Rabaty, "sl_Rabat");
            tableNames.Add(TableEnum.RodzajeKontaktow, "sl_RodzajKontaktu");
            tableNames.Add(TableEnum.Wojewodztwa, "sl_Wojewodztwo");
            tableNames.Add(TableEnum.TowaryCechy, "sl_CechaTw");
            tableNames.Add(TableEnum.TowaryGrupy, "sl_GrupaTw");
            tableNames.Add(TableEnum.TowaryNazwyWlasne, "tw_Parametr");
            // TowaryNazwyWlasne and TowaryPoziomyCen both map to tw_Parametr, so the name alone
            // does not tell which key it came from.
            tableNames.Add(TableEnum.TowaryPoziomyCen, "tw_Parametr");
            tableNames.Add(TableEnum.StawkiVAT, "sl_StawkaVAT");
            tableNames.Add(TableEnum.Kategorie, "sl_Kategoria");
            tableNames.Add(TableEnum.Promocje, "dok_Promocja");
            tableNames.Add(TableEnum.PromocjeKontrahenci, "dok_PromocjaKontrahent");
            tableNames.Add(TableEnum.PromocjeTowary, "dok_PromocjaTowar");
        }
    }
}
