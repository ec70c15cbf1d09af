/*
 * Declares the dual COM interface of a native data file object. A caller opens it by name, moves
 * through its records in order, by record number or by index, and closes it. ReOpen takes a
 * DataRecord, while IDataRecord.GuessIt takes a DataFile, so the two interfaces are used together.
 */
namespace COMACCESSLib
{
    using stdole;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Member order sets the vtable slots of this dual interface, so members must not be reordered
    /// or inserted.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("23226DE5-C3FA-11D5-84D5-10C204000000"), ComImport, ComConversionLoss]
    public interface IDataFile
    {
        /// <summary>
        /// Only filename is required. guess_seq defaults to 0 and alphabet to CDA_ALPH_ASCII.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Open([In, MarshalAs(UnmanagedType.BStr)] string filename, [In] int guess_seq = 0, [In, ComAliasName("COMACCESSLib.CDAAlphabet")] CDAAlphabet alphabet = CDAAlphabet.CDA_ALPH_ASCII);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Close();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void GotoTop();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void GotoBottom();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void ReadNext();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void ReadPrev();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void ReadByRecNumber([In] int record_number);
        /// <summary>
        /// from_beg is a plain int flag passed unchanged alongside the index number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        void ReadByIndex([In] int index_number, [In] int from_beg);
        /// <summary>
        /// save_rdd defaults to 1, whereas IDataRecord.SaveStructure takes only a file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        void SaveStructure([In, MarshalAs(UnmanagedType.BStr)] string filename, [In] int save_rdd = 1);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        void ReOpen([MarshalAs(UnmanagedType.Interface)] DataRecord pRecord);
        /// <summary>
        /// Returns a raw pointer whose layout and lifetime this declaration does not give. Callers
        /// must know both before reading through it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        IntPtr GetStatData();
    }
}
