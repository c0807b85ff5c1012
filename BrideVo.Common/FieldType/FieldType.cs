/*
 * Field categories with implicit values, from None as 0 to SIF as 6.
 */
namespace BrideVo.Common.FieldType
{
    public enum FieldType
    {
        None,
        Quote,
        Hist,
        TA,
        Filter,
        BS,
        SIF,
    }
}
