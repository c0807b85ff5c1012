/*
 * Script kinds numbered 0 to 4; None, as 0, is the default.
 */
namespace BrideVo.Script
{
    public enum ScriptType
    {
        None = 0,
        Function = 1,
        Indicator = 2,
        Sensor = 3,
        Filter = 4
    }
}
