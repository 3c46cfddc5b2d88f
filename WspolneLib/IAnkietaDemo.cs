/*
 * Declares a vtable-only COM interface with one parameterless method; calls go straight through
 * the vtable, and a failing HRESULT is thrown as an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("5F278B0F-C3B8-4C4F-B413-C44B752C8798")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnkietaDemo
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ObslugaAnkietDemo();
    }
}
