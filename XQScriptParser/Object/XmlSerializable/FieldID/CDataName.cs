/*
 * Wraps one string as an XmlHelper serializable node marked with XmlCDataNode; its text form is
 * the raw value.
 */
using BrideVo.Attributes;
using static BrideVo.Xml.XmlHelper;
using System;

namespace XQScriptParser.Object.XmlSerializable.FieldID
{
    /// <summary>
    /// Indicator for CData parsing.
    /// </summary>
    [XmlCDataNode]
    public class CDataName : BrideVo.Xml.XmlHelper.XmlSerializable
    {
        public string Value { get; set; }

        public CDataName(string value)
        {
            this.Value = value;
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Compares the value against the other node's ToString, ordinally and ignoring case, so
        /// any node type with the same text counts as equal.
        /// </summary>
        public override bool Equals(BrideVo.Xml.XmlHelper.XmlSerializable obj)
        {
            return Value.Equals(obj.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
