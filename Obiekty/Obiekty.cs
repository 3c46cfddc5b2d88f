/*
 * Declares three enumerations with explicit integer values, so each member keeps a fixed number
 * regardless of declaration order.
 */
namespace Obiekty
{
    #region Enumy

    /// <summary>
    /// Values jump from 1 to 6, so integers 2 to 5 have no named member; casting one still
    /// succeeds, but Enum.IsDefined returns false.
    /// </summary>
    public enum StatusDokumentuEnum
    {
        Wycofany = 0,
        Wywolany = 1,
        BezRezerwacji = 6,
        Zarezerwowany = 7,
        Zrealizowany = 8,
    }

    /// <summary>
    /// Members run contiguously from 0 to 22, one per number.
    /// </summary>
    public enum TableEnum
    {
        KontrahenciCechy = 0,
        KontrahenciGrupy = 1,
        Panstwa = 2,
        KontrahenciParametry = 3,
        Rabaty = 4,
        RodzajeKontaktow = 5,
        Wojewodztwa = 6,
        TowaryCechy = 7,
        TowaryGrupy = 8,
        TowaryNazwyWlasne = 9,
        TowaryPoziomyCen = 10,
        StawkiVAT = 11,
        Kategorie = 12,
        ParametryDokumentow = 13,
        Uprawnienia = 14,
        Promocje = 15,
        PromocjeTowary = 16,
        PromocjeKontrahenci = 17,
        DanePodmiotu = 18,
        Numeracja = 19,
        Definiowalne = 20,
        PolaWlasneDokumenty = 21,
        FlagiWlasne = 22,
    }

    public enum ZmianaZdjeciaEnum
    {
        zmieniono = 0,
        usunieto = 1,
        koniecZmian = 2,
    }
    #endregion
}
