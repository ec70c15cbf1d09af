/*
 * Lists comparison and join codes: six base comparisons take 1 to 6, TRUE and FALSE take 0 and
 * 999, and the two joins take 200 and 201.
 */
namespace COMACCESSLib
{
    public enum __MIDL_IDataField_0006
    {
        CDA_COMPARE_EQ = 1,
        /// <summary>
        /// Each _CU code is its base code plus 100; for example, EQ 1 gives 0x65 = 101 and LE 6
        /// gives 0x6a = 106.
        /// </summary>
        CDA_COMPARE_EQ_CU = 0x65,
        CDA_COMPARE_FALSE = 999,
        CDA_COMPARE_GE = 5,
        CDA_COMPARE_GE_CU = 0x69,
        CDA_COMPARE_GT = 3,
        CDA_COMPARE_GT_CU = 0x67,
        CDA_COMPARE_LE = 6,
        CDA_COMPARE_LE_CU = 0x6a,
        CDA_COMPARE_LT = 4,
        CDA_COMPARE_LT_CU = 0x68,
        CDA_COMPARE_NE = 2,
        CDA_COMPARE_NE_CU = 0x66,
        CDA_COMPARE_TRUE = 0,
        CDA_JOIN_AND = 200,
        CDA_JOIN_OR = 0xc9
    }
}
