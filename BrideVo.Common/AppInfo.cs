namespace BrideVo.Common
{
    /// <summary>
    /// Values are bit flags to be OR-ed: bits 0 and 1 hold ReadOnly and SourceCodeReadable, bits 4
    /// to 6 the DLL state. For example, ReadOnly with DllDirty is 0x21.
    /// </summary>
    public enum StatusCode
    {
        Normal                                  = 0,
        ReadOnly                                = 1,
        SourceCodeReadable                      = 2,

        /*
            0100 0000   (High)[4] DLLOK
            0010 0000   (High)[3] DLLDirty
            0001 0000   (High)[2] DLLNone

            R/OW
            0000 0010   (Low)[1] SourceCodeReadable
            0000 0001   (Low)[0] Readonly

            NOTE: SourceCodeReadable and Readonly are unable to co-exist with DLLOK.
        */
        DllNone                                 = 0x10,
        DllDirty                                = 0x20,
        DllOK                                   = 0x40,
    };

    /// <summary>
    /// @UUID: 50D6B118-C5BC-4425-A5B2-67F76691657CLA4C3B93-223A-45c7-8A6F-5FBCD38E6540
    /// </summary>
    public enum InfoType
    {
        /// <summary>
        /// Numbering starts at 1, so default(InfoType), which is 0, matches no member.
        /// </summary>
        InfoType_Instance                       = 1,
        InfoType_CalcMode                       = 2,
        InfoType_IsRealTime                     = 3
    };

    /// <summary>
    /// Members without an explicit value are numbered from 1 in declaration order, so Freq_Year is
    /// 16 and Freq_11Min is 27. Inserting or reordering a member shifts every later stored value,
    /// so new members go after Freq_11Min.
    /// </summary>
    public enum XSFreq
    {
        Freq_Tick = 1,   //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_1Min,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_5Min,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_10Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_15Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_30Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_60Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_Day,        //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_Week,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_Month,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_DayAdj,     //DO NOT Change it as it is going to be stored as int in portfolio    复权日
        Freq_WeekAdj,    //DO NOT Change it as it is going to be stored as int in portfolio    复权周
        Freq_MonthAdj,   //DO NOT Change it as it is going to be stored as int in portfolio    复权月
        Freq_Quarter,    //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_HalfYear,   //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_Year,        //DO NOT Change it as it is going to be stored as int in portfolio
        /// <summary>
        /// Numeric order is not duration order from here on: Freq_20Min (17) sorts above Freq_Year
        /// (16).
        /// </summary>
        Freq_20Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_3Min,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_45Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_90Min,      //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_120Min,     //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_180Min,     //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_2Min,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_135Min,     //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_240Min,     //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_6Min,       //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_11Min,      //DO NOT Change it as it is going to be stored as int in portfolio

        /// <summary>
        /// Set explicitly, so it stays 999 however many members come before it. Freq_MAX lies above
        /// every member.
        /// </summary>
        Freq_BaseField = 999,    //DO NOT Change it as it is going to be stored as int in portfolio
        Freq_MAX = 1000,
    };
}
