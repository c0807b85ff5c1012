/*
 * Plain data holders for one built-in function, filled by BIFNameParser: the return type, the
 * argument counts, the context flag, the allowed types for each argument, and pairwise type
 * relations between arguments.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BrideVo.Common;
using BrideVo.Script;

namespace XQScriptParser.Object
{
    class FuncPrototype
    {
        internal ELType retType;
        internal Double nArgCount;
        internal Double nArgCountBiggerThan;
        internal Boolean bNeedCtx;
        internal List<FuncArg> funcArg;
        internal ScriptTypeCollection listSupportScriptType;
    }

    class FuncArg
    {
        internal List<ArgType> listSupportArgType;
        internal FuncArgRelation Relations = new FuncArgRelation();
    }

    class FuncArgRelation
    {
        internal static void Parse(XmlElement elem, FuncArg arg)
        {
            foreach (ArgRelation r in Enum.GetValues(typeof(ArgRelation)))
            {
                if (elem.HasAttribute(r.ToString()))
                {
                    // The attribute's value is the index of the other argument: equ="0" records
                    // that this argument relates to argument 0 by equ.
                    arg.Relations.Table.Add(Convert.ToInt16(elem.GetAttribute(r.ToString())), r);
                }
            }
        }

        internal Dictionary<Int16, ArgRelation> Table = new Dictionary<Int16, ArgRelation>();
    }
}
