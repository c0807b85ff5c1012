// Stand-in for the GOLD Parser engine, written from its callers in this repository:
// a set of UTF-16 characters kept as sorted, disjoint, inclusive ranges (the character sets of the grammar).
using System;
using System.Collections.Generic;

namespace GoldParser
{
    internal sealed class CharSet
    {
        public const int MaxChar = 0xFFFF;

        private readonly List<int[]> m_ranges = new List<int[]>();

        public CharSet()
        {
        }

        public CharSet(int from, int to)
        {
            Add(from, to);
        }

        public CharSet(string chars, bool caseSensitive)
        {
            foreach (char c in chars)
            {
                AddChar(c, caseSensitive);
            }
        }

        /// <summary>The ranges, each {from, to} inclusive, sorted and disjoint.</summary>
        public IList<int[]> Ranges
        {
            get { return m_ranges; }
        }

        public void AddChar(char c, bool caseSensitive)
        {
            Add(c, c);
            if (!caseSensitive)
            {
                Add(char.ToLowerInvariant(c), char.ToLowerInvariant(c));
                Add(char.ToUpperInvariant(c), char.ToUpperInvariant(c));
            }
        }

        public void Add(int from, int to)
        {
            int i = 0;
            while (i < m_ranges.Count && m_ranges[i][1] < from - 1)
            {
                i++;
            }
            // Merge every range that overlaps or touches [from, to].
            while (i < m_ranges.Count && m_ranges[i][0] <= to + 1)
            {
                from = Math.Min(from, m_ranges[i][0]);
                to = Math.Max(to, m_ranges[i][1]);
                m_ranges.RemoveAt(i);
            }
            m_ranges.Insert(i, new[] { from, to });
        }

        public CharSet Union(CharSet other)
        {
            var result = Copy();
            foreach (int[] r in other.m_ranges)
            {
                result.Add(r[0], r[1]);
            }
            return result;
        }

        public CharSet Minus(CharSet other)
        {
            var result = new CharSet();
            foreach (int[] r in m_ranges)
            {
                int from = r[0];
                foreach (int[] o in other.m_ranges)
                {
                    if (o[1] < from || o[0] > r[1])
                    {
                        continue;
                    }
                    if (o[0] > from)
                    {
                        result.Add(from, o[0] - 1);
                    }
                    from = o[1] + 1;
                }
                if (from <= r[1])
                {
                    result.Add(from, r[1]);
                }
            }
            return result;
        }

        private CharSet Copy()
        {
            var result = new CharSet();
            foreach (int[] r in m_ranges)
            {
                result.m_ranges.Add(new[] { r[0], r[1] });
            }
            return result;
        }

        /// <summary>The predefined sets of GOLD used by grammars; null for an unknown name.</summary>
        public static CharSet Predefined(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "ht": return new CharSet(9, 9);
                case "lf": return new CharSet(10, 10);
                case "vt": return new CharSet(11, 11);
                case "ff": return new CharSet(12, 12);
                case "cr": return new CharSet(13, 13);
                case "space": return new CharSet(32, 32);
                case "nbsp": return new CharSet(160, 160);
                case "digit": return new CharSet(48, 57);
                case "letter": return new CharSet(65, 90).Union(new CharSet(97, 122));
                case "alphanumeric": return Predefined("letter").Union(Predefined("digit"));
                case "whitespace": return new CharSet(9, 13).Union(new CharSet(32, 32)).Union(new CharSet(160, 160));
                case "all valid": return new CharSet(1, MaxChar);
                case "printable":
                    // Every character that is not a control character, so that scripts may hold any
                    // language in strings (GOLD 1's set was the ASCII printables and NBSP only).
                    return new CharSet(32, 126).Union(new CharSet(160, MaxChar));
                default: return null;
            }
        }
    }
}
