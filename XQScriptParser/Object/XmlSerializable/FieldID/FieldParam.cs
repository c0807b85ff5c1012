/*
 * A field's Param element holds a type, a semicolon-separated value list and a default.
 * GetParamListCollection splits the list and keeps empty pieces, so "a;;b" gives three entries.
 */
using System;
using System.Collections.Generic;
using static BrideVo.Xml.XmlHelper;
using BrideVo.Common;
using BrideVo.Attributes;

namespace XQScriptParser.Object.XmlSerializable.FieldID
{
    using XmlSerializable = BrideVo.Xml.XmlHelper.XmlSerializable;

    [XmlName("Param")]
    public class FieldParam : XmlSerializable
    {
        public ELType Type;
        public string List;

        public string Default;

        public List<string> GetParamListCollection()
        {
            List<string> l = new List<string>();
            foreach(string s in this.List.Split(';'))
            {
                l.Add(s);
            }
            return l;
        }
    }
}
