// Stand-in for the GOLD Parser engine, written from its callers in this repository
// (XQScriptParser: ELParserImp, DependencyParser, SyntaxParser, SENode). A pull parser: each call of
// Parse() returns the next event (token read, comment read, reduction, accept or error).
// Besides the classic members it has those the callers need: the text and position of each child
// of a reduction (GetReductionToken*), CharIndex and HasLiteralFunctionName.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GoldParser
{
    public class Parser
    {
        /// <summary>A token read, or a stack entry: a token or a reduced nonterminal with its syntax node.</summary>
        private sealed class Entry
        {
            public int State;
            public Symbol Symbol;
            public object Node;
            public string Text;     // the token's text; for a nonterminal its first token's (null if it derived nothing)
            public int Line;        // 1-based; 0 if it derived nothing
            public int Column;      // 1-based
        }

        // A string literal read right after these two tokens names a function (DependencyParser reads it).
        private const string LiteralFunctionCaller = "CallFunction";

        private readonly Grammar m_grammar;
        private readonly string m_text;
        private readonly List<Entry> m_stack = new List<Entry>();
        private int m_pos;
        private int m_line = 1;
        private int m_column = 1;
        private Entry m_token;                  // the look-ahead token, null when the next one is still to be read
        private Entry m_previous;               // the two tokens read before it
        private Entry m_beforePrevious;
        private Entry[] m_reduction = new Entry[0];
        private Rule m_reductionRule;
        private ParseMessage m_error = ParseMessage.Empty;

        public Parser(TextReader textReader, Grammar grammar)
        {
            m_grammar = grammar;
            m_text = textReader.ReadToEnd();
            m_stack.Add(new Entry());
        }

        /// <summary>When set, a rule whose right side is exactly one nonterminal gives no Reduction: the child's node is passed up.</summary>
        public bool TrimReductions { get; set; }

        /// <summary>Set when a string literal is read as the first argument of CallFunction(...); the caller resets it.</summary>
        public bool HasLiteralFunctionName { get; set; }

        public Rule ReductionRule
        {
            get { return m_reductionRule; }
        }

        public int ReductionCount
        {
            get { return m_reduction.Length; }
        }

        /// <summary>The syntax node of the nonterminal just reduced; at Accept, that of the start symbol.</summary>
        public object TokenSyntaxNode
        {
            get { return m_stack[m_stack.Count - 1].Node; }
            set { m_stack[m_stack.Count - 1].Node = value; }
        }

        public object GetReductionSyntaxNode(int index)
        {
            return m_reduction[index].Node;
        }

        /// <summary>A terminal child's text; a nonterminal child's first token text; null if the child derived nothing.</summary>
        public string GetReductionTokenText(int index)
        {
            return m_reduction[index].Text;
        }

        public int GetReductionTokenLineNumber(int index)
        {
            return m_reduction[index].Line;
        }

        public int GetReductionTokenLinePosition(int index)
        {
            return m_reduction[index].Column;
        }

        /// <summary>The terminals the parser could take in its present state.</summary>
        public Symbol[] GetExpectedTokens()
        {
            if (m_grammar == null)
            {
                return new Symbol[0];
            }
            LrAction[] row = m_grammar.Actions[m_stack[m_stack.Count - 1].State];
            return m_grammar.Terminals.Where(t => row[t.Index].Type != ActionType.Error).ToArray();
        }

        /// <summary>Text of the current token (after a LexicalError: the character not recognised).</summary>
        public string TokenText
        {
            get { return m_token == null ? string.Empty : m_token.Text; }
        }

        /// <summary>"(EOF)" at the end of the input, else the current token's text.</summary>
        public string TokenString
        {
            get { return m_token != null && m_token.Symbol != null && m_token.Symbol.Kind == SymbolKind.End ? "(EOF)" : TokenText; }
        }

        public int TokenLineNumber
        {
            get { return m_token == null ? m_line : m_token.Line; }
        }

        public int TokenLinePosition
        {
            get { return m_token == null ? m_column : m_token.Column; }
        }

        /// <summary>0-based index of the current token's first character in its line (after a CommentError: of the comment's start).</summary>
        public int CharIndex
        {
            get { return TokenLinePosition - 1; }
        }

        /// <summary>Line of the reading position (after the look-ahead token).</summary>
        public int LineNumber
        {
            get { return m_line; }
        }

        /// <summary>Column of the reading position (after the look-ahead token).</summary>
        public int LinePosition
        {
            get { return m_column; }
        }

        public ParseMessage Parse()
        {
            if (m_grammar == null)
            {
                return ParseMessage.NotLoadedError;
            }
            if (m_error != ParseMessage.Empty)
            {
                return m_error;
            }
            while (true)
            {
                if (m_token == null)
                {
                    ParseMessage read = ReadToken();
                    if (read == ParseMessage.LexicalError || read == ParseMessage.CommentError)
                    {
                        m_error = read;
                    }
                    return read;
                }
                LrAction action = m_grammar.Actions[m_stack[m_stack.Count - 1].State][m_token.Symbol.Index];
                switch (action.Type)
                {
                    case ActionType.Shift:
                        m_token.State = action.Target;
                        m_stack.Add(m_token);
                        m_token = null;
                        break;
                    case ActionType.Reduce:
                        if (Reduce(m_grammar.Rules[action.Target]))
                        {
                            return ParseMessage.Reduction;
                        }
                        break;
                    case ActionType.Accept:
                        return ParseMessage.Accept;
                    default:
                        m_error = ParseMessage.SyntaxError;
                        return ParseMessage.SyntaxError;
                }
            }
        }

        /// <summary>Replaces the rule's right side on the stack by its head; returns false if the reduction was trimmed.</summary>
        private bool Reduce(Rule rule)
        {
            int count = rule.Symbols.Length;
            Entry[] children = m_stack.GetRange(m_stack.Count - count, count).ToArray();
            m_stack.RemoveRange(m_stack.Count - count, count);
            var head = new Entry { Symbol = rule.Head, State = m_grammar.Gotos[m_stack[m_stack.Count - 1].State][rule.Head.Index] };
            bool trim = TrimReductions && count == 1 && !rule.Symbols[0].IsTerminal;
            if (trim)
            {
                head.Node = children[0].Node;
            }
            Entry first = children.FirstOrDefault(c => c.Line > 0);
            if (first != null)
            {
                head.Text = first.Text;
                head.Line = first.Line;
                head.Column = first.Column;
            }
            m_stack.Add(head);
            if (!trim)
            {
                m_reduction = children;
                m_reductionRule = rule;
            }
            return !trim;
        }

        /// <summary>Reads the next token into m_token, skipping whitespace; comments give their own messages.</summary>
        private ParseMessage ReadToken()
        {
            while (true)
            {
                var token = new Entry { Line = m_line, Column = m_column, Text = string.Empty };
                if (m_pos >= m_text.Length)
                {
                    token.Symbol = m_grammar.Terminals[0];
                    m_token = token;
                    return ParseMessage.TokenRead;
                }
                int length;
                token.Symbol = Match(m_pos, out length);
                if (token.Symbol == null)
                {
                    token.Text = m_text.Substring(m_pos, 1);
                    m_token = token;
                    return ParseMessage.LexicalError;
                }
                token.Text = m_text.Substring(m_pos, length);
                Advance(length);
                switch (token.Symbol.Kind)
                {
                    case SymbolKind.Whitespace:
                        continue;
                    case SymbolKind.CommentLine:
                        while (m_pos < m_text.Length && m_text[m_pos] != '\n' && m_text[m_pos] != '\r')
                        {
                            Advance(1);
                        }
                        return ParseMessage.CommentLineRead;
                    case SymbolKind.CommentStart:
                        while (m_pos < m_text.Length)
                        {
                            Symbol end = Match(m_pos, out length);
                            if (end != null && end.Kind == SymbolKind.CommentEnd)
                            {
                                Advance(length);
                                return ParseMessage.CommentBlockRead;
                            }
                            Advance(1);
                        }
                        m_token = token;
                        return ParseMessage.CommentError;
                }
                if (token.Symbol.Name == "StringLiteral" && m_previous != null && m_previous.Text == "(" && m_beforePrevious != null
                    && m_beforePrevious.Symbol.Name == "Identifier" && string.Equals(m_beforePrevious.Text, LiteralFunctionCaller, StringComparison.OrdinalIgnoreCase))
                {
                    HasLiteralFunctionName = true;
                }
                m_beforePrevious = m_previous;
                m_previous = token;
                m_token = token;
                return ParseMessage.TokenRead;
            }
        }

        /// <summary>Longest match of the tokenizer DFA at <paramref name="pos"/>; null if no terminal matches.</summary>
        private Symbol Match(int pos, out int length)
        {
            int state = 0;
            int accepted = -1;
            length = 0;
            for (int i = pos; i < m_text.Length; i++)
            {
                int cls = DfaBuilder.ClassOf(m_grammar.CharClassStarts, m_text[i]);
                state = cls < 0 ? -1 : m_grammar.DfaTransitions[state][cls];
                if (state < 0)
                {
                    break;
                }
                if (m_grammar.DfaAccept[state] >= 0)
                {
                    accepted = m_grammar.DfaAccept[state];
                    length = i - pos + 1;
                }
            }
            return accepted < 0 ? null : m_grammar.Terminals[accepted];
        }

        private void Advance(int count)
        {
            for (int i = 0; i < count; i++)
            {
                char c = m_text[m_pos++];
                if (c == '\n' || (c == '\r' && (m_pos >= m_text.Length || m_text[m_pos] != '\n')))
                {
                    m_line++;
                    m_column = 1;
                }
                else
                {
                    m_column++;
                }
            }
        }
    }
}
