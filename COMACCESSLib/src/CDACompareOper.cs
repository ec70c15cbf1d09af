/*
 * Comparison, join and constant-result codes shared with COM clients under a fixed Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [Guid("87487998-B11D-11D5-849E-E21175000000")]
    public enum CDACompareOper
    {
        CDA_COMPARE_TRUE = 0,
        CDA_COMPARE_EQ = 1,
        CDA_COMPARE_NE = 2,
        CDA_COMPARE_GT = 3,
        CDA_COMPARE_LT = 4,
        CDA_COMPARE_GE = 5,
        CDA_COMPARE_LE = 6,
        /// <summary>
        /// Each _CU code is its plain counterpart plus 100, for example EQ 1 becomes 0x65 (101) and
        /// LE 6 becomes 0x6A (106).
        /// </summary>
        CDA_COMPARE_EQ_CU = 0x65,
        CDA_COMPARE_NE_CU = 0x66,
        CDA_COMPARE_GT_CU = 0x67,
        CDA_COMPARE_LT_CU = 0x68,
        CDA_COMPARE_GE_CU = 0x69,
        CDA_COMPARE_LE_CU = 0x6A,
        /// <summary>
        /// The join codes are 200 and 0xC9 (201), and CDA_COMPARE_FALSE is 0x3E7 (999).
        /// </summary>
        CDA_JOIN_AND = 200,
        CDA_JOIN_OR = 0xC9,
        CDA_COMPARE_FALSE = 0x3E7
    }
}
