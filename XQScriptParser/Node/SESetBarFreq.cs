/*
 * Handles SetBarFreq, which is allowed only when the script type number is 4. It takes one or more
 * frequency-name strings and stores them as the parser's preferred frequencies. Each argument must
 * be string-typed, name a defined constant and not resolve to Freq_BaseField. The collection keeps
 * argument order and is assigned to parser.PreferFreqs at parse time.
 */
using System;
using System.Linq;
using BrideVo.Common;
using BrideVo.Common.FieldType;
using BrideVo.Script;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    class SESetBarFreq : SENode
    {
        public XSFreqCollection Freqs { get; protected set; }

        public SESetBarFreq(ELParserImp parser, SENodeList args, ScriptDoc script)
            : base(parser)
        {
            if (script.Scripttype != 4)
            {
                throw new ELException("E1030", LineNumber, LinePosition, NodeName, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
            }

            if (args.Count <= 0)
                throw new ELException("E1036", LineNumber, LinePosition, "SetBarFreq", 1);

            this.Freqs = new XSFreqCollection();
            foreach (SENode arg in args)
            {
                if (arg.Type != BrideVo.Common.ELType.String)
                    throw new ELException("E1037", arg.LineNumber, arg.LinePosition, this.NodeName, args.IndexOf(arg) + 1, BrideVo.Common.ELType.String);

                if (!ConstantNameParser.IsDefined(arg.TokenText))
                    throw new ELException("E0003", arg.LineNumber, arg.LinePosition, arg.TokenText.Trim('"'));

                XSFreq nFreq = ConstantNameParser.ParseToObject<XSFreq>(arg.TokenText);

                if (nFreq == BrideVo.Common.XSFreq.Freq_BaseField)
                    throw new ELException("E1004", arg.LineNumber, arg.LinePosition, this.NodeName, arg.TokenText);

                Freqs.Add(nFreq);
            }

            // Assigned at parse time, so a later SetBarFreq in the same script replaces an earlier
            // one.
            parser.PreferFreqs = this.Freqs;
        }
    }
}
