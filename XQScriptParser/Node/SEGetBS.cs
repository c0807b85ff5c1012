/*
 * Builds a GetBS node from three arguments: a numeric type, a name given as a string or an input
 * variable, and a string field name. Construction checks the arguments and resolves the field for
 * the script type, which also sets the node's type. Translation registers the combination with the
 * translator and emits an F_BS_DBL call with the accumulated back reference, which defaults to 0.
 * Back references from NodeToBackRef add up, and Clone copies every member into a new node.
 */
using System;
using BrideVo.Common;
using BrideVo.Common.FieldType;
using XQScriptParser.Var;
using XQScriptParser.Object.XmlSerializable.FieldID;
using XQScriptParser.Object;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    class SEGetBS : SENode
    {
        public ELParserImp m_Parser { get; protected set; }
        public SENodeList Arguments { get; protected set; }
        public string Freq { get; protected set; }
        public int nBSTypeIdx;
        public int nBSType { get; protected set; }
        public int nBSNameIdx;
        public string strBSName { get; protected set; }
        public int nFieldIdx;
        public Field FieldID { get; protected set; }

        public SENode BackReference { get; protected set; }

        public string FieldLiteral {get;protected set;}

        public VarMap varmap { get; protected set; }

        public SEGetBS(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser)
        {
            Arguments = args;
            this.varmap = Parser.m_varmap;
            
            // Provisional; InitField replaces it with the resolved field's type.
            Type = ELType.Numeric;
            Freq = "FREQ::None";
            nBSTypeIdx = 0;
            nBSNameIdx = 1;
            nFieldIdx = 2;
            String strName = "GetBS";            
            if (Arguments.Count != 3)
                throw new ELException("E1035", LineNumber, LinePosition, new object[] { "GetBS", 3 });
            if (!(Arguments[nBSTypeIdx] is SENumber))
                throw new ELException("E1037", Arguments[nBSTypeIdx].LineNumber, Arguments[nBSTypeIdx].LinePosition, new object[] { strName, nBSTypeIdx + 1, ELType.Numeric});
            if (!(Arguments[nBSNameIdx] is SEString) && !(Arguments[nBSNameIdx] is SEVarRefNode))
                throw new ELException("E1037", Arguments[nBSNameIdx].LineNumber, Arguments[nBSNameIdx].LinePosition, new object[] { strName, nBSNameIdx + 1, ELType.String });
            // A variable reference is accepted only when it refers to an input.
            if (Arguments[nBSNameIdx] is SEVarRefNode && !Arguments[nBSNameIdx].IsInput)
                throw new ELException("E1037", Arguments[nBSNameIdx].LineNumber, Arguments[nBSNameIdx].LinePosition, new object[] { strName, nBSNameIdx + 1, ELType.String + "/input"});

            if (!(Arguments[nFieldIdx] is SEString))
                throw new ELException("E1037", Arguments[nFieldIdx].LineNumber, Arguments[nFieldIdx].LinePosition, new object[] { strName, nFieldIdx + 1, ELType.String });
            // The type argument is already known to be an SENumber, and its EL code is parsed as
            // an int here.
            nBSType = int.Parse(Arguments[nBSTypeIdx].GetELCode());
            strBSName = Arguments[nBSNameIdx].GetELCode();
            this.FieldLiteral = Arguments[nFieldIdx].GetELCode();
                       
            InitField(scriptType);
        }

        /// <summary>
        /// Looks the literal up among BS fields for this script type; an unknown name raises E1030,
        /// which names the script type.
        /// </summary>
        protected void InitField(ScriptType scriptType)
        {
            FieldID = FieldIDParser.QueryByName(FieldLiteral, scriptType, FieldType.BS);
            if (FieldID == null)
            {
                throw new ELException("E1030", LineNumber, LinePosition, new object[] { FieldLiteral, ScriptTypeStr.GetScriptTypeStr(scriptType) });
            }
            Type = FieldID.Type;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // When no name was derived at construction, the name becomes "_" plus the input index
            // of the unquoted token text, so index 2 gives "_2". The result is stored, and later
            // translations reuse it.
            if (string.IsNullOrEmpty(strBSName))
            {
                strBSName = Arguments[nBSNameIdx].TokenText.Replace("\"", "");
                strBSName = "_" + varmap.GetInputIndex(strBSName);
            }
            AddTranslatorBSBroker(translator, nBSType, strBSName, FieldID.XQTAId);
            string sBackRef = (BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab));
            // Only numeric fields produce output; any other field type makes this return null.
            if (Type == ELType.Numeric)
                return string.Format("F_BS_DBL({0}, \"{1}\", {2}, {3})", nBSType, strBSName, FieldID.XQField, sBackRef);
            return null;
        }

        public void AddTranslatorBSBroker(IELTranslator translator, int _nBSType, string _strBSName, int _nFieldID)
        {
            translator.AddBSBroker(_nBSType, _strBSName, _nFieldID, null);
        }

        /// <summary>
        /// The first offset is stored as it is, and later ones are summed: 1 then 2 becomes the
        /// number 3. Any non-numeric offset turns the sum into a "+" expression. The node itself is
        /// returned, changed.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (BackReference == null)
            {
                BackReference = nodeBB;
            }
            else
            {
                if (BackReference is SENumber && nodeBB is SENumber)
                {
                    SENumber nodeNumber1 = BackReference as SENumber;
                    SENumber nodeNumber2 = nodeBB as SENumber;
                    BackReference = new SENumber(Parser, (nodeNumber1.Value + nodeNumber2.Value).ToString());
                }
                else
                {
                    BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
                }
            }
            return this;
        }

        /// <summary>
        /// The copy shares the argument list, the field and the back-reference node with the
        /// original. NodeToBackRef assigns a new BackReference instead of altering the shared one.
        /// </summary>
        public SEGetBS(SEGetBS node)
            : base(node)
        {
            this.Arguments = node.Arguments;
            this.Freq = node.Freq;
            this.BackReference = node.BackReference;
            this.nBSType = node.nBSType;
            this.strBSName = node.strBSName;
            this.FieldID = node.FieldID;
            this.FieldLiteral = node.FieldLiteral;
            this.varmap = node.varmap;
            this.nBSTypeIdx = node.nBSTypeIdx;
            this.nBSNameIdx = node.nBSNameIdx;
            this.nFieldIdx = node.nFieldIdx;
        }

        public override SENode Clone()
        {
            return new SEGetBS(this);
        }

        public SENode getNode()
        {
            return Arguments;
        }
    }
}
