// Stand-in for the GOLD Parser engine, written from its callers in this repository:
// the message, symbol and rule types the EL parser uses (ParseMessage, Symbol.Name, Rule.Index).
using System.Linq;

namespace GoldParser
{
    /// <summary>What one call of <see cref="Parser.Parse"/> produced.</summary>
    public enum ParseMessage
    {
        Empty = 0,
        TokenRead = 1,
        Reduction = 2,
        Accept = 3,
        NotLoadedError = 4,
        LexicalError = 5,
        SyntaxError = 6,
        CommentError = 7,
        InternalError = 8,
        CommentBlockRead = 9,
        CommentLineRead = 10
    }

    internal enum SymbolKind
    {
        Nonterminal,
        Terminal,
        End,
        Whitespace,
        CommentStart,
        CommentEnd,
        CommentLine
    }

    /// <summary>A terminal or nonterminal of the grammar.</summary>
    public class Symbol
    {
        internal Symbol(string name, int index, SymbolKind kind)
        {
            Name = name;
            Index = index;
            Kind = kind;
        }

        /// <summary>Name as written in the grammar (terminals: their name or literal text; "EOF" for the end).</summary>
        public string Name { get; private set; }

        /// <summary>Index among the terminals, or among the nonterminals.</summary>
        internal int Index { get; private set; }

        internal SymbolKind Kind { get; private set; }

        internal bool IsTerminal
        {
            get { return Kind != SymbolKind.Nonterminal; }
        }

        internal string Display
        {
            get
            {
                if (!IsTerminal)
                {
                    return "<" + Name + ">";
                }
                return Name.All(char.IsLetterOrDigit) ? Name : "'" + Name + "'";
            }
        }
    }

    /// <summary>A production; <see cref="Index"/> is its position in the grammar text (0-based).</summary>
    public class Rule
    {
        internal Rule(int index, Symbol head, Symbol[] symbols)
        {
            Index = index;
            Head = head;
            Symbols = symbols;
        }

        public int Index { get; private set; }

        internal Symbol Head { get; private set; }

        internal Symbol[] Symbols { get; private set; }

        internal string Text
        {
            get
            {
                var sb = new System.Text.StringBuilder(Head.Display + " ::=");
                foreach (Symbol s in Symbols)
                {
                    sb.Append(' ').Append(s.Display);
                }
                return sb.ToString();
            }
        }
    }
}
