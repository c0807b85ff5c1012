/*
 * A case-insensitive set of reserved words, stored as dictionary keys whose values are all true.
 * IsDefined checks only that a key is present, so "INPUTS" counts as reserved.
 */
using System;
using System.Collections.Generic;

namespace XQScriptParser.Object
{
    class ReservedWord : Dictionary<String, bool>
    {
        public static ReservedWord Global = new ReservedWord();

        public ReservedWord()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
            // Because keys compare ignoring case, adding a word that differs from an existing one
            // only in case throws ArgumentException during type initialization.
            Add("input", true);
            Add("inputs", true);
            Add("var", true);
            Add("vars", true);
            Add("variable", true);
            Add("variables", true);
            Add("array", true);
            Add("arrays", true);
            Add("int", true);
            Add("float", true);
            Add("double", true);
            Add("string", true);
            Add("bool", true);
            Add("intrabarpersist", true);
            Add("Numeric", true);
            Add("NumericArray", true);
            Add("NumericArrayRef", true);
            Add("NumericRef", true);
            Add("NumericSeries", true);
            Add("NumericSimple", true);
        }

        public bool IsDefined(String strText)
        {
            return ContainsKey(strText);
        }
    }
}
