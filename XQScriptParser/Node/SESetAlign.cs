/*
 * Handles a SetAlign(name, number) call that chooses one of two alignment modes from its string
 * argument. The constructor maps the first argument to mode 1 or 2, rejecting any other text, and
 * records the mode and number in Parser.UsedAlignMode at parse time. NodeTranslate places a
 * BIF::SetAlign call among the argument-initialisation statements instead of inline, and returns
 * an empty string.
 */
using System;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    class SESetAlign : SENode
    {
        // StockDataFields.cs有定義
        // Chifund = 1, FinBS = 2
        public String FncName { get; protected set; }
        public String FieldName { get; protected set; }
        public Int32 Alignmode { get; protected set; }
        public SENumber AlignNode { get; protected set; }

        public SESetAlign(ELParserImp Parser, SENodeList args, ScriptDoc scriptDoc)
            : base(Parser)
        {
            FncName = "SetAlign";
            if (args.Count != 2)
                throw new ELException("E1035", LineNumber, LinePosition, NodeName, 2);

            if (!(args[0] is SEString))
                throw new ELException("E1037", LineNumber, LinePosition, NodeName, 1, BrideVo.Common.ELType.String);

            if (!(args[1] is SENumber))
                throw new ELException("E1037", LineNumber, LinePosition, NodeName, 2, BrideVo.Common.ELType.Numeric);

            // Compared below against the two accepted names without quotes; GetELCode adds the
            // quotes back when rebuilding.
            FieldName = args[0].GetELCode();
            AlignNode = args[1] as SENumber;

            if (FieldName == "籌碼")
                Alignmode = 1;
            else if (FieldName == "營收財報")
                Alignmode = 2;
            else
                throw new ELException("E1037", LineNumber, LinePosition, NodeName, 1, "籌碼/營收財報");

            // Both are stored as text, e.g. the second name with number 5 records ("2", "5").
            Parser.UsedAlignMode.Add(string.Format("{0}", Alignmode), string.Format("{0}", AlignNode.Value));
        }

        /// <summary>
        /// The copy shares the same AlignNode.
        /// </summary>
        public SESetAlign(SESetAlign node)
            : base(node)
        {
            FncName = node.FncName;
            FieldName = node.FieldName;
            Alignmode = node.Alignmode;
            AlignNode = node.AlignNode;
        }

        /// <summary>
        /// Example: mode 1 with number 3 adds "BIF::SetAlign(this, 1, &lt;translated 3&gt;);" to
        /// the init code, and nothing appears where the call stood.
        /// </summary>
        public override String NodeTranslate(BrideVo.Common.IELTranslator translator, Boolean bBreak, int nTab)
        {
            string sTranslator = String.Format("{0}::{1}(this, {2}, {3})", "BIF", FncName, Alignmode, AlignNode.NodeTranslate(translator, bBreak, nTab));
            translator.AddCPPArgInitStatement(sTranslator + ";");
            return "";
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }
        public override string GetELCode()
        {
            return String.Format("SetAlign(\"{0}\",{1})", FieldName, AlignNode.Value);
        }

        public override SENode Clone()
        {
            return new SESetAlign(this);
        }
    }
}
