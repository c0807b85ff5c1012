using System.Collections.Generic;
using BrideVo.Script;

namespace BrideVo.Common
{
    /// <summary>
    /// 用于描述依赖性图的类
    /// </summary>
    public interface IDependentGraph
    {
        /// <summary>
        /// 得到顺序
        /// </summary>
        /// <param name="scripts">要得到编译顺序的脚本</param>
        /// <returns></returns>
        ScriptDocCollection GetBuildOrder(ScriptDocCollection scripts);

        /// <summary>
        /// 并发版编译
        /// </summary>
        /// <param name="scripts">集合参数</param>
        /// <returns></returns>
        CompileNodeCollection GetBuildOrderConcurrently(ScriptDocCollection scripts);
        /// <summary>
        /// 获取一个脚本的所有下层脚本
        /// </summary>
        /// <param name="script">该脚本</param>
        /// <returns></returns>
        Dictionary<string, bool> GetDependentScript(ScriptDoc script);
    }
}
