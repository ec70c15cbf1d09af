/*
 * Field sign codes, numbered 0 through 6 without gaps and shared with COM clients under a fixed
 * Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [Guid("87487994-B11D-11D5-849E-E21175000000")]
    public enum CDAFieldSign
    {
        CDA_S_NONE = 0,
        CDA_S_LEAD = 1,
        CDA_S_LEAD_SEP = 2,
        CDA_S_TRAIL = 3,
        CDA_S_TRAIL_SEP = 4,
        CDA_S_LEAD_EBCDIC = 5,
        CDA_S_TRAIL_EBCDIC = 6
    }
}
