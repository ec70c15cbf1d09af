/*
 * Declares a dual COM interface exposing only RestorePicture, which is called by DispId 15 on the
 * native data field object.
 */
namespace COMACCESSLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("23226DEA-C3FA-11D5-84D5-10C204000000"), ComImport]
    public interface IDataField
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        void RestorePicture();
    }
}
