/*
 * Declares the dual COM interface behind CoWizardVatClass, callable through its vtable or through
 * IDispatch. Dispatch ids start at 1610743808 (0x60020000) and rise by one per member in
 * declaration order. Inserting or reordering members therefore shifts both the vtable slots and
 * the ids. No method returns an HRESULT to managed callers; a failing HRESULT is thrown as an
 * exception instead.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [Guid("528E5A30-4BDC-48AD-B554-D39A5508943E")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IWizardVat
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        void RunWiz();

        /// <summary>
        /// The native int is returned unchanged here, as it is in DodanoNoweStawki.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743809)]
        int WykonanoWizard();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743810)]
        void DodajStawkiVat();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743811)]
        void ProfilujZestawienia();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743812)]
        void DodajWydrukiVat();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743813)]
        void DodajWydrukiVatSub();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743814)]
        void RunWizzardSilent();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743815)]
        void UstawDefParamsSubGT();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743816)]
        void UstawWykoanieKartotekiTowSubGT();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743817)]
        int DodanoNoweStawki();

        /// <summary>
        /// pConn must expose IDispatch, because the runtime hands the native side that interface
        /// pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743818)]
        void SetConnection([In][MarshalAs(UnmanagedType.IDispatch)] object pConn);

        /// <summary>
        /// dtDate crosses as an OLE automation DATE, a double of whole days plus a fraction of a
        /// day.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743819)]
        void RunWizzardSilentDate([In] DateTime dtDate);
    }
}
