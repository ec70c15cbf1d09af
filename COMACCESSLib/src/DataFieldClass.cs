/*
 * Managed wrapper for a COM coclass. Beyond its interfaces it declares RestorePicture, which
 * forwards to the COM object under dispatch id 15.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [TypeLibType(2)]
    [ClassInterface((short)0)]
    [Guid("23226DEB-C3FA-11D5-84D5-10C204000000")]
    [ComImport]
    public class DataFieldClass : IDataField, DataField
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern void RestorePicture();
    }
}
