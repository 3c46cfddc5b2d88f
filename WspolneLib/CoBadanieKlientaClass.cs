/*
 * Wraps a creatable COM class; constructing it activates the native object by its class GUID, and
 * WykonajBadanie passes its 32-bit int argument through unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7A043C63-BEB7-4604-918D-60F0C5C63BBC")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoBadanieKlientaClass : IBadanieKlienta, CoBadanieKlienta
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void WykonajBadanie([In] int bNaZadanie);
    }
}
