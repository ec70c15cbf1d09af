/*
 * Field usage codes shared with COM clients under a fixed Guid, numbered from 0 through 0x19 (25)
 * with no gaps.
 */
using System;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [Guid("87487993-B11D-11D5-849E-E21175000000")]
    public enum CDAFieldUsage
    {
        CDA_U_UNKNOWN = 0,
        CDA_U_NONE = 1,
        CDA_U_DISPLAY = 2,
        CDA_U_DISPLAY_MF = 3,
        CDA_U_DISPLAY_RM = 4,
        CDA_U_DISPLAY_FSC = 5,
        CDA_U_COMP = 6,
        CDA_U_COMP_RM = 7,
        CDA_U_COMP_1 = 8,
        CDA_U_COMP_1_RM = 9,
        CDA_U_COMP_2 = 10,
        CDA_U_COMP_3 = 11,
        CDA_U_COMP_4 = 12,
        CDA_U_COMP_5 = 13,
        CDA_U_COMP_6 = 14,
        CDA_U_COMP_6_RM = 15,
        CDA_U_COMP_X = 0x10,
        CDA_U_BINARY = 0x11,
        /// <summary>
        /// Hex and decimal literals are mixed here: CDA_U_BIT = 18 sits between 0x11 (17) and 0x13
        /// (19), and CDA_U_DISPLAY_F = 20 equals 0x14.
        /// </summary>
        CDA_U_BIT = 18,
        CDA_U_DISPLAY_E = 0x13,
        CDA_U_DISPLAY_F = 20,
        CDA_U_COMP_3_ACU = 0x15,
        CDA_U_DISPLAY_ACU = 0x16,
        CDA_U_DISPLAY_PASCAL = 0x17,
        CDA_U_COMP_PASCAL = 0x18,
        CDA_U_COMP_XOR = 0x19
    }
}
