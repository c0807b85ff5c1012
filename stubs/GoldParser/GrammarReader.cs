// Stand-in for the GOLD Parser engine, written from its callers in this repository:
// reads a grammar written in GOLD .grm notation ("Parameters", {Set} definitions, terminal
// definitions by regular expression, and <Rules>), the source the GOLD Builder would compile.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GoldParser
{
    /// <summary>A regular expression node: a character set, or an operator over child nodes.</summary>
    internal sealed class RegexNode
    {
        public const char SetOp = 'c', ConcatOp = '.', AltOp = '|', StarOp = '*', PlusOp = '+', OptionOp = '?';

        public char Op;
        public CharSet Set;
        public List<RegexNode> Children = new List<RegexNode>();

        public static RegexNode Literal(string text, bool caseSensitive)
        {
            var node = new RegexNode { Op = ConcatOp };
            foreach (char c in text)
            {
                node.Children.Add(new RegexNode { Op = SetOp, Set = new CharSet(c.ToString(), caseSensitive) });
            }
            return node;
        }
    }

    internal sealed class TerminalDefinition
    {
        public string Name;
        public RegexNode Regex;
        public bool IsLiteral;      // made of quoted/bare text only: wins over other terminals of the same length
    }

    internal sealed class RuleDefinition
    {
        public string Head;
        public List<string> Symbols = new List<string>();   // a nonterminal's name, or a terminal's name or text
        public List<bool> IsNonterminal = new List<bool>();
    }

    internal sealed class GrammarReader
    {
        private enum Kind { Newline, Parameter, SetName, Nonterminal, Quoted, SetLiteral, Word, Define, Equals, Bar, Plus, Minus, Star, Question, LParen, RParen }

        private struct GrmToken
        {
            public Kind Kind;
            public string Text;
            public int Line;
        }

        private readonly Dictionary<string, CharSet> m_sets = new Dictionary<string, CharSet>(StringComparer.OrdinalIgnoreCase);
        private List<GrmToken> m_stmt;
        private int m_at;
        private bool m_literalOnly;

        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<TerminalDefinition> Terminals = new List<TerminalDefinition>();
        public readonly List<RuleDefinition> Rules = new List<RuleDefinition>();
        public bool CaseSensitive { get; private set; }

        public GrammarReader(string text)
        {
            List<List<GrmToken>> statements = SplitStatements(Tokenize(text));
            foreach (List<GrmToken> stmt in statements)
            {
                if (stmt[0].Kind == Kind.Parameter)
                {
                    ReadParameter(stmt);
                }
            }
            string value;
            CaseSensitive = Parameters.TryGetValue("Case Sensitive", out value) && value.Equals("True", StringComparison.OrdinalIgnoreCase);

            foreach (List<GrmToken> stmt in statements)
            {
                m_stmt = stmt;
                m_at = 0;
                switch (stmt[0].Kind)
                {
                    case Kind.Parameter:
                        break;
                    case Kind.SetName:
                        ReadSetDefinition();
                        break;
                    case Kind.Nonterminal:
                        ReadRules();
                        break;
                    case Kind.Word:
                    case Kind.Quoted:
                        ReadTerminalDefinition();
                        break;
                    default:
                        throw Error("a definition cannot start here");
                }
            }
        }

        private void ReadParameter(List<GrmToken> stmt)
        {
            if (stmt.Count < 3 || stmt[1].Kind != Kind.Equals)
            {
                throw new FormatException(string.Format("Grammar line {0}: expected \"Name\" = value", stmt[0].Line));
            }
            var parts = new List<string>();
            for (int i = 2; i < stmt.Count; i++)
            {
                parts.Add(stmt[i].Text);
            }
            Parameters[stmt[0].Text] = string.Join(" ", parts.ToArray());
        }

        private void ReadSetDefinition()
        {
            string name = Next().Text;
            Expect(Kind.Equals);
            CharSet set = ReadSetItem();
            while (m_at < m_stmt.Count)
            {
                GrmToken op = Next();
                if (op.Kind == Kind.Plus)
                {
                    set = set.Union(ReadSetItem());
                }
                else if (op.Kind == Kind.Minus)
                {
                    set = set.Minus(ReadSetItem());
                }
                else
                {
                    throw Error("expected + or - in a set definition");
                }
            }
            m_sets[name] = set;
        }

        private CharSet ReadSetItem()
        {
            GrmToken t = Next();
            if (t.Kind == Kind.SetLiteral)
            {
                return new CharSet(t.Text, CaseSensitive);
            }
            if (t.Kind == Kind.SetName)
            {
                return LookupSet(t.Text);
            }
            throw Error("expected {Set} or [characters]");
        }

        private CharSet LookupSet(string name)
        {
            CharSet set;
            if (m_sets.TryGetValue(name, out set))
            {
                return set;
            }
            set = CharSet.Predefined(name);
            if (set != null)
            {
                return set;
            }
            // {&HHHH} or {&HHHH .. &HHHH}: a character code or a range of codes.
            string[] bounds = name.Replace(" ", "").Split(new[] { ".." }, StringSplitOptions.None);
            if (bounds[0].StartsWith("&") && bounds.Length <= 2)
            {
                int from = int.Parse(bounds[0].Substring(1), NumberStyles.HexNumber);
                int to = bounds.Length == 2 ? int.Parse(bounds[1].TrimStart('&'), NumberStyles.HexNumber) : from;
                return new CharSet(from, to);
            }
            throw Error("unknown set {" + name + "}");
        }

        private void ReadTerminalDefinition()
        {
            var name = new List<string>();
            while (m_at < m_stmt.Count && m_stmt[m_at].Kind != Kind.Equals)
            {
                name.Add(Next().Text);
            }
            Expect(Kind.Equals);
            m_literalOnly = true;
            RegexNode regex = ReadAlternatives();
            if (m_at < m_stmt.Count)
            {
                throw Error("unexpected '" + m_stmt[m_at].Text + "' in a terminal definition");
            }
            Terminals.Add(new TerminalDefinition { Name = string.Join(" ", name.ToArray()), Regex = regex, IsLiteral = m_literalOnly });
        }

        private RegexNode ReadAlternatives()
        {
            var alt = new RegexNode { Op = RegexNode.AltOp };
            alt.Children.Add(ReadSequence());
            while (m_at < m_stmt.Count && m_stmt[m_at].Kind == Kind.Bar)
            {
                m_at++;
                m_literalOnly = false;
                alt.Children.Add(ReadSequence());
            }
            return alt.Children.Count == 1 ? alt.Children[0] : alt;
        }

        private RegexNode ReadSequence()
        {
            var seq = new RegexNode { Op = RegexNode.ConcatOp };
            while (m_at < m_stmt.Count && m_stmt[m_at].Kind != Kind.Bar && m_stmt[m_at].Kind != Kind.RParen)
            {
                RegexNode item = ReadAtom();
                if (m_at < m_stmt.Count && (m_stmt[m_at].Kind == Kind.Star || m_stmt[m_at].Kind == Kind.Plus || m_stmt[m_at].Kind == Kind.Question))
                {
                    item = new RegexNode { Op = Next().Text[0], Children = { item } };
                    m_literalOnly = false;
                }
                seq.Children.Add(item);
            }
            return seq;
        }

        private RegexNode ReadAtom()
        {
            GrmToken t = Next();
            switch (t.Kind)
            {
                case Kind.Quoted:
                case Kind.Word:
                    return RegexNode.Literal(t.Text, CaseSensitive);
                case Kind.SetName:
                    m_literalOnly = false;
                    return new RegexNode { Op = RegexNode.SetOp, Set = LookupSet(t.Text) };
                case Kind.SetLiteral:
                    m_literalOnly = false;
                    return new RegexNode { Op = RegexNode.SetOp, Set = new CharSet(t.Text, CaseSensitive) };
                case Kind.LParen:
                    m_literalOnly = false;
                    RegexNode inner = ReadAlternatives();
                    Expect(Kind.RParen);
                    return inner;
                default:
                    throw Error("unexpected '" + t.Text + "' in a regular expression");
            }
        }

        private void ReadRules()
        {
            string head = Next().Text;
            Expect(Kind.Define);
            var rule = new RuleDefinition { Head = head };
            while (m_at < m_stmt.Count)
            {
                GrmToken t = Next();
                switch (t.Kind)
                {
                    case Kind.Bar:
                        Rules.Add(rule);
                        rule = new RuleDefinition { Head = head };
                        break;
                    case Kind.Nonterminal:
                    case Kind.Word:
                    case Kind.Quoted:
                        rule.Symbols.Add(t.Text);
                        rule.IsNonterminal.Add(t.Kind == Kind.Nonterminal);
                        break;
                    default:
                        throw Error("unexpected '" + t.Text + "' in a rule");
                }
            }
            Rules.Add(rule);
        }

        private GrmToken Next()
        {
            if (m_at >= m_stmt.Count)
            {
                throw Error("unexpected end of definition");
            }
            return m_stmt[m_at++];
        }

        private void Expect(Kind kind)
        {
            if (Next().Kind != kind)
            {
                throw Error("expected " + kind);
            }
        }

        private Exception Error(string message)
        {
            int line = m_stmt[Math.Min(m_at, m_stmt.Count - 1)].Line;
            return new FormatException(string.Format("Grammar line {0}: {1}", line, message));
        }

        /// <summary>Groups tokens into definitions: a line break ends one unless the next line starts with '|'.</summary>
        private static List<List<GrmToken>> SplitStatements(List<GrmToken> tokens)
        {
            var result = new List<List<GrmToken>>();
            var current = new List<GrmToken>();
            bool lineEnded = false;
            foreach (GrmToken t in tokens)
            {
                if (t.Kind == Kind.Newline)
                {
                    lineEnded = true;
                    continue;
                }
                if (lineEnded && t.Kind != Kind.Bar && current.Count > 0)
                {
                    result.Add(current);
                    current = new List<GrmToken>();
                }
                lineEnded = false;
                current.Add(t);
            }
            if (current.Count > 0)
            {
                result.Add(current);
            }
            return result;
        }

        private static List<GrmToken> Tokenize(string text)
        {
            var tokens = new List<GrmToken>();
            int line = 1;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                Kind kind;
                string value;
                if (c == '\n')
                {
                    tokens.Add(new GrmToken { Kind = Kind.Newline, Text = "\n", Line = line++ });
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '!')
                {
                    // "!*" ... "*!" is a block comment, "!" a line comment.
                    bool block = i + 1 < text.Length && text[i + 1] == '*';
                    int end = block ? text.IndexOf("*!", i + 2, StringComparison.Ordinal) : text.IndexOf('\n', i);
                    end = end < 0 ? text.Length : (block ? end + 2 : end);
                    for (int k = i; k < end; k++)
                    {
                        line += text[k] == '\n' ? 1 : 0;
                    }
                    i = end;
                    continue;
                }
                switch (c)
                {
                    case '"': kind = Kind.Parameter; value = ReadDelimited(text, ref i, '"'); break;
                    case '{': kind = Kind.SetName; value = ReadDelimited(text, ref i, '}'); break;
                    case '<': kind = Kind.Nonterminal; value = ReadDelimited(text, ref i, '>'); break;
                    case '[': kind = Kind.SetLiteral; value = ReadDelimited(text, ref i, ']'); break;
                    case '\'':
                        kind = Kind.Quoted;
                        value = ReadDelimited(text, ref i, '\'');
                        while (i < text.Length && text[i] == '\'')
                        {
                            // '' inside quotes stands for one quote; a bare '' is the quote character itself.
                            value += "'" + ReadDelimited(text, ref i, '\'');
                        }
                        value = value.Length == 0 ? "'" : value;
                        break;
                    case '=': kind = Kind.Equals; value = "="; i++; break;
                    case '|': kind = Kind.Bar; value = "|"; i++; break;
                    case '+': kind = Kind.Plus; value = "+"; i++; break;
                    case '-': kind = Kind.Minus; value = "-"; i++; break;
                    case '*': kind = Kind.Star; value = "*"; i++; break;
                    case '?': kind = Kind.Question; value = "?"; i++; break;
                    case '(': kind = Kind.LParen; value = "("; i++; break;
                    case ')': kind = Kind.RParen; value = ")"; i++; break;
                    default:
                        if (string.CompareOrdinal(text, i, "::=", 0, 3) == 0)
                        {
                            kind = Kind.Define;
                            value = "::=";
                            i += 3;
                        }
                        else if (char.IsLetterOrDigit(c) || c == '_' || c == '.')
                        {
                            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                            {
                                i++;
                            }
                            kind = Kind.Word;
                            value = text.Substring(start, i - start);
                        }
                        else
                        {
                            // A character outside this reader's notation ends the load here with a
                            // FormatException. That includes the '@' of the '@=' attribute
                            // definitions that the GOLD Builder's notation accepts for lexical
                            // groups, which this stub does not read.
                            throw new FormatException(string.Format("Grammar line {0}: unexpected character '{1}'", line, c));
                        }
                        break;
                }
                tokens.Add(new GrmToken { Kind = kind, Text = value, Line = line });
            }
            return tokens;
        }

        /// <summary>Reads from the opening character at <paramref name="i"/> to <paramref name="close"/>; returns the text between.</summary>
        private static string ReadDelimited(string text, ref int i, char close)
        {
            int end = text.IndexOf(close, i + 1);
            if (end < 0 || text.IndexOf('\n', i + 1, end - i - 1) >= 0)
            {
                throw new FormatException("Grammar: '" + text[i] + "' is not closed on its line");
            }
            string value = text.Substring(i + 1, end - i - 1);
            i = end + 1;
            return value;
        }
    }
}
