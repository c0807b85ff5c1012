/*
 * Holds a case-insensitive set of attribute names that count as defined, seeded with two entries
 * and shared through one global instance. IsDefined checks only the key, never the stored flag.
 */
using System;
using System.Collections.Generic;
using GoldParser;

namespace XQScriptParser.Object
{
    internal class Attribute : Dictionary<string, bool>
    {
        public Attribute()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
            Add("LegacyColorValue", true);
            Add("IntrabarOrderGeneration", true);
        }

        public bool IsDefined(string strText)
        {
            return ContainsKey(strText);
        }

        public static Attribute Global = new Attribute();


    } 
}
