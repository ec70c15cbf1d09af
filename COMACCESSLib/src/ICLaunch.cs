/*
 * Declares a dual COM interface through which a caller passes application names, a parameter
 * string and a file name to a native object as BSTRs, and reads int results from CheckApp and
 * GetExitCode.
 */
namespace COMACCESSLib
{
    using stdole;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A dual interface takes its vtable slots in declaration order, so reordering or inserting
    /// members here breaks calls made through the vtable.
    /// </summary>
    [ComImport, Guid("BBFBF873-D6B9-4165-8F93-C74D80E15AF4"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ICLaunch
    {
        /// <summary>
        /// DispId -512 is the standard stock Font property id. The let_ prefix with SpecialName
        /// makes this a by-value property setter that takes an IFontDisp.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(-512)]
        void let_Font([In, MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp")] IFontDisp ppFont);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        int CheckApp([In, MarshalAs(UnmanagedType.BStr)] string AppName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void RunApp([In, MarshalAs(UnmanagedType.BStr)] string AppName, [In, MarshalAs(UnmanagedType.BStr)] string @params);
        /// <summary>
        /// GetExitCode takes no arguments, so its result comes from state held by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        int GetExitCode();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void Abort();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void Clear();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void Kill([In, MarshalAs(UnmanagedType.BStr)] string filename);
    }
}
