// Stand-in for the GOLD Parser engine, written from its callers in this repository:
// builds the LALR(1) action and goto tables. LR(0) item sets first, then the LALR(1) look-ahead
// sets by iterating the LR(1) closure of every state until nothing changes. Conflicts are
// reported; a shift-reduce conflict is settled by shifting (dangling else), a reduce-reduce
// conflict by the rule that comes first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoldParser
{
    /// <summary>
    /// Turns the grammar's terminals, nonterminals and rules into the action and goto tables that
    /// Parser reads, and the constructor's order matters: FIRST and nullable sets, then LR(0)
    /// states with their goto maps, then look-aheads, then the tables. Closure serves two passes:
    /// while m_lookahead is shorter than the state list it gives empty sets, so BuildStates uses
    /// only its keys. Once every state has its sets, it returns real LR(1) look-aheads. An item is
    /// packed as rule &lt;&lt; 8 | dot, and a terminal set is an array of m_words ulongs with one
    /// bit per terminal index. Shifts are written before any reduce, and reduces go in item order,
    /// so SetAction keeps whichever action came first and records each clash in the caller's list.
    /// </summary>
    internal enum ActionType : byte
    {
        Error,
        Shift,
        Reduce,
        Accept
    }

    internal struct LrAction
    {
        public ActionType Type;
        public int Target;      // state for Shift, rule index for Reduce
    }

    internal sealed class LalrBuilder
    {
        private readonly Symbol[] m_terminals;
        private readonly Rule[] m_rules;
        private readonly int m_augmented;           // index of the extra rule S' ::= <Start>
        private readonly int[][] m_rhs;             // right side of each rule (and of S') as symbol codes
        private readonly int m_words;               // ulongs per terminal set
        private readonly List<int>[] m_rulesOf;     // rules of each nonterminal
        private readonly bool[] m_nullable;
        private readonly ulong[][] m_first;

        private readonly List<int[]> m_kernels = new List<int[]>();     // items of each state: rule << 8 | dot
        private readonly List<Dictionary<int, int>> m_goto = new List<Dictionary<int, int>>();
        private readonly List<ulong[][]> m_lookahead = new List<ulong[][]>();

        public LrAction[][] Actions;
        public int[][] Gotos;

        public LalrBuilder(Symbol[] terminals, Symbol[] nonterminals, Rule[] rules, Symbol start, List<string> conflicts)
        {
            m_terminals = terminals;
            m_rules = rules;
            m_augmented = rules.Length;
            m_rhs = rules.Select(r => r.Symbols.Select(Code).ToArray()).Concat(new[] { new[] { Code(start) } }).ToArray();
            m_words = (terminals.Length + 63) / 64;
            m_rulesOf = new List<int>[nonterminals.Length];
            for (int n = 0; n < nonterminals.Length; n++)
            {
                m_rulesOf[n] = new List<int>();
            }
            foreach (Rule r in rules)
            {
                m_rulesOf[r.Head.Index].Add(r.Index);
            }
            m_nullable = new bool[nonterminals.Length];
            m_first = new ulong[nonterminals.Length][];
            ComputeFirst();
            BuildStates();
            ComputeLookaheads();
            BuildTables(nonterminals.Length, conflicts);
        }

        /// <summary>Symbols as numbers: a terminal is its index, a nonterminal its index plus the terminal count.</summary>
        private int Code(Symbol s)
        {
            return s.IsTerminal ? s.Index : m_terminals.Length + s.Index;
        }

        private int[] Rhs(int rule)
        {
            return m_rhs[rule];
        }

        private void ComputeFirst()
        {
            for (int n = 0; n < m_first.Length; n++)
            {
                m_first[n] = new ulong[m_words];
            }
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (Rule r in m_rules)
                {
                    bool allNullable = FirstOf(Rhs(r.Index), 0, m_first[r.Head.Index], ref changed);
                    if (allNullable && !m_nullable[r.Head.Index])
                    {
                        m_nullable[r.Head.Index] = changed = true;
                    }
                }
            }
        }

        /// <summary>Adds FIRST(rhs[from..]) to <paramref name="set"/>; returns whether rhs[from..] can derive nothing.</summary>
        private bool FirstOf(int[] rhs, int from, ulong[] set, ref bool changed)
        {
            for (int i = from; i < rhs.Length; i++)
            {
                if (rhs[i] < m_terminals.Length)
                {
                    changed |= AddBit(set, rhs[i]);
                    return false;
                }
                int n = rhs[i] - m_terminals.Length;
                changed |= OrInto(set, m_first[n]);
                if (!m_nullable[n])
                {
                    return false;
                }
            }
            return true;
        }

        private void BuildStates()
        {
            var index = new Dictionary<string, int>();
            m_kernels.Add(new[] { m_augmented << 8 });
            index[(m_augmented << 8).ToString()] = 0;
            for (int s = 0; s < m_kernels.Count; s++)
            {
                var next = new SortedDictionary<int, List<int>>();
                foreach (int item in Closure(s).Keys)
                {
                    int[] rhs = Rhs(item >> 8);
                    int dot = item & 0xFF;
                    if (dot < rhs.Length)
                    {
                        List<int> kernel;
                        if (!next.TryGetValue(rhs[dot], out kernel))
                        {
                            next[rhs[dot]] = kernel = new List<int>();
                        }
                        kernel.Add(item + 1);
                    }
                }
                var gotos = new Dictionary<int, int>();
                foreach (KeyValuePair<int, List<int>> pair in next)
                {
                    int[] kernel = pair.Value.OrderBy(i => i).ToArray();
                    string key = string.Join(",", kernel);
                    int target;
                    if (!index.TryGetValue(key, out target))
                    {
                        target = m_kernels.Count;
                        index[key] = target;
                        m_kernels.Add(kernel);
                    }
                    gotos[pair.Key] = target;
                }
                m_goto.Add(gotos);
            }
        }

        /// <summary>LR(1) closure of a state: each item with its look-ahead set (LR(0) closure while the sets are not yet made).</summary>
        private Dictionary<int, ulong[]> Closure(int state)
        {
            var items = new Dictionary<int, ulong[]>();
            var work = new Queue<int>();
            int[] kernel = m_kernels[state];
            for (int k = 0; k < kernel.Length; k++)
            {
                var la = new ulong[m_words];
                if (state < m_lookahead.Count)
                {
                    OrInto(la, m_lookahead[state][k]);
                }
                items[kernel[k]] = la;
                work.Enqueue(kernel[k]);
            }
            while (work.Count > 0)
            {
                int item = work.Dequeue();
                int[] rhs = Rhs(item >> 8);
                int dot = item & 0xFF;
                if (dot >= rhs.Length || rhs[dot] < m_terminals.Length)
                {
                    continue;
                }
                var la = new ulong[m_words];
                bool unused = false;
                if (FirstOf(rhs, dot + 1, la, ref unused))
                {
                    OrInto(la, items[item]);
                }
                foreach (int rule in m_rulesOf[rhs[dot] - m_terminals.Length])
                {
                    ulong[] existing;
                    if (!items.TryGetValue(rule << 8, out existing))
                    {
                        items[rule << 8] = (ulong[])la.Clone();
                        work.Enqueue(rule << 8);
                    }
                    else if (OrInto(existing, la))
                    {
                        work.Enqueue(rule << 8);
                    }
                }
            }
            return items;
        }

        private void ComputeLookaheads()
        {
            foreach (int[] kernel in m_kernels)
            {
                m_lookahead.Add(kernel.Select(i => new ulong[m_words]).ToArray());
            }
            AddBit(m_lookahead[0][0], 0);   // terminal 0 is the end of input
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int s = 0; s < m_kernels.Count; s++)
                {
                    foreach (KeyValuePair<int, ulong[]> item in Closure(s))
                    {
                        int[] rhs = Rhs(item.Key >> 8);
                        int dot = item.Key & 0xFF;
                        if (dot < rhs.Length)
                        {
                            int target = m_goto[s][rhs[dot]];
                            int k = Array.IndexOf(m_kernels[target], item.Key + 1);
                            changed |= OrInto(m_lookahead[target][k], item.Value);
                        }
                    }
                }
            }
        }

        private void BuildTables(int nonterminalCount, List<string> conflicts)
        {
            Actions = new LrAction[m_kernels.Count][];
            Gotos = new int[m_kernels.Count][];
            for (int s = 0; s < m_kernels.Count; s++)
            {
                LrAction[] row = Actions[s] = new LrAction[m_terminals.Length];
                Gotos[s] = Enumerable.Repeat(-1, nonterminalCount).ToArray();
                foreach (KeyValuePair<int, int> g in m_goto[s])
                {
                    if (g.Key < m_terminals.Length)
                    {
                        row[g.Key] = new LrAction { Type = ActionType.Shift, Target = g.Value };
                    }
                    else
                    {
                        Gotos[s][g.Key - m_terminals.Length] = g.Value;
                    }
                }
                foreach (KeyValuePair<int, ulong[]> item in Closure(s).OrderBy(i => i.Key))
                {
                    int rule = item.Key >> 8;
                    if ((item.Key & 0xFF) < Rhs(rule).Length)
                    {
                        continue;
                    }
                    for (int t = 0; t < m_terminals.Length; t++)
                    {
                        if ((item.Value[t / 64] & (1UL << (t % 64))) != 0)
                        {
                            var action = rule == m_augmented
                                ? new LrAction { Type = ActionType.Accept }
                                : new LrAction { Type = ActionType.Reduce, Target = rule };
                            SetAction(s, t, action, conflicts);
                        }
                    }
                }
            }
        }

        private void SetAction(int state, int terminal, LrAction action, List<string> conflicts)
        {
            LrAction old = Actions[state][terminal];
            if (old.Type == ActionType.Error)
            {
                Actions[state][terminal] = action;
                return;
            }
            string rule = action.Type == ActionType.Reduce ? m_rules[action.Target].Text : "accept";
            if (old.Type == ActionType.Shift)
            {
                conflicts.Add(string.Format("State {0}: shift-reduce conflict on '{1}': shift taken, not reduce {2}",
                    state, m_terminals[terminal].Name, rule));
                return;
            }
            string oldRule = old.Type == ActionType.Reduce ? m_rules[old.Target].Text : "accept";
            conflicts.Add(string.Format("State {0}: reduce-reduce conflict on '{1}': reduce {2} taken, not {3}",
                state, m_terminals[terminal].Name, oldRule, rule));
        }

        private static bool AddBit(ulong[] set, int bit)
        {
            ulong mask = 1UL << (bit % 64);
            if ((set[bit / 64] & mask) != 0)
            {
                return false;
            }
            set[bit / 64] |= mask;
            return true;
        }

        private static bool OrInto(ulong[] target, ulong[] source)
        {
            bool changed = false;
            for (int i = 0; i < target.Length; i++)
            {
                ulong merged = target[i] | source[i];
                changed |= merged != target[i];
                target[i] = merged;
            }
            return changed;
        }
    }
}
