/*
 * Status codes for the COM data-access component, each built as 0x8004 in the high 16 bits plus a
 * small code in the low 16 bits, which matches a COM HRESULT with the failure bit set and facility
 * 4. Members are grouped by name prefix into runs of consecutive low codes, some runs are
 * separated by unused gaps, and CDA_ERR__LAST closes the list.
 */
using System;
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [Guid("87487992-B11D-11D5-849E-E21175000000")]
    public enum CDAErrorCode
    {
        /// <summary>
        /// The unchecked cast is needed because 0x80040000 exceeds int.MaxValue, and the constant
        /// would not compile without it. As an int it reads -2147221504, and every member, CDA_OK
        /// included, is negative, so a sign test cannot tell CDA_OK from an error; compare against
        /// the member itself.
        /// </summary>
        CDA_OK = unchecked((int)0x80040000),
        /// <summary>
        /// The parser codes take low codes 0x01 to 0x03. Low code 0x04 has no member, so that value
        /// has no name when converted to the enum.
        /// </summary>
        CDA_ERR_PARSER_WARNINGS = unchecked((int)0x80040001),
        CDA_ERR_PARSER_ERRORS = unchecked((int)0x80040002),
        CDA_ERR_PARSER_SEVERE = unchecked((int)0x80040003),
        CDA_NO_ACTION = unchecked((int)0x80040005),
        CDA_ERR_TERMINAL = unchecked((int)0x80040006),
        /// <summary>
        /// The CDA_ERR_FILE_ codes take 0x0A to 0x0D, after an unused run from 0x07 to 0x09.
        /// </summary>
        CDA_ERR_FILE_CANNOT_CREATE = unchecked((int)0x8004000A),
        CDA_ERR_FILE_CANNOT_OPEN = unchecked((int)0x8004000B),
        CDA_ERR_FILE_CANNOT_REMOVE = unchecked((int)0x8004000C),
        CDA_ERR_FILE_CANNOT_START = unchecked((int)0x8004000D),
        /// <summary>
        /// A new run starts at 0x14 (decimal 20), and 0x0E through 0x13 carry no member.
        /// </summary>
        CDA_ERR_NOT_AVAILABLE = unchecked((int)0x80040014),
        CDA_ERR_BAD_OPTION = unchecked((int)0x80040015),
        CDA_ERR_BAD_DIALECT = unchecked((int)0x80040016),
        CDA_ERR_OVERFLOW = unchecked((int)0x80040017),
        CDA_ERR_LICENSE = unchecked((int)0x80040018),
        /// <summary>
        /// The CDA_ERR_SIG_ codes take 0x1E to 0x20, after a gap from 0x19 to 0x1D.
        /// </summary>
        CDA_ERR_SIG_BAD = unchecked((int)0x8004001E),
        CDA_ERR_SIG_CANT_SET = unchecked((int)0x8004001F),
        CDA_ERR_SIG_INTR = unchecked((int)0x80040020),
        /// <summary>
        /// From here up to 0x72, every low code has a member. CDA_ERR_EXPR_BAD_TREE (0x25) and
        /// CDA_ERR_BAD_TREE (0x4C) are different values, so matching one name never catches the
        /// other.
        /// </summary>
        CDA_ERR_EXPR_BAD_VALUE = unchecked((int)0x80040021),
        CDA_ERR_EXPR_PIC_REPEATER = unchecked((int)0x80040022),
        CDA_ERR_EXPR_PIC_FORMAT = unchecked((int)0x80040023),
        CDA_ERR_EXPR_PIC_CAT = unchecked((int)0x80040024),
        CDA_ERR_EXPR_BAD_TREE = unchecked((int)0x80040025),
        CDA_ERR_EXPR_MISSING_DEF = unchecked((int)0x80040026),
        /// <summary>
        /// The CDA_ERR_PRINT_ codes fill 18 values from 0x27 to 0x38. Their 0x2C code differs from
        /// CDA_ERR_BAD_ARG_NO (0x49) and CDA_ERR_TIC_BAD_ARGNO (0x40), so each must be tested
        /// separately.
        /// </summary>
        CDA_ERR_PRINT_WARNINGS = unchecked((int)0x80040027),
        CDA_ERR_PRINT_ERRORS = unchecked((int)0x80040028),
        CDA_ERR_PRINT_IN_USE = unchecked((int)0x80040029),
        CDA_ERR_PRINT_OPER = unchecked((int)0x8004002A),
        CDA_ERR_PRINT_BAD_PARAMS = unchecked((int)0x8004002B),
        CDA_ERR_PRINT_BAD_ARG_NO = unchecked((int)0x8004002C),
        CDA_ERR_PRINT_COMMAND = unchecked((int)0x8004002D),
        CDA_ERR_PRINT_COND = unchecked((int)0x8004002E),
        CDA_ERR_PRINT_SRC_EOF = unchecked((int)0x8004002F),
        CDA_ERR_PRINT_BAD_FILE_IX = unchecked((int)0x80040030),
        CDA_ERR_PRINT_BAD_CG_TABLE = unchecked((int)0x80040031),
        CDA_ERR_PRINT_OVFL = unchecked((int)0x80040032),
        CDA_ERR_PRINT_LEX_IX_ORDER = unchecked((int)0x80040033),
        CDA_ERR_PRINT_BAD_NODE = unchecked((int)0x80040034),
        CDA_ERR_PRINT_BAD_POSN = unchecked((int)0x80040035),
        CDA_ERR_PRINT_CREATE_FILE = unchecked((int)0x80040036),
        CDA_ERR_PRINT_BAD_STACK = unchecked((int)0x80040037),
        CDA_ERR_PRINT_BAD_XSTART = unchecked((int)0x80040038),
        CDA_ERR_TIC_EOF = unchecked((int)0x80040039),
        CDA_ERR_TIC_BAD_OPER = unchecked((int)0x8004003A),
        CDA_ERR_TIC_BAD_INT = unchecked((int)0x8004003B),
        CDA_ERR_TIC_BAD_FORMAT = unchecked((int)0x8004003C),
        CDA_ERR_TIC_BAD_INDEX = unchecked((int)0x8004003D),
        CDA_ERR_TIC_IO_ERROR = unchecked((int)0x8004003E),
        CDA_ERR_TIC_OVFL = unchecked((int)0x8004003F),
        CDA_ERR_TIC_BAD_ARGNO = unchecked((int)0x80040040),
        /// <summary>
        /// Members 0x41 to 0x46 carry CDA_RC_ and CDA_BR_ prefixes instead of CDA_ERR_. They still
        /// share the 0x8004 high word and negative int value of the error members.
        /// </summary>
        CDA_RC_CVT_NOT_APPLICABLE = unchecked((int)0x80040041),
        CDA_RC_CVT_OK_LOST_PARENT = unchecked((int)0x80040042),
        CDA_RC_CVT_STACK_OVERFLOW = unchecked((int)0x80040043),
        CDA_BR_CANT_MOVE = unchecked((int)0x80040044),
        CDA_RC_ACT_SKIP = unchecked((int)0x80040045),
        CDA_RC_TERMINATE_MACRO = unchecked((int)0x80040046),
        /// <summary>
        /// Codes 0x47 to 0x53 have no subgroup prefix. CDA_ERR_BAD_OPER (0x53) differs from
        /// CDA_ERR_TIC_BAD_OPER (0x3A) and CDA_ERR_QRY_BAD_OPER (0x55).
        /// </summary>
        CDA_ERR_BAD_CURR_BOARD = unchecked((int)0x80040047),
        CDA_ERR_BAD_CURR_EXPR = unchecked((int)0x80040048),
        CDA_ERR_BAD_ARG_NO = unchecked((int)0x80040049),
        CDA_ERR_BAD_BOARD_NO = unchecked((int)0x8004004A),
        CDA_ERR_BAD_MARK_NO = unchecked((int)0x8004004B),
        CDA_ERR_BAD_TREE = unchecked((int)0x8004004C),
        CDA_ERR_NO_ARGS = unchecked((int)0x8004004D),
        CDA_ERR_NO_SIB = unchecked((int)0x8004004E),
        CDA_ERR_NO_PARENT = unchecked((int)0x8004004F),
        CDA_ERR_NO_VALUE = unchecked((int)0x80040050),
        CDA_ERR_SAME_BOARD_NO = unchecked((int)0x80040051),
        CDA_ERR_BAD_ACTION = unchecked((int)0x80040052),
        CDA_ERR_BAD_OPER = unchecked((int)0x80040053),
        /// <summary>
        /// The CDA_ERR_QRY_ codes fill 0x54 to 0x61, fourteen values.
        /// </summary>
        CDA_ERR_QRY_CANT_PARSE = unchecked((int)0x80040054),
        CDA_ERR_QRY_BAD_OPER = unchecked((int)0x80040055),
        CDA_ERR_QRY_BAD_POS = unchecked((int)0x80040056),
        CDA_ERR_QRY_BAD_COMMAND = unchecked((int)0x80040057),
        CDA_ERR_QRY_OPEN_STRING = unchecked((int)0x80040058),
        CDA_ERR_QRY_NO_OPERAND = unchecked((int)0x80040059),
        CDA_ERR_QRY_QUOTES = unchecked((int)0x8004005A),
        CDA_ERR_QRY_BAD_CBR = unchecked((int)0x8004005B),
        CDA_ERR_QRY_NO_CBR = unchecked((int)0x8004005C),
        CDA_ERR_QRY_NO_OBR = unchecked((int)0x8004005D),
        CDA_ERR_QRY_BAD_INT = unchecked((int)0x8004005E),
        CDA_ERR_QRY_TYPE_MISMATCH = unchecked((int)0x8004005F),
        CDA_ERR_QRY_NO_VAR = unchecked((int)0x80040060),
        CDA_ERR_QRY_NO_COMMA = unchecked((int)0x80040061),
        /// <summary>
        /// The CDA_ERR_SL_ codes fill 0x62 to 0x6C, eleven values.
        /// </summary>
        CDA_ERR_SL_ASSERT = unchecked((int)0x80040062),
        CDA_ERR_SL_PARENT = unchecked((int)0x80040063),
        CDA_ERR_SL_NO_PARENT = unchecked((int)0x80040064),
        CDA_ERR_SL_NO_ARG = unchecked((int)0x80040065),
        CDA_ERR_SL_NO_VALUE = unchecked((int)0x80040066),
        CDA_ERR_SL_NO_INTVALUE = unchecked((int)0x80040067),
        CDA_ERR_SL_NO_DO = unchecked((int)0x80040068),
        CDA_ERR_SL_NO_THEN = unchecked((int)0x80040069),
        CDA_ERR_SL_NO_SEMICOLON = unchecked((int)0x8004006A),
        CDA_ERR_SL_NO_END = unchecked((int)0x8004006B),
        CDA_ERR_SL_NOT_APPL = unchecked((int)0x8004006C),
        CDA_ERR_BAD_STORAGE_TYPE = unchecked((int)0x8004006D),
        /// <summary>
        /// The three CDA_ERR_TRANS_ codes, 0x6E to 0x70, sit between the single codes 0x6D and
        /// 0x71.
        /// </summary>
        CDA_ERR_TRANS_NOT_FOUND = unchecked((int)0x8004006E),
        CDA_ERR_TRANS_ALREADY_PRESENT = unchecked((int)0x8004006F),
        CDA_ERR_TRANS_TOO_MANY = unchecked((int)0x80040070),
        CDA_ERR_OCCURS_ERR = unchecked((int)0x80040071),
        CDA_ERR_PICS_UNDEF = unchecked((int)0x80040072),
        /// <summary>
        /// After 0x72 the low codes jump to 0xC8 (decimal 200), and nothing is defined from 0x73 to
        /// 0xC7.
        /// </summary>
        CDA_ERR_DATAREADER = unchecked((int)0x800400C8),
        /// <summary>
        /// The CDA_FERR_ codes run from 0xC9 to 0xDC, twenty consecutive values. For example,
        /// CDA_FERR_EOF is 0x800400CE, which is low code 0xCE or 206.
        /// </summary>
        CDA_FERR_NOT_IMPLEMENTED = unchecked((int)0x800400C9),
        CDA_FERR_ASSERT = unchecked((int)0x800400CA),
        CDA_FERR_BAD_ACCESS_MODE = unchecked((int)0x800400CB),
        CDA_FERR_BAD_ORGANIZATION = unchecked((int)0x800400CC),
        CDA_FERR_UNKNOWN_FILE_FORMAT = unchecked((int)0x800400CD),
        CDA_FERR_EOF = unchecked((int)0x800400CE),
        CDA_FERR_RECORD_NOT_FOUND = unchecked((int)0x800400CF),
        CDA_FERR_FILE_NOT_FOUND = unchecked((int)0x800400D0),
        CDA_FERR_SHARE_VIOLATION = unchecked((int)0x800400D1),
        CDA_FERR_NO_MEMORY = unchecked((int)0x800400D2),
        CDA_FERR_INVALID_INDEX = unchecked((int)0x800400D3),
        CDA_FERR_FILE_NOT_OPEN = unchecked((int)0x800400D4),
        CDA_FERR_READ_ERROR = unchecked((int)0x800400D5),
        CDA_FERR_BAD_ALPHABET = unchecked((int)0x800400D6),
        CDA_FERR_BAD_RDD = unchecked((int)0x800400D7),
        CDA_FERR_NOT_TRANSLATED = unchecked((int)0x800400D8),
        CDA_FERR_ERROR = unchecked((int)0x800400D9),
        CDA_FERR_TRIAL_EXPIRED = unchecked((int)0x800400DA),
        CDA_FERR_UNKNOWN_ERROR = unchecked((int)0x800400DB),
        CDA_FERR_SOFT_ERROR = unchecked((int)0x800400DC),
        /// <summary>
        /// CDA_ERR__LAST is 0x800400DD, one past CDA_FERR_SOFT_ERROR (0xDC), so every other member
        /// is numerically below it. The ordering still holds for the int values because all of them
        /// share the same sign.
        /// </summary>
        CDA_ERR__LAST = unchecked((int)0x800400DD)
    }
}
