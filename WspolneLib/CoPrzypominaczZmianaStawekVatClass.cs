/*
 * Wraps a creatable COM class and forwards its two calls to the native object through
 * IPrzypominaczZmianaStawekVat; constructing it activates the object by its class GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WspolneLib
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C6DE54CA-AF21-4F2B-8AA3-DA340230B529")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoPrzypominaczZmianaStawekVatClass : IPrzypominaczZmianaStawekVat, CoPrzypominaczZmianaStawekVat
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PrzypomnijOZmianieVatJesliTrzeba();
        /// <summary>
        /// saListaAkcji is a managed Array, which the runtime marshals as a SAFEARRAY whose element
        /// type follows the array's element type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PrzypomnijOZmianieVatJesliTrzeba_Nav([In] Array saListaAkcji);
    }
}
