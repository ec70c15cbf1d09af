/*
 * Declares the creatable COM class for a native data record, whose methods have no managed body:
 * each call is forwarded to the COM object registered under the Guid below. The members edit a
 * record's field layout, save and load that layout by file name, and test the record against a
 * filter. Each member carries the same DispId and signature as its IDataRecord counterpart, so a
 * change to one must be made to both. GuessIt takes a DataFile, which ties records to the file
 * interface.
 */
namespace COMACCESSLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated, so callers reach these
    /// members through IDataRecord or DataRecord. FCanCreate lets `new DataRecordClass()` create
    /// the COM object by this CLSID.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComImport, Guid("23226DE9-C3FA-11D5-84D5-10C204000000")]
    public class DataRecordClass : IDataRecord, DataRecord
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern void SaveStructure([In, MarshalAs(UnmanagedType.BStr)] string filename);
        /// <summary>
        /// field_name is marshalled as a VARIANT (UnmanagedType.Struct), so a boxed string or
        /// number can be passed. Which kinds are accepted is decided by the native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern void DeleteField([In, MarshalAs(UnmanagedType.Struct)] object field_name);
        /// <summary>
        /// Only the first six arguments are required. Omitted ones default to CDA_ALPH_ASCII, zero
        /// decimals, comma_type 0x2d and insert_after -1, and these values are passed as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        public virtual extern void AddField([In, MarshalAs(UnmanagedType.BStr)] string fieldname, [In] int ByteOffset, [In] int ByteLength, [In, ComAliasName("COMACCESSLib.CDAFieldUsage")] CDAFieldUsage Usage, [In, ComAliasName("COMACCESSLib.CDAFieldSign")] CDAFieldSign Sign, [In, MarshalAs(UnmanagedType.BStr)] string Picture, [In, ComAliasName("COMACCESSLib.CDAAlphabet")] CDAAlphabet alphabet = CDAAlphabet.CDA_ALPH_ASCII, [In] int Decimals = 0, [In] short comma_type = 0x2d, [In] int insert_after = -1);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern void MergeNext([In, MarshalAs(UnmanagedType.Struct)] object field_name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void DuplicateField([In, MarshalAs(UnmanagedType.Struct)] object source_field, [In, MarshalAs(UnmanagedType.BStr)] string new_field_name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern void GuessIt([In, MarshalAs(UnmanagedType.Struct)] object field_name, [In, MarshalAs(UnmanagedType.Interface)] DataFile pFile, [In] int guess_field_name = 0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        public virtual extern void SplitField([In, MarshalAs(UnmanagedType.Struct)] object field_to_split, [In] int split_pos, [In, MarshalAs(UnmanagedType.BStr)] string name_1, [In, MarshalAs(UnmanagedType.BStr)] string name_2);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        public virtual extern void ResetFilter();
        /// <summary>
        /// SpecialName with the get_ prefix marks this as the getter of an indexed property keyed
        /// by join_type. C# calls it as a method, and it returns an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(15)]
        public virtual extern int get_ConformsFilter([In, ComAliasName("COMACCESSLib.CDACompareOper")] CDACompareOper join_type);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        public virtual extern void MergeAll();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)]
        public virtual extern void LoadStructure([MarshalAs(UnmanagedType.BStr)] string filename);
    }
}
