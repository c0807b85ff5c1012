// Stand-in for the GOLD Parser engine, written from its callers in this repository:
// builds the tokenizer's DFA from the terminals' regular expressions (Thompson NFA, then subset
// construction over character classes). Longest match is done by the caller; when one DFA state
// accepts several terminals, a literal terminal (keyword, operator) wins over one defined by a
// pattern (Identifier), then the earlier terminal wins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoldParser
{
    internal sealed class DfaBuilder
    {
        private readonly List<List<KeyValuePair<CharSet, int>>> m_edges = new List<List<KeyValuePair<CharSet, int>>>();
        private readonly List<List<int>> m_epsilon = new List<List<int>>();
        private readonly List<int> m_accept = new List<int>();

        /// <summary>Sorted first characters of the character classes; class k is [ClassStarts[k], ClassStarts[k + 1]).</summary>
        public int[] ClassStarts;
        /// <summary>[state][class]: next state, or -1.</summary>
        public int[][] Transitions;
        /// <summary>[state]: index of the terminal accepted there, or -1.</summary>
        public int[] Accept;

        /// <param name="regexes">Regular expression of each terminal (by terminal index); null for none.</param>
        /// <param name="isLiteral">Whether a terminal is plain text (wins ties).</param>
        /// <param name="names">Names of the terminals, for conflict messages.</param>
        /// <param name="conflicts">Receives a message for each tie that the rules above do not settle.</param>
        public DfaBuilder(IList<RegexNode> regexes, IList<bool> isLiteral, IList<string> names, List<string> conflicts)
        {
            int start = NewState();
            for (int t = 0; t < regexes.Count; t++)
            {
                if (regexes[t] == null)
                {
                    continue;
                }
                int[] fragment = Compile(regexes[t]);
                m_epsilon[start].Add(fragment[0]);
                m_accept[fragment[1]] = t;
            }
            BuildClasses();

            var keys = new Dictionary<string, int>();
            var sets = new List<int[]>();
            var transitions = new List<int[]>();
            var accept = new List<int>();
            Func<IEnumerable<int>, int> stateOf = nfaStates =>
            {
                int[] closure = Closure(nfaStates);
                string key = string.Join(",", closure);
                int id;
                if (!keys.TryGetValue(key, out id))
                {
                    id = sets.Count;
                    keys[key] = id;
                    sets.Add(closure);
                    accept.Add(ChooseAccept(closure, isLiteral, names, conflicts));
                }
                return id;
            };
            stateOf(new[] { start });
            for (int d = 0; d < sets.Count; d++)
            {
                var moves = new SortedDictionary<int, SortedSet<int>>();
                foreach (int s in sets[d])
                {
                    foreach (KeyValuePair<CharSet, int> edge in m_edges[s])
                    {
                        foreach (int cls in ClassesOf(edge.Key))
                        {
                            SortedSet<int> targets;
                            if (!moves.TryGetValue(cls, out targets))
                            {
                                moves[cls] = targets = new SortedSet<int>();
                            }
                            targets.Add(edge.Value);
                        }
                    }
                }
                int[] row = Enumerable.Repeat(-1, ClassStarts.Length - 1).ToArray();
                foreach (KeyValuePair<int, SortedSet<int>> move in moves)
                {
                    row[move.Key] = stateOf(move.Value);
                }
                transitions.Add(row);
            }
            Transitions = transitions.ToArray();
            Accept = accept.ToArray();
        }

        private int NewState()
        {
            m_edges.Add(new List<KeyValuePair<CharSet, int>>());
            m_epsilon.Add(new List<int>());
            m_accept.Add(-1);
            return m_accept.Count - 1;
        }

        /// <summary>Thompson construction; returns {start, end} of the fragment.</summary>
        private int[] Compile(RegexNode node)
        {
            int start = NewState();
            int end;
            switch (node.Op)
            {
                case RegexNode.SetOp:
                    end = NewState();
                    m_edges[start].Add(new KeyValuePair<CharSet, int>(node.Set, end));
                    break;
                case RegexNode.ConcatOp:
                    end = start;
                    foreach (RegexNode child in node.Children)
                    {
                        int[] f = Compile(child);
                        m_epsilon[end].Add(f[0]);
                        end = f[1];
                    }
                    break;
                case RegexNode.AltOp:
                    end = NewState();
                    foreach (RegexNode child in node.Children)
                    {
                        int[] f = Compile(child);
                        m_epsilon[start].Add(f[0]);
                        m_epsilon[f[1]].Add(end);
                    }
                    break;
                default:
                    // '*', '+' and '?' over the single child.
                    end = NewState();
                    int[] inner = Compile(node.Children[0]);
                    m_epsilon[start].Add(inner[0]);
                    m_epsilon[inner[1]].Add(end);
                    if (node.Op != RegexNode.PlusOp)
                    {
                        m_epsilon[start].Add(end);
                    }
                    if (node.Op != RegexNode.OptionOp)
                    {
                        m_epsilon[inner[1]].Add(inner[0]);
                    }
                    break;
            }
            return new[] { start, end };
        }

        /// <summary>Cuts the character range at every edge boundary, so each class is wholly in or out of every edge's set.</summary>
        private void BuildClasses()
        {
            var cuts = new SortedSet<int>();
            foreach (List<KeyValuePair<CharSet, int>> edges in m_edges)
            {
                foreach (KeyValuePair<CharSet, int> edge in edges)
                {
                    foreach (int[] r in edge.Key.Ranges)
                    {
                        cuts.Add(r[0]);
                        cuts.Add(r[1] + 1);
                    }
                }
            }
            ClassStarts = cuts.ToArray();
        }

        private IEnumerable<int> ClassesOf(CharSet set)
        {
            foreach (int[] r in set.Ranges)
            {
                for (int cls = Array.BinarySearch(ClassStarts, r[0]); ClassStarts[cls] <= r[1]; cls++)
                {
                    yield return cls;
                }
            }
        }

        private int[] Closure(IEnumerable<int> states)
        {
            var result = new SortedSet<int>(states);
            var work = new Stack<int>(result);
            while (work.Count > 0)
            {
                foreach (int next in m_epsilon[work.Pop()])
                {
                    if (result.Add(next))
                    {
                        work.Push(next);
                    }
                }
            }
            return result.ToArray();
        }

        private int ChooseAccept(int[] states, IList<bool> isLiteral, IList<string> names, List<string> conflicts)
        {
            int best = -1;
            foreach (int s in states)
            {
                int t = m_accept[s];
                if (t < 0 || t == best)
                {
                    continue;
                }
                if (best < 0 || (isLiteral[t] && !isLiteral[best]))
                {
                    best = t;
                }
                else if (isLiteral[t] == isLiteral[best])
                {
                    string message = string.Format("Lexical conflict: '{0}' and '{1}' can match the same text; '{2}' is taken",
                        names[Math.Min(t, best)], names[Math.Max(t, best)], names[Math.Min(t, best)]);
                    if (!conflicts.Contains(message))
                    {
                        conflicts.Add(message);
                    }
                    best = Math.Min(t, best);
                }
            }
            return best;
        }

        /// <summary>Class of a character, or -1 when no terminal can use it.</summary>
        public static int ClassOf(int[] classStarts, char c)
        {
            int cls = Array.BinarySearch(classStarts, c);
            if (cls < 0)
            {
                cls = ~cls - 1;
            }
            return cls >= classStarts.Length - 1 ? -1 : cls;
        }
    }
}
