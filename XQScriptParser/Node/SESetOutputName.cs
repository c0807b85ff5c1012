/*
 * Handles output naming in filter scripts, written two ways: SetOutputName(number, name), or a
 * call whose name ends in the number, such as SetOutputName3(name). The constructor derives the
 * output number, limits it to 1–99 and marks the node string-typed. NodeTranslate declares and
 * initialises a filter-field service member the first time per translator. It always registers the
 * name with the translator. For a name other than an empty literal, it adds a per-bar call that
 * reports the name for that output's field index.
 */
using System;

namespace XQScriptParser.Node
{
    class SESetOutputName : SEStatement
    {
        /// <summary>
        /// Matched case-insensitively against the called function name.
        /// </summary>
        private const string m_identifier = "SetOutputname";

        private int nSetOutputNameNum;
        private SENode nodeName = null;

        public SESetOutputName(ELParserImp Parser, string strFuncName, SENodeList args) : 
            base(Parser)
        {
            // Only filter script types pass; the error position comes from the parser's current
            // token.
            if (!BrideVo.Script.ScriptTypeExtension.Is((BrideVo.Script.ScriptType)Parser.CurrentScript.Scripttype, BrideVo.Script.ScriptType.Filter))
            {
                throw new ELException("E1030", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), m_identifier, BrideVo.Script.ScriptTypeStr.GetScriptTypeStr((BrideVo.Script.ScriptType)Parser.CurrentScript.Scripttype));
            }

            // An exact name match means the two-argument form.
            if (m_identifier.Equals(strFuncName, StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count != 2)
                    throw new ELException("E1035", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), "SetoutputName", "2");

                if (!(args[0] is SENumber))
                    throw new ELException("E1037", args[0].LineNumber, args[0].LinePosition, "SetoutputName", 1, "number");

                if (args[1].Type != BrideVo.Common.ELType.String)
                    throw new ELException("E1004", args[1].LineNumber, args[1].LinePosition, m_identifier, args[1].GetELCode());

                this.nodeName = args[1];
                SENumber NumberObj = args[0] as SENumber;
                this.nSetOutputNameNum = NumberObj.GetValRoundOff;
            }
            else
            {
                if (args.Count != 1)
                    throw new ELException("E1035", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), "SetoutputName", "1");

                if (args[0].Type != BrideVo.Common.ELType.String)
                    throw new ELException("E1004", args[0].LineNumber, args[0].LinePosition, m_identifier, args[0].GetELCode());

                this.nodeName = args[0];
                // The number is what remains after removing the base name, e.g. "SetOutputName12"
                // gives "12", then 12.
                this.nSetOutputNameNum = int.Parse(strFuncName.ToLower().Replace(m_identifier.ToLower(), string.Empty));
            }

            // Both forms report a range error at the first argument's position.
            if (nSetOutputNameNum < 1 || nSetOutputNameNum > 99)
            {
                throw new ELException("E1037", args[0].LineNumber, args[0].LinePosition, m_identifier, 1, "1 ~ 99");
            }

            this.Type = BrideVo.Common.ELType.String;
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        public override String NodeTranslate(BrideVo.Common.IELTranslator translator, Boolean bBreak, int nTab)
        {
            // The flag lives on the translator, so the member, lookup and null check are emitted
            // once however many output names the script sets.
            if (!translator.IsGetExtSvcFilterField)
            {
                translator.AddHMemberStatement("IScriptRuntimeExtSvcFilterField* m_extSvcFilterField;");
                translator.AddCPPEvalInitStatement("m_extSvcFilterField = (IScriptRuntimeExtSvcFilterField*)GetCtx()->GetExtService(EXTSVCTYPE::$FilterField);");
                translator.AddCPPEvalInitStatement("if(NULL == m_extSvcFilterField)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // m_extSvcFilterField is null");
                translator.IsGetExtSvcFilterField = true;
            }

            // Registers the name even when it is an empty literal.
            translator.SetOutputName(nSetOutputNameNum, this.nodeName.NodeTranslate(translator, bBreak, nTab), LineNumber, LinePosition);

            //  加入name參數, 用來回填field name
            if (nodeName != null && nodeName.TokenText.CompareTo("\"\"") != 0)
            {
                translator.AddCPPEvalBarStatement(string.Format("m_extSvcFilterField->OnOutputFieldName({0}, std::string({1}).c_str());", translator.GetOutputFieldIndex(this.nSetOutputNameNum), nodeName.NodeTranslate(translator, bBreak, nTab++)));
            }

            // Returns null: the statement's work goes into the added declarations and statements,
            // not inline code.
            return null;
        }
    }
}
