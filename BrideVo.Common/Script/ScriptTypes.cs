/*
 * Argument subtypes numbered 0 to 3; None, as 0, is the default.
 */
namespace BrideVo.Script
{
    public enum ArgSubType
    {
        None = 0,
        Field = 1,
        Expression = 2,
        Date = 3,
    }
}
