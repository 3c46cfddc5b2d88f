/*
 * Binds managed code to a creatable COM class whose calls reach the native object through the
 * IExtractor60 interface. Each method carries the same dispatch id as its interface counterpart,
 * so early-bound and late-bound callers reach the same member. A failing HRESULT from any call
 * surfaces as a managed exception rather than a return value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C800B470-D5DC-47E9-837D-9E55DCF1340A")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoExtractor60Class : IExtractor60, CoExtractor60
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        public virtual extern void Init();

        /// <summary>
        /// varValue is marshalled as a VARIANT, so the runtime picks the VARIANT type from the
        /// managed value's type, and a null becomes VT_EMPTY.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void AddParam([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In][MarshalAs(UnmanagedType.Struct)] object varValue);

        /// <summary>
        /// Both strings cross as BSTRs, and a null string is passed as a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        public virtual extern void AddParamString([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In][MarshalAs(UnmanagedType.BStr)] string bstrValue);

        /// <summary>
        /// Callers that omit wrtType get WsResultType.wrtXml; the VARIANT result comes back as the
        /// managed type matching its contents, so callers must cast it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetData([In][ComAliasName("WspolneLib.WsResultType")] WsResultType wrtType = WsResultType.wrtXml);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetBufferedData([In][ComAliasName("WspolneLib.WsResultType")] WsResultType wrtType = WsResultType.wrtXml);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        public virtual extern void SaveLog([In][MarshalAs(UnmanagedType.BStr)] string bstrFilename);
    }
}
