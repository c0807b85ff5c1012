/*
 * Declares XML-serializable element types for extra script information gathered during parsing.
 * Most carry a single val string; freq lists its supported frequencies in support, and
 * ValueFunction carries a name instead. Every value is held as a string, so flags such as
 * IsScriptSetTB keep their state as text.
 */
using BrideVo.Xml;

namespace BrideVo.Script.Property.Extra
{
    /// <summary>
    /// 解析時記下的腳本附加資訊；每種項目只保留一個（項目沒有屬性，Set 即取代同類項目）
    /// </summary>
    public class Extra : XmlHelper.XmlSerializable
    {
    }

    /// <summary>腳本執行版本</summary>
    public class ScriptRunVer : XmlHelper.XmlSerializable { public string val; }

    /// <summary>腳本層級設定，內含 freq</summary>
    public class script : XmlHelper.XmlSerializable { }

    /// <summary>腳本支援的頻率</summary>
    public class freq : XmlHelper.XmlSerializable { public string support; }

    /// <summary>各圖表的對齊方式</summary>
    public class SetAlign : XmlHelper.XmlSerializable { public string val; }

    /// <summary>腳本設定了 SetTotalBar</summary>
    public class IsScriptSetTB : XmlHelper.XmlSerializable { public string val; }

    public class TotalBar : XmlHelper.XmlSerializable { public string val; }

    /// <summary>腳本設定了 SetBarBack</summary>
    public class IsScriptSetBB : XmlHelper.XmlSerializable { public string val; }

    /// <summary>腳本設定了 SetFirstBarDate</summary>
    public class IsScriptSetFBD : XmlHelper.XmlSerializable { public string val; }

    public class FirstBarDate : XmlHelper.XmlSerializable { public string val; }

    public class ValueFunction : XmlHelper.XmlSerializable { public string name; }

    /// <summary>警示時播放聲音</summary>
    public class RetSound : XmlHelper.XmlSerializable { public string val; }
}
