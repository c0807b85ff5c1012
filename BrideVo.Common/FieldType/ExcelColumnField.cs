/*
 * Column indexes for two separate layouts, plus slot numbers for parameter sets, with most values
 * set explicitly so each name keeps its position.
 */
namespace BrideVo.Common.FieldType
{
    /// <summary>
    /// @UUID: 573BA8C8-1B92-4cb6-967F-580529D77245I241076B-CF2B-4c27-BD2C-3355FF1482C7
    /// </summary>
    public enum ColumnIndex
    {
        FieldConstraint = 0,
        GUID = 1,
        Field = 2,
        Rule = 3,
        Enable = 4,
        /// <summary>
        /// These frequency numbers are column positions, not XSFreq values: Freq_Day is 5 here but
        /// 8 in XSFreq, so casting one enum to the other gives the wrong member.
        /// </summary>
        Freq_Day = 5,
        Freq_Week = 6,
        Freq_Month = 7,
        Freq_Quarter = 8,
        Freq_HalfYear = 9,
        Freq_Year = 10,
        Freq_BaseField = 11,
        Freq_DayAdj = 12,
        Freq_WeekAdj = 13,
        Freq_MonthAdj = 14,
        SourceCode = 15,
        DisplayLabel = 16,
        /// <summary>
        /// Gets 17 implicitly, one past DisplayLabel, so renumbering earlier members moves it.
        /// </summary>
        StartOfParamSets,
    }

    /// <summary>
    /// @UUID: F82A2BE0-744F-4b33-BD73-D76C0E119E36I241076B-CF2B-4c27-BD2C-3355FF1482C7
    /// </summary>
    public enum DescriptionColumnIndex
    {
        Field = 0,
        Description = 1,
        Type = 2,
        Classes = 3,
        IsSupportRank = 4,
        /// <summary>
        /// Unit jumps to 15, so 5 through 14 have no name here.
        /// </summary>
        Unit = 15,
    }

    /// <summary>
    /// @UUID: 6B78CB69-119D-4651-ABF4-0F282563C989JA4DA5B5-4CD4-40b9-AE33-523BD45313E2
    /// </summary>
    public enum ParamSets
    {
        Max = 0,
        Min = 1,
        Step = 2
    }

    /// <summary>
    /// @UUID: 8C2A07FD-0313-4afc-9FBF-12B3BAA67F18CAEB34F8-23C7-4052-9A0C-B0FB6F7901F5
    /// </summary>
    public enum ParamSetsEx
    {
        /// <summary>
        /// Max, Min and Step match ParamSets value for value, and Default adds slot 3.
        /// </summary>
        Max = 0,
        Min = 1,
        Step = 2,
        Default = 3
    }
}
