/*
 * Node type that adds nothing beyond a parser-bound SENode constructor.
 */
namespace XQScriptParser.Node
{
    class SEIntrabarpersist : SENode
    {
        public SEIntrabarpersist(ELParserImp Parser)
            : base(Parser)
        {
        }
    }
}
