/*
 * Three kinds with codes 0 to 2: wartoscNetto, wartoscBrutto and wartoscNettoWStawce.
 */
namespace Obiekty
{
    public enum RodzajProguEnum
    {
        wartoscNetto = 0,
        wartoscBrutto = 1,
        wartoscNettoWStawce = 2
    }
    ;
}
