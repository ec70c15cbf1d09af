/*
 * Lists seven named sign codes from 0 to 6, with CDA_S_NONE at 0 and so the value of a default
 * instance.
 */
namespace COMACCESSLib
{
    public enum __MIDL_IDataField_0002
    {
        CDA_S_LEAD = 1,
        CDA_S_LEAD_EBCDIC = 5,
        CDA_S_LEAD_SEP = 2,
        CDA_S_NONE = 0,
        CDA_S_TRAIL = 3,
        CDA_S_TRAIL_EBCDIC = 6,
        CDA_S_TRAIL_SEP = 4
    }
}
