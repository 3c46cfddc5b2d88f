/*
 * Lists document kinds as fixed integer codes 0 to 12, with Undefined as 13.
 */
namespace Obiekty
{
    public enum DokumentEnum
    {
        FS = 0,
        RS = 1,
        ZK = 2,
        PZ = 3,
        WZ = 4,
        KP = 5,
        PA = 6,
        PAi = 7,
        FSz = 8,
        FSzal = 9,
        FSzk = 10,
        FSzc = 11,
        ZKzal = 12,
        Undefined = 13
    } 
}
