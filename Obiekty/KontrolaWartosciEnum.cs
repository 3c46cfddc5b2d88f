/*
 * Three levels with codes 0 to 2: wylaczona, ostrzezenie and blokada.
 */
namespace Obiekty
{
    public enum KontrolaWartosciEnum
    {
        wylaczona = 0,
        ostrzezenie = 1,
        blokada = 2
    } ;
}
