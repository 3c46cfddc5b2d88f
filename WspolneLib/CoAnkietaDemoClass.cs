/*
 * Exposes a creatable COM class to managed code: constructing it activates the native object by
 * the GUID below, and each call goes to that object through IAnkietaDemo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("DC007914-FF44-4DA4-A15C-E14D3264F8BD")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoAnkietaDemoClass : IAnkietaDemo, CoAnkietaDemo
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ObslugaAnkietDemo();
    }
}
