/*
 * Wraps a creatable COM class that implements IWizardVat, so each call here is forwarded to the
 * native object's matching interface member. Eight of the twelve members take no arguments and
 * return nothing. Of the other four, two return 32-bit ints, one passes a dispatch object and one
 * passes a date. The wrapper declares no fields, so any state kept between calls lives in the
 * native object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FE96A3A0-35DA-49C9-899E-600B1E326052")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoWizardVatClass : IWizardVat, CoWizardVat
    {
        /// <summary>
        /// Dispatch ids run from 1610743808 (0x60020000) upward by one per member, matching
        /// IWizardVat; they must stay in step with the interface for late-bound callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        public virtual extern void RunWiz();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743809)]
        public virtual extern int WykonanoWizard();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743810)]
        public virtual extern void DodajStawkiVat();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743811)]
        public virtual extern void ProfilujZestawienia();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743812)]
        public virtual extern void DodajWydrukiVat();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743813)]
        public virtual extern void DodajWydrukiVatSub();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743814)]
        public virtual extern void RunWizzardSilent();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743815)]
        public virtual extern void UstawDefParamsSubGT();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743816)]
        public virtual extern void UstawWykoanieKartotekiTowSubGT();

        /// <summary>
        /// The native 32-bit int is returned as is, and no conversion to bool is applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743817)]
        public virtual extern int DodanoNoweStawki();

        /// <summary>
        /// pConn is marshalled as an IDispatch pointer, so the object passed must be usable through
        /// IDispatch or the call fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743818)]
        public virtual extern void SetConnection([In][MarshalAs(UnmanagedType.IDispatch)] object pConn);

        /// <summary>
        /// dtDate is marshalled as an OLE automation DATE, a double holding whole days plus a
        /// fraction of a day.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743819)]
        public virtual extern void RunWizzardSilentDate([In] DateTime dtDate);
    }
}
