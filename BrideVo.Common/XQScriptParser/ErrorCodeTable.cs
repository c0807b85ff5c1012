/*
 * Defines the error codes as string constants that serve as the resource keys
 * ELException.GetErrMsg looks up in each localized message table, so every code here needs a
 * matching entry in all three tables. The codes fall into an E0xxx series and an E1xxx series, and
 * the E1xxx numbering has gaps before E1051.
 */
namespace XQScriptParser
{
    /// <summary>
    /// Because these are const, their values are copied into each calling assembly at compile time;
    /// changing a value needs those assemblies rebuilt before it takes effect.
    /// </summary>
    public class ErrorCodeTable
    {
        /// <summary>
        /// E0xxx codes.
        /// </summary>
        public const string ERR_NOTLOADED = "E0001";
        public const string ERR_INTERNAL = "E0002";
        public const string ERR_LEXICAL = "E0003";
        /// <summary>
        /// Also chosen by ELException for syntax errors whose unexpected token is not (EOF); its
        /// template gets the token as {0} and the quoted expected symbols as {1}.
        /// </summary>
        public const string ERR_SYNTAX = "E0004";
        public const string ERR_COMMENT = "E0005";

        /// <summary>
        /// E1xxx codes; each value must stay unique, since two names sharing one value would show
        /// the same message.
        /// </summary>
        public const string ERR_INVALID = "E1001";
        public const string ERR_INVALID_FUNCARGS = "E1004";
        public const string ERR_INVALID_VARNAME = "E1005";
        public const string ERR_DUPLICATE_VARNAME = "E1006";
        public const string ERR_UNDECLARED_VARIABLE = "E1008";
        public const string ERR_INVALID_ARRAY_DECLARATION = "E1009";
        public const string ERR_INVALID_ARRAY_REFERENCE = "E1010";
        public const string ERR_UNKNOWN_IDENTIFIER = "E1013";
        public const string ERR_TYPES_ARE_NOT_COMPATIBLE = "E1015";
        public const string ERR_VARIABLE_TYPE = "E1016";
        public const string ERR_INVALID_NAMESPACE = "E1017";
        public const string ERR_ARRAY_VAR_OR_REFINPUT_EXPECTED = "E1018";
        public const string ERR_SIMPLE_VAR_NO_BACKREF = "E1020";
        public const string ERR_FUNC_REF_SELF = "E1021";
        public const string ERR_WRONG_INPUT_EXPR = "E1022";
        public const string ERR_INPUT_TYPE = "E1023";
        public const string ERR_FIELD_NO_BACK_REF = "E1024";
        public const string ERR_EXPECT_LOGICAL_EXPR = "E1025";
        public const string ERR_INVALID_BREAK = "E1026";
        public const string ERR_UNVERIFIED_FUNC = "E1027";
        public const string ERR_INVALID_INPUT = "E1028";
        public const string ERR_INVALID_EXPR = "E1029";
        public const string ERR_X_NOT_SUPPORT_IN_Y = "E1030";
        public const string ERR_NOT_SUPPORT_ID = "E1031";
        public const string ERR_ASSIGN_HISTORY_VALUE = "E1032";
        public const string ERR_NOT_ARRAY = "E1033";
        public const string ERR_OFFSET = "E1034";
        public const string ERR_WRONG_COUNT_FNC_ARG = "E1035";
        public const string ERR_WRONG_COUNT_N_OR_MORE_FNC_ARG = "E1036";
        public const string ERR_WRONG_FNC_ARG = "E1037";
        public const string ERR_WRONG_COUNT_MORE_FNC_ARG = "E1038";
        public const string ERR_WRONG_USE_FIELD = "E1039";
        public const string ERR_WRONG_USE_IDEN = "E1040";
        /// <summary>
        /// Used by ELException when the unexpected token is exactly "(EOF)"; its template receives
        /// only the expected-symbol list, as {0}.
        /// </summary>
        public const string ERR_SYNTAX_EOF = "E1041";
        public const string ERR_TYPES_ARE_NOT_COMPATIBLE_BINARY_OPERAND = "E1042";
        public const string ERR_TYPES_ARE_NOT_COMPATIBLE_BINARY_OPERATOR = "E1043";
        public const string ERR_TYPES_ARE_NOT_COMPATIBLE_UNARY = "E1044";
        public const string ERR_TYPES_ARE_NOT_COMPATIBLE_FOR = "E1045";
        public const string ERR_INVALID_EMPTY_STATEMENT = "E1046";
        public const string ERR_CASE_EXPR = "E1047";
        public const string ERR_INPUT_ARRAY_NO_INDICE = "E1048";
        public const string ERR_INPUT_NOT_ARRAY_WITH_INDICE = "E1049";
        public const string ERR_ILLEGAL_VAR_NAME = "E1050";
        
        /// <summary>
        /// From here the E1xxx sequence continues without gaps up to E1077.
        /// </summary>
        public const string ERR_ERR_USE_OUTPUTFIELD = "E1051";
        public const string ERR_WRONG_FNC_ARG_REVERSE = "E1052";
        public const string ERR_EMPTY_SCRIPT = "E1053";

        public const string ERR_NOT_SUPPORT_StartWith = "E1054";
        public const string ERR_O_FIELD_NOT_SUPPORT_GETFIELDDATE = "E1055";
        public const string ERR_DUPLICATE_INPUT_NAME = "E1056";
        public const string ERR_INVALID_PATH = "E1057";
        public const string ERR_INVALID_SYMBOLID = "E1058";

        public const string ERR_INVALID_NAMEDPARAMETER = "E1059";
        public const string ERR_NOT_SUPPORT_NAMEDPARAMETER = "E1060";
        public const string ERR_NAMEDPARAM_BEFORE_POSPARAM = "E1061";
        public const string ERR_LACK_REQUIREDPARAM = "E1062";
        public const string ERR_MULTI_OUTPUTFIELD_ORDER = "E1063";

        /// <summary>
        /// Names ending in 2 or 3 are distinct keys with distinct values from the unsuffixed names
        /// they resemble, so each needs its own message entry.
        /// </summary>
        public const string ERR_PARAMETER_INPUT = "E1064";
        public const string ERR_DIFFERENT_TYPE = "E1065";
        public const string ERR_DUPLICATE_KEY = "E1066";
        public const string ERR_WRONG_FNC_ARG2 = "E1067";
        public const string ERR_WRONG_COUNT_FNC_ARG2 = "E1068";
        public const string ERR_WRONG_FUC_ARG3 = "E1069";
        public const string ERR_DIFFERENT_VALUE_TYPE = "E1070";

        public const string ERR_FIELD_NOT_SUPPORT_PARAM = "E1071";
        public const string ERR_ONLY_LITERAL = "E1072";
        public const string ERR_PARAM_COMPARE = "E1073";
        public const string ERR_OUT_RANGE = "E1074";
        public const string ERR_OUT_RANGE2 = "E1075";
        public const string ERR_NUMBER_COMPARE = "E1076";
        /// <summary>
        /// E1077 is the highest code; one added after it also needs entries in all three resource
        /// tables before GetErrMsg can return its text.
        /// </summary>
        public const string ERR_PLOT_NO_SUPPORT_BACK_REF = "E1077";
    }
}
