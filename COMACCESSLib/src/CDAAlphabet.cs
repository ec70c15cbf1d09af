/*
 * Character-set codes for DataFileClass.Open, which defaults to CDA_ALPH_ASCII; zero is unknown.
 */
using System;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [Guid("87487995-B11D-11D5-849E-E21175000000")]
    public enum CDAAlphabet
    {
        CDA_ALPH_UNKNOWN = 0,
        CDA_ALPH_ASCII = 1,
        CDA_ALPH_EBCDIC = 2,
        CDA_ALPH_JAPANESE = 3
    }
}
