/*
 * Managed view of a COM coclass: creating it activates the COM object registered under its Guid,
 * and each extern member forwards to that object by dispatch id, with strings marshalled as BSTR.
 * It declares _ICLaunchEvents as its event source, and _ICLaunchEvents_SinkHelper passes those
 * callbacks on to delegates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using stdole;

namespace COMACCESSLib
{
    [TypeLibType(2)]
    [Guid("C85974E9-B0CB-4063-BBA5-88E3FD557A0B")]
    [ClassInterface((short)0)]
    [ComSourceInterfaces("COMACCESSLib._ICLaunchEvents\0\0")]
    [ComImport]
    public partial class CLaunchClass : ICLaunch, CLaunch, _ICLaunchEvents_Event
    {
        /// <summary>
        /// There is no C# body: InternalCall with MethodCodeType.Runtime makes the runtime route
        /// the call through COM interop, and a failing HRESULT surfaces as an exception rather than
        /// a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        public virtual extern int CheckApp([In][MarshalAs(UnmanagedType.BStr)] string AppName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void RunApp([In][MarshalAs(UnmanagedType.BStr)] string AppName, [In][MarshalAs(UnmanagedType.BStr)] string @params);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        public virtual extern int GetExitCode();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void Abort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        public virtual extern void Clear();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        public virtual extern void Kill([In][MarshalAs(UnmanagedType.BStr)] string filename);
        /// <summary>
        /// Dispatch id -512 is the standard one for a Font property, and SpecialName marks this as
        /// a property accessor rather than a plain method.
        /// </summary>
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern void let_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] IFontDisp ppFont);
    }
}
