/*
 * Wraps a creatable COM class exposing IWizard2013: RunWiz takes no input, and WykonanoWizard
 * hands back a 32-bit int from the native object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("BABEC028-419D-457F-A632-0F07DB873D71")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoWizard2013Class : IWizard2013, CoWizard2013
    {
        /// <summary>
        /// Dispatch ids 1610743808 and 1610743809 are 0x60020000 and 0x60020001, the ids given in
        /// sequence to dual-interface members; late-bound calls rely on them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        public virtual extern void RunWiz();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743809)]
        public virtual extern int WykonanoWizard();
    }
}
