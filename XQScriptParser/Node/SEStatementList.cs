/*
 * Joins two statements into one list; its Add flattens nested statement lists by adding their
 * elements one by one instead of nesting the list.
 */
using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEStatementList : SEStatement
    {
        public SEStatementList(ELParserImp Parser, SEStatement stmtLeft, SEStatement stmtRight)
            : base(Parser, new SENode[] { stmtLeft, stmtRight })
        {

        }

        public SEStatementList(SEStatementList node) : base(node)
        {

        }

        public override void Add(SENode node)
        {
            // Recursing through Add flattens lists at any depth.
            if (node is SEStatementList)
            {
                foreach (SENode _node in (node as SEStatementList))
                {
                    Add(_node);
                }
            }
            else
            {
                base.Add(node);
            }
        }

        public override SENode Clone()
        {
            return new SEStatementList(this);
        }
    }
}
