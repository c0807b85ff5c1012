/*
 * An XML-serializable record of a named constant: its name, value, assembly, type and enum value,
 * all held as strings.
 */
using System;
using BrideVo.Attributes;

namespace XQScriptParser.Object.ConstantName
{
    public class constant : BrideVo.Xml.XmlHelper.XmlSerializable
    {
        public string name { get; set; }
        public string value { get; set; }
        public string assembly { get; set; }
        public string type { get; set; }
        public string enum_value { get; set; }
    }
}
