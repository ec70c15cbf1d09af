/*
 * Lists alphabet codes 0 to 3. CDA_ALPH_UNKNOWN is 0, and CDA_ALPH_ASCII is the name used as the
 * alphabet default in AddField and Open.
 */
namespace COMACCESSLib
{
    public enum __MIDL_IDataField_0003
    {
        CDA_ALPH_ASCII = 1,
        CDA_ALPH_EBCDIC = 2,
        CDA_ALPH_JAPANESE = 3,
        CDA_ALPH_UNKNOWN = 0
    }
}
