/*
 * Carries a named argument: the name and its value node. Call nodes such as SEGetSymbolFieldDate
 * match the name and replace the wrapper with Value. The copy constructor shares the same Value
 * node.
 */
using System;

namespace XQScriptParser.Node
{
    public class SENamedParam : SENode
    {
        public String Name;
        public SENode Value;

        public SENamedParam(ELParserImp parser)
            : base(parser)
        {
        }

        public SENamedParam(ELParserImp parser, String name, SENode value)
            : base(parser)
        {
            this.Name = name;
            this.Value = value;
        }

        public SENamedParam(SENamedParam rhs)
            : base(rhs)
        {
            this.Name = rhs.Name;
            this.Value = rhs.Value;
        }

        public override SENode Clone()
        {
            return new SENamedParam(this);
        }

        /// <summary>
        /// Shows the type and name only, e.g. "(SENamedParam)freq".
        /// </summary>
        public override string ToString ()
	    {
            return String.Format("({0}){1}", GetType().Name, Name);
	    }
    }
}
