/*
 * Handles GetSymbolBS(symbol, bsType, bsName, field) with exactly four positional arguments. It
 * derives from SENode directly and does its own field lookup, limited to BS fields, with no
 * frequency tracking. The constructor checks each argument's node kind and stores each one's EL
 * code. NodeTranslate resolves input-variable arguments to "_<index>", registers the broker with
 * the translator, and emits F_BS_Symbol_DBL for numeric fields only. NodeToBackRef folds offsets
 * the same way as the field nodes.
 */
using System;
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser;
using XQScriptParser.Node;
using XQScriptParser.Object;
using XQScriptParser.Object.XmlSerializable.FieldID;
using XQScriptParser.Var;
using FieldType = BrideVo.Common.FieldType;

namespace XQScriptParser.Node
{
    /// <summary>
    ///  %,(,1:0:0,GetSymbolBS,(
    ///%,",4:2:0,CHAR,",GetSymbolBS_1
    ///%,,,5:4:152,NULL,,GetSymbolBS_1_2
    ///%,,,6:3:0,NULL,,GetSymbolBS_1
    ///%,,,7:6:153,NULL,,GetSymbolBS_1_2
    ///%,,,8:5:152,NULL,,GetSymbolBS
    ///%,",4:7:0,CHAR,",GetSymbolBS_2
    ///%,,,5:8:152,NULL,,GetSymbolBS_2_3
    ///%,,,6:9:155,NULL,,GetSymbolBS_2
    ///%,,,9:10:152,NULL,,NullFactor
    ///%,),4:11:0,CHAR,)
    /// </summary>
    //Syntax: GetSymbolBS(string,int,string,string)	첫번째 string - 상장증권 정보 오브젝트

    //int -  주문시스템 타입 (WebCalc : 1, House : 2, Order : 3, VIT : 4, Trading : 5)
    //Order = 3, VIT = 4, Trading = 5

    //string -  This is the value for BS_Name data.  EXM_SYSTEM_CODE 
    //EXM_SYSTEM_CODE: 1 (거래소), 2 (전자RV), 3 (VI TRADER), 4 (합성선물)
    //EXM_SYSTEM_CODE: 1 (거래소), 2 (전자RV), 3 (VI TRADER), 4 (합성선물), 5 (SOR), 6 (KRX-Liquidity Provider)

    //두번째 string - 해당 주문 시스템에서 사용되는 방식의 이름
    //EXM_SYSTEM_CODE, ITEM_CLASS_CODE
    //ITEM_CLASS_CODE:  1 (주식), 2 (채권), 3 (주식선물), 4 (주식옵션), 5 (변동성종합주가지수선물), 6 (변동성종합주가지수옵션), 7 (주식워런트증권)

    //세번째 string - 필드 명
    internal class SEGetSymbolBS : SENode
    {
        /// <summary>
        /// Fixed positions set in the constructor: symbol 0, BS type 1, BS name 2, field 3.
        /// </summary>
        public int nBSTypeIdx;
        public int nBSNameIdx;
        public int nFieldIdx;
        public int nSymbolIdx;

        public SENodeList Arguments { get; protected set; }
        public string Freq { get; protected set; }

        public int nBSType { get; protected set; }
        public string strBSName { get; protected set; }
        public string strSymbolID { get; protected set; }


        public Field FieldID { get; protected set; }
        public SENode BackReference { get; protected set; }

        public string FieldLiteral { get; protected set; }
        public VarMap varmap { get; protected set; }
        public SEGetSymbolBS(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser)
        {
            Arguments = args;

            varmap = Parser.m_varmap;

            Freq = "FREQ::None";
            nSymbolIdx = 0;
            nBSTypeIdx = 1;
            nBSNameIdx = 2;
            nFieldIdx = 3;

            int node_line = args.LineNumber;
            int node_pos = args.LinePosition;
            string node_name = "GetSymbolBS";

            // Any count other than four throws E1035 before the positional indexes are used.
            if (Arguments.Count != 4)
            {
                throw new ELException("E1035", this.LineNumber, this.LinePosition, "GetSymbolBS", 4);
            }

            // The symbol must be a string literal or an input variable; a variable that is not an
            // input throws with "/input" added to the expected type.
            if (!(Arguments[nSymbolIdx] is SEString) && !(Arguments[nSymbolIdx] is SEVarRefNode))
            {
                throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, node_name, nSymbolIdx + 1, ELType.String);
            }
            if (Arguments[nSymbolIdx] is SEVarRefNode)
            {
                if (!Arguments[nSymbolIdx].IsInput)
                    throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, node_name, nSymbolIdx + 1, ELType.String + "/input");
            }

