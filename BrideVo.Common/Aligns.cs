namespace BrideVo.Common
{
    /// <summary>
    /// 對齊模式
    /// </summary>
    public enum AlignMode
    {
        /// <summary>
        /// BS型
        /// </summary>
        BS = 1,

        /// <summary>
        /// RF型
        /// </summary>
        RevenueFinancial = 2
    } ;
}
