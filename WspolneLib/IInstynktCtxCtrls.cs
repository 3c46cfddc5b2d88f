/*
 * Declares a vtable-only COM interface that passes window handles with an int id.
 * ComConversionLoss flags type library detail the importer could not map.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComConversionLoss]
    [ComImport]
    [Guid("9F742B49-C2AC-4103-9A44-6A18D13A40F6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInstynktCtxCtrls
    {
        /// <summary>
        /// PutCtxCtrl takes the handle by ref as a _RemotableHandle struct, yet GetCtxCtrl returns
        /// a plain IntPtr.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PutCtxCtrl([In] int lCtrlId, [In][ComAliasName("WspolneLib.wireHWND")] ref _RemotableHandle hWnd);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: ComAliasName("WspolneLib.wireHWND")]
        IntPtr GetCtxCtrl([In] int lCtrlId);
    }
}
