/*
 * Managed wrapper for a COM file object, with each extern member forwarding to the registered
 * coclass by dispatch id. A caller passes a file name and alphabet to Open, then positions and
 * reads through the other calls, and ends with Close. Because these are interop calls without
 * PreserveSig, a failing HRESULT from any of them arrives as an exception, not as a status value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    /// <summary>
    /// ComConversionLoss records that some COM type information could not be carried into the
    /// managed signatures.
    /// </summary>
    [ComConversionLoss]
    [TypeLibType(2)]
    [ClassInterface((short)0)]
    [Guid("23226DE6-C3FA-11D5-84D5-10C204000000")]
    [ComImport]
    public class DataFileClass : IDataFile, DataFile
    {
        /// <summary>
        /// When C# callers omit the optional arguments, they default to guess_seq 0 and
        /// CDA_ALPH_ASCII. ComAliasName keeps the COM alias of the alphabet type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        public virtual extern void Open([In][MarshalAs(UnmanagedType.BStr)] string filename, [In] int guess_seq = 0, [In][ComAliasName("COMACCESSLib.CDAAlphabet")] CDAAlphabet alphabet = CDAAlphabet.CDA_ALPH_ASCII);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void Close();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        public virtual extern void GotoTop();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void GotoBottom();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        public virtual extern void ReadNext();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        public virtual extern void ReadPrev();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        public virtual extern void ReadByRecNumber([In] int record_number);
        /// <summary>
        /// Both arguments are plain ints passed through unchanged; from_beg is an int, not a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(8)]
        public virtual extern void ReadByIndex([In] int index_number, [In] int from_beg);
        /// <summary>
        /// save_rdd defaults to 1 when the caller leaves it out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern void SaveStructure([In][MarshalAs(UnmanagedType.BStr)] string filename, [In] int save_rdd = 1);
        /// <summary>
        /// The record is marshalled as a COM interface pointer to the same object the caller holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(16)]
        public virtual extern void ReOpen([MarshalAs(UnmanagedType.Interface)] DataRecord pRecord);
        /// <summary>
        /// This returns a raw native pointer with no managed type, so reading it needs Marshal
        /// calls and a layout agreed with the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(17)]
        public virtual extern IntPtr GetStatData();
    }
}
