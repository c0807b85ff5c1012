/*
 * A bracketed list of parser nodes. It can start empty, be filled from the given nodes in order
 * through Add, or take a copy of another list's arguments.
 */
using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEBracketNodeList : SENodeList
    {
        public ListTemp<SENode> Arguments = new ListTemp<SENode>();
        public SEBracketNodeList(ELParserImp parser)
            : base(parser)
        {
        }
        public SEBracketNodeList(ELParserImp parser, params SENode[] nodes)
            : base(parser)
        {
            foreach (SENode node in nodes)
                Add(node);
        }

        public SEBracketNodeList(SENodeList arg)
            : base(arg)
        {
            Arguments = new ListTemp<SENode>(arg.Arguments);
        }
    }
}
