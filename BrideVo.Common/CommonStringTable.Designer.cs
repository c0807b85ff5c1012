using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace BrideVo.Common
{
    // Public properties: StringTable (StringTable.cs) looks them up by
    // XSFreq member name with BindingFlags.Public | Static. ResourceManager/Culture stay internal
    // so that StringTable.GetEnum does not see them.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class CommonStringTable
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal CommonStringTable()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BrideVo.Common.CommonStringTable", typeof(CommonStringTable).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Freq_Tick { get { return ResourceManager.GetString("Freq_Tick", resourceCulture); } }
        public static string Freq_1Min { get { return ResourceManager.GetString("Freq_1Min", resourceCulture); } }
        public static string Freq_5Min { get { return ResourceManager.GetString("Freq_5Min", resourceCulture); } }
        public static string Freq_10Min { get { return ResourceManager.GetString("Freq_10Min", resourceCulture); } }
        public static string Freq_15Min { get { return ResourceManager.GetString("Freq_15Min", resourceCulture); } }
        public static string Freq_30Min { get { return ResourceManager.GetString("Freq_30Min", resourceCulture); } }
        public static string Freq_60Min { get { return ResourceManager.GetString("Freq_60Min", resourceCulture); } }
        public static string Freq_Day { get { return ResourceManager.GetString("Freq_Day", resourceCulture); } }
        public static string Freq_Week { get { return ResourceManager.GetString("Freq_Week", resourceCulture); } }
        public static string Freq_Month { get { return ResourceManager.GetString("Freq_Month", resourceCulture); } }
        public static string Freq_DayAdj { get { return ResourceManager.GetString("Freq_DayAdj", resourceCulture); } }
        public static string Freq_WeekAdj { get { return ResourceManager.GetString("Freq_WeekAdj", resourceCulture); } }
        public static string Freq_MonthAdj { get { return ResourceManager.GetString("Freq_MonthAdj", resourceCulture); } }
        public static string Freq_Quarter { get { return ResourceManager.GetString("Freq_Quarter", resourceCulture); } }
        public static string Freq_HalfYear { get { return ResourceManager.GetString("Freq_HalfYear", resourceCulture); } }
        public static string Freq_Year { get { return ResourceManager.GetString("Freq_Year", resourceCulture); } }
        public static string Freq_20Min { get { return ResourceManager.GetString("Freq_20Min", resourceCulture); } }
        public static string Freq_3Min { get { return ResourceManager.GetString("Freq_3Min", resourceCulture); } }
        public static string Freq_45Min { get { return ResourceManager.GetString("Freq_45Min", resourceCulture); } }
        public static string Freq_90Min { get { return ResourceManager.GetString("Freq_90Min", resourceCulture); } }
        public static string Freq_120Min { get { return ResourceManager.GetString("Freq_120Min", resourceCulture); } }
        public static string Freq_180Min { get { return ResourceManager.GetString("Freq_180Min", resourceCulture); } }
        public static string Freq_2Min { get { return ResourceManager.GetString("Freq_2Min", resourceCulture); } }
        public static string Freq_135Min { get { return ResourceManager.GetString("Freq_135Min", resourceCulture); } }
        public static string Freq_240Min { get { return ResourceManager.GetString("Freq_240Min", resourceCulture); } }
        public static string Freq_BaseField { get { return ResourceManager.GetString("Freq_BaseField", resourceCulture); } }
    }
}
