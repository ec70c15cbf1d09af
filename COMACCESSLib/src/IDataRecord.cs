/*
 * Declares the dual COM interface for editing a record's field layout on a native object. Fields
 * are named, placed by byte offset and length, and described by usage, sign, picture, alphabet,
 * decimals and comma type. Layouts are saved to and loaded from files, and records are tested
 * against a filter. DataRecordClass implements this interface with identical DispIds and
 * signatures.
 */
namespace COMACCESSLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declaration order sets the vtable slots of this dual interface, so members must not be
    /// reordered or inserted.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("23226DE8-C3FA-11D5-84D5-10C204000000"), ComImport]
    public interface IDataRecord
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void SaveStructure([In, MarshalAs(UnmanagedType.BStr)] string filename);
        /// <summary>
        /// field_name is marshalled as a VARIANT, so this method and the other field-taking ones
        /// accept a boxed string or number. The native side decides which kinds it accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void DeleteField([In, MarshalAs(UnmanagedType.Struct)] object field_name);
        /// <summary>
        /// ByteOffset and ByteLength are plain ints with no managed range check, so any check
        /// happens in the native method. The trailing four parameters are optional and default to
        /// ASCII, 0, 0x2d and -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        void AddField([In, MarshalAs(UnmanagedType.BStr)] string fieldname, [In] int ByteOffset, [In] int ByteLength, [In, ComAliasName("COMACCESSLib.CDAFieldUsage")] CDAFieldUsage Usage, [In, ComAliasName("COMACCESSLib.CDAFieldSign")] CDAFieldSign Sign, [In, MarshalAs(UnmanagedType.BStr)] string Picture, [In, ComAliasName("COMACCESSLib.CDAAlphabet")] CDAAlphabet alphabet = CDAAlphabet.CDA_ALPH_ASCII, [In] int Decimals = 0, [In] short comma_type = 0x2d, [In] int insert_after = -1);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void MergeNext([In, MarshalAs(UnmanagedType.Struct)] object field_name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        void DuplicateField([In, MarshalAs(UnmanagedType.Struct)] object source_field, [In, MarshalAs(UnmanagedType.BStr)] string new_field_name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void GuessIt([In, MarshalAs(UnmanagedType.Struct)] object field_name, [In, MarshalAs(UnmanagedType.Interface)] DataFile pFile, [In] int guess_field_name = 0);
        /// <summary>
        /// SplitField takes one existing field, an int split position and two new names, all passed
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        void SplitField([In, MarshalAs(UnmanagedType.Struct)] object field_to_split, [In] int split_pos, [In, MarshalAs(UnmanagedType.BStr)] string name_1, [In, MarshalAs(UnmanagedType.BStr)] string name_2);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        void ResetFilter();
        /// <summary>
        /// Indexed property getter keyed by join_type; C# calls it as a method that returns an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(15)]
        int get_ConformsFilter([In, ComAliasName("COMACCESSLib.CDACompareOper")] CDACompareOper join_type);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        void MergeAll();
        /// <summary>
        /// filename has no [In] attribute here, but a by-value BSTR is marshalled in by default, so
        /// the call behaves like the others.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)]
        void LoadStructure([MarshalAs(UnmanagedType.BStr)] string filename);
    }
}
