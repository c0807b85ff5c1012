using System.Collections.Generic;
using System.Linq;
using BrideVo.Script;

namespace BrideVo.Common
{
    /// <summary>
    /// 命令行参数集
    /// </summary>
    public class CmdArgumentCollection : ListTemp<CmdArgument>
    {
        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public CmdArgumentCollection()
        {
        }

        /// <summary>
        /// 有参数数构造函数
        /// </summary>
        /// <param name="list">参数集</param>
        public CmdArgumentCollection(IEnumerable<CmdArgument> list) : base(list)
        {
        }

        /// <summary>
        /// 命令行参数串
        /// </summary>
        public string CommandLine => string.Join(CmdArgument.Separator, this.Select(item => item.CommandLine).ToArray());
    }
}