            // The BS type must be a numeric literal; its EL code is parsed to an int below.
            if (!(Arguments[nBSTypeIdx] is SENumber))
            {
                throw new ELException("E1037", Arguments[nBSTypeIdx].LineNumber, Arguments[nBSTypeIdx].LinePosition, node_name, nBSTypeIdx + 1, ELType.Numeric);
            }
            // The BS name follows the same literal-or-input rule as the symbol.
            if (!(Arguments[nBSNameIdx] is SEString) && !(Arguments[nBSNameIdx] is SEVarRefNode))
            {
                throw new ELException("E1037", Arguments[nBSNameIdx].LineNumber, Arguments[nBSNameIdx].LinePosition, node_name, nBSNameIdx + 1, ELType.String);
            }
            if (Arguments[nBSNameIdx] is SEVarRefNode)
            {
                if (!Arguments[nBSNameIdx].IsInput)
                    throw new ELException("E1037", Arguments[nBSNameIdx].LineNumber, Arguments[nBSNameIdx].LinePosition, node_name, nBSNameIdx + 1, ELType.String + "/input");
            }

            if (!(Arguments[nFieldIdx] is SEString))
            {
                throw new ELException("E1037", Arguments[nFieldIdx].LineNumber, Arguments[nFieldIdx].LinePosition, node_name, nFieldIdx + 1, ELType.String);
            }

            // The EL code of each argument is stored; NodeTranslate replaces a null or empty
            // symbol or name with "_" plus the variable's input index.
            strSymbolID = Arguments[nSymbolIdx].GetELCode();
            nBSType = Int32.Parse(Arguments[nBSTypeIdx].GetELCode());
            strBSName = Arguments[nBSNameIdx].GetELCode();
            FieldLiteral = Arguments[nFieldIdx].GetELCode();

            InitField(scriptType);
        }

        /// <summary>
        /// Resolves FieldLiteral among BS fields only, throws E1030 when there is no match, and
        /// sets Type from the field.
        /// </summary>
        protected void InitField(ScriptType scriptType)
        {
            FieldID = FieldIDParser.QueryByName(FieldLiteral, scriptType, FieldType.FieldType.BS);

            if (FieldID == null)
                throw new ELException("E1030", LineNumber, LinePosition, FieldLiteral, ScriptTypeStr.GetScriptTypeStr(scriptType));

            Type = FieldID.Type;

        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // These replacements write back to the node's properties, so later translations of the
            // same node reuse the resolved "_<index>" text.
            if (string.IsNullOrEmpty(strSymbolID))
            {
                strSymbolID = Arguments[nSymbolIdx].TokenText.Replace("\"", "");
                strSymbolID = "_" + varmap.GetInputIndex(strSymbolID);
            }
            if (string.IsNullOrEmpty(strBSName))
            {
                strBSName = Arguments[nBSNameIdx].TokenText.Replace("\"", "");
                strBSName = "_" + varmap.GetInputIndex(strBSName);
            }

            // Registers the BS type, name, field id and symbol before the call text is built.
            AddTranslatorBSBroker(translator, nBSType, strBSName, FieldID.XQTAId, strSymbolID);

            // Offset defaults to "0". Only numeric fields produce call text; other types return
            // null.
            string pts = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);

            if (Type == ELType.Numeric)
                return string.Format("F_BS_Symbol_DBL(\"{0}\", {1}, \"{2}\", {3}, {4})", strSymbolID, nBSType, strBSName, FieldID.XQField, pts);
            else
                return null;
        }

        public void AddTranslatorBSBroker(IELTranslator translator, int _nBSType, string _strBSName, int _nFieldID, string _strSymbolID = null)
        {
            translator.AddBSBroker(_nBSType, _strBSName, _nFieldID, _strSymbolID);
        }
        /// <summary>
        /// Example: [1] then [2] folds into the literal 3; a non-literal offset becomes a "+"
        /// expression. Returns this node.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (BackReference == null)
                BackReference = nodeBB;
            else if ((BackReference is SENumber) && (nodeBB is SENumber))
            {
                SENumber a = BackReference as SENumber;
                SENumber b = nodeBB as SENumber;
                BackReference = new SENumber(Parser, (a.Value + b.Value).ToString());
            }
            else
                BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
            return this;
        }
        /// <summary>
        /// The clone shares Arguments, FieldID and BackReference by reference and copies the
        /// resolved symbol and name strings.
        /// </summary>
        public SEGetSymbolBS(SEGetSymbolBS node) : base(node)
        {
            Arguments = node.Arguments;
            Freq = node.Freq;
            BackReference = node.BackReference;

            nBSType = node.nBSType;
            strBSName = node.strBSName;
            strSymbolID = node.strSymbolID;
            FieldID = node.FieldID;
            FieldLiteral = node.FieldLiteral;
            varmap = node.varmap;
            nSymbolIdx = node.nSymbolIdx;
            nBSTypeIdx = node.nBSTypeIdx;
            nBSNameIdx = node.nBSNameIdx;
            nFieldIdx = node.nFieldIdx;
        }
        public override SENode Clone()
        {
            return new SEGetSymbolBS(this);
        }
        /// <summary>
        /// Returns the argument list itself as a node.
        /// </summary>
        public SENode getNode()
        {
            return Arguments;
        }


    }
}
