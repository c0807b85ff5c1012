/*
 * Holds one command-line option and its optional value, and joins them with the shared Separator
 * when a value is present.
 */
namespace BrideVo.Common
{
    /// <summary>
    /// 命令行参数（选项与其值）
    /// </summary>
    public class CmdArgument
    {
        /// <summary>
        /// 参数之间的分隔符
        /// </summary>
        public static string Separator = " ";

        public string Option { get; set; }
        /// <summary>
        /// When Value is null or empty, CommandLine is Option alone: ("-o", "") gives "-o", while
        /// ("-o", "x") gives "-o x".
        /// </summary>
        public string Value { get; set; }

        public CmdArgument(string sOption)
        {
            Option = sOption;
        }

        public CmdArgument(string sOption, string sValue)
        {
            Option = sOption;
            Value = sValue;
        }

        /// <summary>
        /// 命令行参数串
        /// </summary>
        public string CommandLine => string.IsNullOrEmpty(Value) ? Option : Option + Separator + Value;
    }
}
