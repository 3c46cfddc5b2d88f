/*
 * Declares a vtable-only COM interface with two methods: one takes no arguments and one takes an
 * array marshalled as a SAFEARRAY. The slot order must match the native vtable.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("D2DCF7F3-3C25-4E5D-A039-0A97E3104383")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPrzypominaczZmianaStawekVat
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PrzypomnijOZmianieVatJesliTrzeba();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PrzypomnijOZmianieVatJesliTrzeba_Nav([In] Array saListaAkcji);
    }
}
