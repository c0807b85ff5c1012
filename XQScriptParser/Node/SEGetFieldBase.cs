/*
 * Base node for script calls that read one named field. A subclass constructor checks its own
 * arguments, then calls InitField or InitFieldByAbbr. These resolve the literal to a Field through
 * FieldIDParser, copy the field's value type into the node's Type, and merge the field's
 * frequencies into the parser they share. The first such node fills Parser.UsedFreqs, and each
 * later one narrows it to the common frequencies. During translation, subclasses call
 * AddTranslatorField to register TA fields with the translator, optionally keyed by a parameter
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    ///  %,(,1:0:0,GetFieldBase,(
    ///%,",4:2:0,CHAR,",GetFieldBase_1
    ///%,,,5:4:154,NULL,,GetFieldBase_1_2
    ///%,,,6:3:0,NULL,,GetFieldBase_1
    ///%,,,7:6:155,NULL,,GetFieldBase_1_2
    ///%,,,8:5:154,NULL,,GetFieldBase
    ///%,",4:7:0,CHAR,",GetFieldBase_2
    ///%,,,5:8:154,NULL,,GetFieldBase_2_3
    ///%,,,6:9:158,NULL,,GetFieldBase_2
    ///%,,,9:10:154,NULL,,NullFactor
    ///%,),4:11:0,CHAR,)
    /// </summary>
    internal class SEGetFieldBase : SENode
    {
        /// <summary>
        /// May be null when the constructor gets no args; ComputeUsedFreqs treats null the same as
        /// a call with fewer than two arguments.
        /// </summary>
        public SENodeList Arguments { get; protected set; }
        public string FieldLiteral { get; protected set; }
        public Field FieldID { get; protected set; }
        /// <summary>
        /// Offset expression built up by subclass NodeToBackRef overrides; the copy constructor
        /// shares it by reference.
        /// </summary>
        public SENode BackReference { get; protected set; }
        /// <summary>
        /// Set only by ComputeUsedFreqs, so it stays null when the field has no Freq, when its
        /// frequencies include Freq_MAX, or when the call has two or more arguments.
        /// </summary>
        public XSFreqCollection UsedFreqs { get; protected set; }
        public ELParserImp Parser { get; protected set; }

        /// <summary>
        /// Needs Arguments and Parser already set, which the base constructor does before subclass
        /// bodies run, because ComputeUsedFreqs reads both. ftype limits the lookup to those field
        /// kinds, and an unknown name throws E1030 with the literal and the script type's text.
        /// </summary>
        protected virtual void InitField(string sField, ScriptType scriptType, params FieldType.FieldType[] ftype)
        {
            FieldLiteral = sField;
            FieldID = FieldIDParser.QueryByName(FieldLiteral, scriptType, ftype);
            if (FieldID == null)
                throw new ELException("E1030", LineNumber, LinePosition, FieldLiteral, ScriptTypeStr.GetScriptTypeStr(scriptType));
            Type = FieldID.Type;
            ComputeUsedFreqs();
        }


        /// <summary>
        /// Same steps as InitField, but the literal is matched as an abbreviation rather than a
        /// full field name.
        /// </summary>
        protected virtual void InitFieldByAbbr(string abbr, ScriptType scriptType, params FieldType.FieldType[] ftype)
        {
            FieldLiteral = abbr;
            FieldID = FieldIDParser.QueryByAbbr(abbr, scriptType, ftype);
            if (FieldID == null)
                throw new ELException("E1030", LineNumber, LinePosition, FieldLiteral, ScriptTypeStr.GetScriptTypeStr(scriptType));
            Type = FieldID.Type;
            ComputeUsedFreqs();
        }
       
        protected virtual void ComputeUsedFreqs()
        {
            // Example: GetFieldOK("x") on a field with frequencies {A,B} sets UsedFreqs to {A,B}
            // and merges it into the parser; GetFieldOK("x","y") leaves UsedFreqs null and the
            // parser untouched.
            if (FieldID.Freq != null && !FieldID.GetXSFreqCollection().Contains(XSFreq.Freq_MAX))
            {
                if (Arguments == null || Arguments.Count < 2)
                {
                    UsedFreqs = FieldID.GetXSFreqCollection();
                    AddUsedFreqToParser();
                }
            }
        }

        /// <summary>
        /// Parser에 UsedFreqs 컬럼 추가.
        /// </summary>
        protected virtual void AddUsedFreqToParser()
        {
            // An empty parser set just takes this node's frequencies; otherwise it is replaced by
            // a new collection of the shared ones, e.g. parser {D,W,M} and node {W,M,Y} give
            // {W,M}.
            if (Parser.UsedFreqs.Any() == false)
                Parser.UsedFreqs.AddRange(UsedFreqs);
            else
                Parser.UsedFreqs = new XSFreqCollection(Parser.UsedFreqs.Intersect(UsedFreqs));
        }

        /// <summary>
        /// Named 파라메터의 시작 인덱스 반환
        /// 파라메터 내에서 Named 파라메터는 마지막에 있어야 하며, 파라메터가 없으면 -1 반환
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int GetNamedParamStartIndex(SENodeList args)
        {
            // Named parameters must trail the positional ones. Example: [pos, pos, named] returns
            // 2, [named, named] returns 0, an empty list returns -1, and [named, pos] throws E1061
            // when the positional one is reached.
            int nStart = -1;
            bool bNamedStart = false;
            for (int i = 0; i < args.Count; i++)
            {
                if (args[i] is SENamedParam)
                {
                    if (!bNamedStart)
                    {
                        nStart = i;
                        bNamedStart = true;
                    }
                }
                else if (bNamedStart)
                    throw new ELException("E1061", LineNumber, LinePosition);
            }
            return nStart;
        }

        /// <summary>
        /// 데이터베이스에 해당 필드가 있는지 검사
        /// 데이터베이스에서 필드가 참조된 노드에만 호출해야 한다.
        /// 중간코드 생성 후 database.xml에 필드를 입력할 떄 사용한다.
        /// </summary>
        /// <param name="translator">중간코드 생성 엔진</param>
        /// <param name="nFreq">주기</param>
        public void AddTranslatorField(IELTranslator translator, int nFreq, SENode Param = null, string SymbolID = null)
        {
            // Only TA-kind fields are registered; any other field kind makes this method a no-op.
            if (FieldID.FieldType == FieldType.FieldType.TA || FieldID.FieldType == FieldType.FieldType.TA)
            {
                string pts = string.Empty;
                // A parameter whose EL code is empty counts as absent and uses the overload
                // without a parameter string.
                if (Param != null && Param.GetELCode() != "")
                {
                    // A variable reference is keyed as "_" plus its input index in the parser's
                    // varmap; any other parameter uses its translated code with double quotes
                    // stripped.
                    if (Param is SEVarRefNode)
                        pts = "_" + Parser.m_varmap.GetInputIndex(Param.TokenText.Replace("\"", ""));
                    else
                        pts = Param.NodeTranslate(translator, false, 0).Replace("\"", "");                           

                    translator.AddTAField(FieldID.XQTAId, pts, nFreq, SymbolID);
                }
                else
                    translator.AddTAField(FieldID.XQTAId, nFreq, SymbolID);
            }
        }
       
        /// <summary>
        /// Stores Arguments and Parser before any subclass constructor body runs, which InitField
        /// and ComputeUsedFreqs depend on.
        /// </summary>
        protected SEGetFieldBase(ELParserImp Parser, SENodeList args = null) : base(Parser)
        {
            this.Arguments = args;
            this.Parser = Parser;
        }

        /// <summary>
        /// The clone shares FieldID, the Arguments list and BackReference with the source node
        /// rather than copying them.
        /// </summary>
        protected SEGetFieldBase(SEGetFieldBase node)
            : base(node)
        {
            FieldID = node.FieldID;
            Arguments = node.Arguments;
            BackReference = node.BackReference;
            Parser = node.Parser;
        }

        public override SENode Clone()
        {
            return new SEGetFieldBase(this);
        }
    }
}
