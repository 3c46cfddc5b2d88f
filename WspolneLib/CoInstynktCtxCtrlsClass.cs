/*
 * Wraps a creatable COM class whose two members pass window handles paired with an int id.
 * ComConversionLoss marks that the importer could not express some type detail exactly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComConversionLoss]
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("256BA70B-FFC9-4685-B4B1-A5882B3F551D")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoInstynktCtxCtrlsClass : IInstynktCtxCtrls, CoInstynktCtxCtrls
    {
        /// <summary>
        /// The handle goes in by ref as a _RemotableHandle struct, while GetCtxCtrl returns a raw
        /// IntPtr, so the two members use different handle forms.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PutCtxCtrl([In] int lCtrlId, [In][ComAliasName("WspolneLib.wireHWND")] ref _RemotableHandle hWnd);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: ComAliasName("WspolneLib.wireHWND")]
        public virtual extern IntPtr GetCtxCtrl([In] int lCtrlId);
    }
}
