/*
 * Two callback delegates, each taking a GlobalConfig plus either params arguments or a ScriptDoc.
 */
using BrideVo.Script;

namespace BrideVo.Common.Event
{
    public delegate void CompileCallback(GlobalConfig config, params object[] args);
    public delegate void ScriptOperateCallback(GlobalConfig config, ScriptDoc script);            
}
