// Stand-in for the GOLD Parser engine, written from its callers in this repository.
// The GOLD Builder, which compiles a .grm grammar into .cgt tables, runs only on Windows; so the
// grammar resource holds the grammar's source text in GOLD .grm notation, and this class builds
// the tokenizer DFA and the LALR(1) tables from it when it is loaded. A Grammar is immutable once
// made and may be shared by parsers on several threads.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace GoldParser
{
    public class Grammar
    {
        internal Symbol[] Terminals;            // [0] is the end of input
        internal Symbol[] Nonterminals;
        internal Rule[] Rules;                  // Rules[i].Index == i == order in the grammar text
        internal int[] CharClassStarts;
        internal int[][] DfaTransitions;
        internal int[] DfaAccept;
        internal LrAction[][] Actions;
        internal int[][] Gotos;
        internal List<string> Conflicts = new List<string>();

        /// <summary>Reads the grammar text (UTF-8, GOLD .grm notation) and builds its tables.</summary>
        /// <exception cref="FormatException">The text is not a grammar this engine understands.</exception>
        public Grammar(BinaryReader reader)
        {
            var bytes = new MemoryStream();
            reader.BaseStream.CopyTo(bytes);
            bytes.Position = 0;
            string text;
            using (var textReader = new StreamReader(bytes, Encoding.UTF8, true))
            {
                text = textReader.ReadToEnd();
            }
            var definition = new GrammarReader(text);
            if (definition.Rules.Count == 0)
            {
                throw new FormatException("Grammar: the text has no rules");
            }
            ReadSymbols(definition);
            ReadRules(definition);

            var regexes = new List<RegexNode> { null };
            var literal = new List<bool> { false };
            foreach (Symbol t in Terminals.Skip(1))
            {
                TerminalDefinition d = definition.Terminals.FirstOrDefault(x => SameName(x.Name, t.Name));
                regexes.Add(d != null ? d.Regex : RegexNode.Literal(t.Name, definition.CaseSensitive));
                literal.Add(d == null || d.IsLiteral);
            }
            var dfa = new DfaBuilder(regexes, literal, Terminals.Select(t => t.Name).ToList(), Conflicts);
            CharClassStarts = dfa.ClassStarts;
            DfaTransitions = dfa.Transitions;
            DfaAccept = dfa.Accept;

            string startName;
            definition.Parameters.TryGetValue("Start Symbol", out startName);
            Symbol start = startName == null ? Rules[0].Head : FindNonterminal(startName.Trim('<', '>'));
            var lalr = new LalrBuilder(Terminals, Nonterminals, Rules, start, Conflicts);
            Actions = lalr.Actions;
            Gotos = lalr.Gotos;

            foreach (string conflict in Conflicts)
            {
                Trace.WriteLine("GoldParser grammar: " + conflict);
            }
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Terminals: the end, the defined ones, then each literal used in a rule; nonterminals in order of their rules.</summary>
        private void ReadSymbols(GrammarReader definition)
        {
            var terminals = new List<Symbol> { new Symbol("EOF", 0, SymbolKind.End) };
            Action<string, SymbolKind> addTerminal = (name, kind) =>
            {
                if (!terminals.Any(t => SameName(t.Name, name)))
                {
                    terminals.Add(new Symbol(name, terminals.Count, kind));
                }
            };
            foreach (TerminalDefinition d in definition.Terminals)
            {
                SymbolKind kind = SymbolKind.Terminal;
                switch (d.Name.ToLowerInvariant())
                {
                    case "whitespace": kind = SymbolKind.Whitespace; break;
                    case "comment start": kind = SymbolKind.CommentStart; break;
                    case "comment end": kind = SymbolKind.CommentEnd; break;
                    case "comment line": kind = SymbolKind.CommentLine; break;
                }
                addTerminal(d.Name, kind);
            }
            if (!definition.Terminals.Any(d => SameName(d.Name, "Whitespace")))
            {
                definition.Terminals.Add(new TerminalDefinition
                {
                    Name = "Whitespace",
                    Regex = new RegexNode { Op = RegexNode.PlusOp, Children = { new RegexNode { Op = RegexNode.SetOp, Set = CharSet.Predefined("Whitespace") } } }
                });
                addTerminal("Whitespace", SymbolKind.Whitespace);
            }

            var nonterminals = new List<Symbol>();
            foreach (RuleDefinition r in definition.Rules)
            {
                if (!nonterminals.Any(n => SameName(n.Name, r.Head)))
                {
                    nonterminals.Add(new Symbol(r.Head, nonterminals.Count, SymbolKind.Nonterminal));
                }
                for (int i = 0; i < r.Symbols.Count; i++)
                {
                    if (!r.IsNonterminal[i])
                    {
                        addTerminal(r.Symbols[i], SymbolKind.Terminal);
                    }
                }
            }
            Terminals = terminals.ToArray();
            Nonterminals = nonterminals.ToArray();
        }

        private void ReadRules(GrammarReader definition)
        {
            var rules = new List<Rule>();
            foreach (RuleDefinition r in definition.Rules)
            {
                Symbol[] symbols = r.Symbols
                    .Select((s, i) => r.IsNonterminal[i] ? FindNonterminal(s) : Terminals.First(t => SameName(t.Name, s)))
                    .ToArray();
                rules.Add(new Rule(rules.Count, FindNonterminal(r.Head), symbols));
            }
            Rules = rules.ToArray();
        }

        private Symbol FindNonterminal(string name)
        {
            Symbol symbol = Nonterminals.FirstOrDefault(n => SameName(n.Name, name));
            if (symbol == null)
            {
                throw new FormatException("Grammar: <" + name + "> is used but has no rule");
            }
            return symbol;
        }
    }
}
