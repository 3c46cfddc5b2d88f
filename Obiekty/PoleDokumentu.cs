/*
 * Six document field identifiers with fixed integer codes 0 to 5.
 */
namespace Obiekty
{
    public enum PoleDokumentu
    {
        kategoria = 0,
        tytul = 1,
        podtytul = 2,
        rodzajCeny = 3,
        poziomCeny = 4,
        miejsceWyst = 5
    } ;
}
