/*
 * Declares a dispatch-only callback interface with three parameterless notifications, plus one
 * parameterless delegate type for each notification so that managed handlers can be typed to
 * match.
 */
namespace COMACCESSLib
{
    using stdole;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// InterfaceIsIDispatch means calls arrive by DispId through IDispatch, so the DispIds must
    /// match the native side; declaration order does not matter here.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("D956D0C1-813C-47F0-846F-662115A914E5")]
    public interface _ICLaunchEvents
    {
        /// <summary>
        /// PreserveSig stops the runtime from turning a returned HRESULT into an exception for
        /// these calls.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Initialize();
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Terminate();
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void TextChange();
    }

    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM. Each one is void and takes no
    /// parameters, like the method it is named for.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ICLaunchEvents_InitializeEventHandler();

    [ComVisible(false)]
    public delegate void _ICLaunchEvents_TerminateEventHandler();

    [ComVisible(false)]
    public delegate void _ICLaunchEvents_TextChangeEventHandler();
}
