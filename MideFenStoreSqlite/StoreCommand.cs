using System;

namespace XQScriptStore
{
    /// <summary>
    /// 排入命令队列, 由命令处理线程执行的存储命令.
    /// </summary>
    public class StoreCommand
    {
        /// <summary>
        /// 通知 StoreChanged 时的命令 (如 StoreCommandDefine.CMD__*)
        /// </summary>
        public object Command { get; set; }

        /// <summary>
        /// The work the command thread runs for this queued command.
        /// </summary>
        public Action Execute { get; set; }
    }
}
