/*
 * Statement node that holds its children in the inherited Arguments list and translates them in
 * order at the same indentation. The strings the children return are ignored, so only what each
 * child adds to the translator appears in the output.
 */
using System.Collections.Generic;

using BrideVo.Common;

namespace XQScriptParser.Node
{
    public class SEStatement : SENodeList
    {        
        public SEStatement(ELParserImp parser, params SENode[] nodes)
			: base(parser, nodes)
		{
		}

        public SEStatement(ELParserImp Parser)
            : base(Parser)
        {

        }
        public SEStatement(SEStatement node)
            : base(node)
        {

        }

        public override void Add(SENode node)
        {
            // Nested statements are appended to Arguments directly instead of going through the
            // base Add.
            if (node is SEStatement)
            {
                Arguments.Add(node);
                return;
            }
            else
            {
                base.Add(node);
            }
        }

        /// <summary>
        /// Routes every element through Add, so the same rule applies to each one.
        /// </summary>
        public override void AddRange(IEnumerable<SENode> list)
        {
            foreach (SENode node in list)
                Add(node);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            foreach (SENode node in Arguments)
            {
                if (node != null)
                    node.NodeTranslate(translator, bBreak, nTab);
            }

            return null;
        }
    }
}
