/*
 * Column indexes 0 to 2, in a separate enum from FieldType.ColumnIndex despite sharing its name.
 */
namespace BrideVo.Common.FieldType.RankExcel
{
    /// <summary>
    /// @UUID: D6FCBB92-EC4E-47d5-B6BC-EA3B2CE94E6AEAC3EFAA-99AD-41e2-B6B6-543A79718DD0
    /// </summary>
    public enum ColumnIndex
    {
        Name = 0,
        ID = 1,
        FreqField = 2
    }
}
