/*
 * Checks script text against a GOLD grammar without building or inspecting anything: SyntaxCheck
 * runs the parser to acceptance and throws ELException on the first problem. Its error handling,
 * including the expected-token list, matches the dependency parser's loop, while reductions are
 * simply passed over. The grammar is stored once and a new Parser is created on each call, so
 * successive checks do not share parser state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GoldParser;
using System.Resources;

namespace XQScriptParser
{
    public class SyntaxParser
    {
        internal Grammar m_grammar;
        internal Parser m_parser;

        public SyntaxParser(Grammar grammar)
        {
            m_grammar = grammar;
        }

        /// <summary>
        /// Returns normally only when the parser reaches Accept; an unloaded grammar, an internal
        /// error, or a lexical, syntax or unterminated-comment error throws instead.
        /// </summary>
        public void SyntaxCheck(string strXS)
        {
            m_parser = new Parser(new StringReader(strXS), m_grammar);
            m_parser.TrimReductions = true;

            bool fDone = false;             // Controls when we leave the loop

            while (!fDone)
            {
                ParseMessage message = m_parser.Parse();

                switch (message)
                {
                    case ParseMessage.NotLoadedError:
                        // Grammar not loaded

                        throw new ELException("E0001", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                    case ParseMessage.InternalError:
                        // INTERNAL ERROR! Something is horribly wrong.

                        throw new ELException("E0002", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                    case ParseMessage.LexicalError:
                        // Cannot recognize token
                        throw new ELException("E0003", m_parser.TokenLineNumber, m_parser.TokenLinePosition, m_parser.TokenText);

                    case ParseMessage.SyntaxError:
                        // Does not fit grammar rules
                        Symbol[] tokens = m_parser.GetExpectedTokens();
                        // Expected token names are upper-cased, and when DOWNTO is expected the
                        // operator and crossing keywords are appended as well.
                        List<string> expectedTkList = new List<string>();

                        for (int i = 0; i < tokens.Length; i++)
                        {
                            expectedTkList.Add(tokens[i].Name.ToUpper());
                        }

                        if (expectedTkList.Contains("DOWNTO"))
                        {
                            expectedTkList.Add("OR");
                            expectedTkList.Add("XOR");
                            expectedTkList.Add("AND");
                            expectedTkList.Add("=");
                            expectedTkList.Add("<>");
                            expectedTkList.Add("<");
                            expectedTkList.Add(">");
                            expectedTkList.Add("<=");
                            expectedTkList.Add(">=");
                            expectedTkList.Add("Crosses Above");
                            expectedTkList.Add("Crosses Over");
                            expectedTkList.Add("Crosses Below");
                            expectedTkList.Add("Crosses Under");
                            expectedTkList.Add("+");
                            expectedTkList.Add("-");
                            expectedTkList.Add("*");
                            expectedTkList.Add("/");
                        }
                        // THEN is moved to the end: its first occurrence is removed and appended
                        // again, so [THEN, DO] becomes [DO, THEN].
                        if (expectedTkList.Contains("THEN"))
                        {
                            expectedTkList.Remove("THEN");
                            expectedTkList.Add("THEN");
                        }

                        // Unexpected end of input reports E1041 at CharIndex plus one; any other
                        // token reports E0004 at its own line position.
                        if (m_parser.TokenString == "(EOF)")
                        {
                            throw new ELException("E1041", m_parser.TokenString, expectedTkList.ToArray(), m_parser.TokenLineNumber, m_parser.CharIndex + 1);
                        }
                        else
                        {
                            throw new ELException("E0004", m_parser.TokenString, expectedTkList.ToArray(), m_parser.TokenLineNumber, m_parser.TokenLinePosition);
                        }

                    case ParseMessage.CommentError:
                        // Comment missing end tag
                        throw new ELException("E0005", m_parser.TokenLineNumber, m_parser.CharIndex + 1);

                    case ParseMessage.Accept:
                        // ACCEPT
                        fDone = true;
                        break;
                    case ParseMessage.TokenRead:
                        // Token read
                        break;

                    // Reductions need no work here, because only acceptance matters.
                    case ParseMessage.Reduction:
                        // Reduction

                        break;
                    case ParseMessage.CommentBlockRead:
                        // Block comment read

                        break;
                    case ParseMessage.CommentLineRead:
                        // Line comment read

                        break;
                }   // switch
            }   // while
        }
    }
}
