/*
 * Base class of the syntax tree nodes. It holds the grammar rule, the first token's text, the
 * source position, a sequence number, the result type and the input flag. Its virtual Clone,
 * NodeTranslate, NodeToBackRef and GetELCode give default results that subclasses override.
 */
using System;
using System.Xml;

using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    /// <summary>
    /// Summary description for SENode.
    /// </summary>
    public class SENode
    {
        public ELType Type { get; set; }
        public int Rule { get; private set; }
        public string TokenText { get; private set; }

        public int LineNumber { get; set; }
        public int LinePosition { get; set; }

        public int SeqNo { get; private set; }
        /// <summary>
        /// The type name without its first two characters, e.g. SEFunction gives Function.
        /// </summary>
        public string NodeName { get { return GetType().Name.Substring(2); } }

        //공식에서 입력으로 입력되는 변수인가?
        public bool IsInput { get; set; }

        public SENode() { }

        /// <summary>
        /// Rule and SeqNo are always taken from the parser. Token text and position are read only
        /// when the current reduction has tokens; otherwise TokenText stays null and the position
        /// stays 0.
        /// </summary>
        public SENode(ELParserImp Parser)
        {
            Rule = Parser.m_parser.ReductionRule.Index;
            SeqNo = Parser.GetNextSeqNo();

            if (Parser.m_parser.ReductionCount <= 0)
                return;

            // A null token text is stored as an empty string.
            TokenText     = Parser.GetTokenText(0) ?? string.Empty;
            LineNumber    = Parser.GetTokenLineNumber(0);
            LinePosition  = Parser.GetTokenLinePosition(0);

        }

        /// <summary>
        /// Copies every property, so Clone results keep the original's SeqNo and source position.
        /// </summary>
        public SENode(SENode aNode)
        {
            Rule         = aNode.Rule;
            TokenText    = aNode.TokenText;
            LineNumber   = aNode.LineNumber;
            LinePosition = aNode.LinePosition;
            SeqNo        = aNode.SeqNo;
            Type         = aNode.Type;
            IsInput      = aNode.IsInput;
        }

        /// <summary>
        /// Reads the type from a nodeType child element; a missing element or an unknown name
        /// leaves Type at its default value.
        /// </summary>
        public SENode(VarMap varmap, XmlNode xmlnode)
        {
            var node = xmlnode.SelectSingleNode("nodeType");
            if (node == null)
                return;

            var strType = node.InnerText;

            switch (strType)
            {
                case "None":
                    Type = ELType.None;
                    break;

                case "Numeric":
                    Type = ELType.Numeric;
                    break;

                case "String":
                    Type = ELType.String;
                    break;

                case "TrueFalse":
                    Type = ELType.TrueFalse;
                    break;
                default:
                    return;
            }
        }

        public virtual void Reset()
        {
            
        }

        public virtual SENode Clone()
        {
            return new SENode(this);
        }

        public virtual string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return null;
        }

        /// <summary>
        /// The base version returns null; nodes that a bar offset does not affect return themselves
        /// instead.
        /// </summary>
        public virtual SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return null;
        }

        public virtual string GetELCode()
        {
            return null;
        }        
        
        /// <summary>
        /// Gives, e.g., (SENumber)3.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0}){1}", GetType().Name, TokenText);
        }
    }
}
