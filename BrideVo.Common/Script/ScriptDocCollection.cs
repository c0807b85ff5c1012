/*
 * Typed lists of ScriptDoc: ScriptDocCollection adds constructors from a sequence or an argument
 * list and a case-insensitive name lookup, while ScriptCompileInfoCollection adds nothing to the
 * base list.
 */
using System;
using System.Collections.Generic;
using BrideVo.Common;

namespace BrideVo.Script
{
    public class ScriptDocCollection : ListTemp<ScriptDoc>
    {
        public ScriptDocCollection()
        {
        }

        public ScriptDocCollection(IEnumerable<ScriptDoc> scripts)
            : base(scripts)
        {
        }

        public ScriptDocCollection(params ScriptDoc[] scripts)
            : base(scripts)
        {
        }

        public ScriptDoc FindByName(string sName)
        {
            // Name match ignores case, so "myavg" finds "MyAvg"; the first match in list order is
            // the one Find selects.
            return Find(x => string.Equals(x.Name, sName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// 腳本的編譯資訊
    /// </summary>
    public class ScriptCompileInfoCollection : ListTemp<ScriptDoc>
    {
    }
}
