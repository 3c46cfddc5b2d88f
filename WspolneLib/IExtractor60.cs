/*
 * Declares the dual COM interface behind CoExtractor60Class, which can be reached through its
 * vtable or through IDispatch by the DispId on each member. No InterfaceType is given, so the
 * runtime treats it as dual, and members must stay in declaration order after the IDispatch slots.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("83B28A32-8330-4945-AF97-AA4F96837752")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IExtractor60
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        void Init();

        /// <summary>
        /// AddParam accepts any value as a VARIANT, while AddParamString below fixes the value to a
        /// BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        void AddParam([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In][MarshalAs(UnmanagedType.Struct)] object varValue);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        void AddParamString([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In][MarshalAs(UnmanagedType.BStr)] string bstrValue);

        /// <summary>
        /// GetData and GetBufferedData both default wrtType to wrtXml and return a VARIANT as
        /// object; the result's managed type depends on what the native side puts in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetData([In][ComAliasName("WspolneLib.WsResultType")] WsResultType wrtType = WsResultType.wrtXml);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetBufferedData([In][ComAliasName("WspolneLib.WsResultType")] WsResultType wrtType = WsResultType.wrtXml);

        /// <summary>
        /// bstrFilename crosses as a BSTR and is interpreted by the native object, not here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        void SaveLog([In][MarshalAs(UnmanagedType.BStr)] string bstrFilename);
    }
}
