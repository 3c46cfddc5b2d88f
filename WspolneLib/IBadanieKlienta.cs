/*
 * Declares a vtable-only COM interface whose single method takes one 32-bit int. Members must keep
 * this order, since callers bind by vtable slot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("8753DAB8-7AC6-41B9-9338-6A3E62C61CA2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBadanieKlienta
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void WykonajBadanie([In] int bNaZadanie);
    }
}
