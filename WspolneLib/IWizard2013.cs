/*
 * Declares a dual COM interface with two members, reachable by vtable or IDispatch. Dispatch ids
 * 1610743808 and 1610743809 equal 0x60020000 and 0x60020001, the ids assigned in sequence to
 * dual-interface members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("00C1A402-ACC2-4F91-831B-5FC98AF00CB0")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IWizard2013
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        void RunWiz();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743809)]
        int WykonanoWizard();
    }
}
