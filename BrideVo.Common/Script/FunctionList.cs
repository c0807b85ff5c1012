/*
 * Models preset and user function lists and converts each to and from a semicolon-separated
 * string, with presets written as id, dot, name. Parse and ToString are the two ends of that
 * format, and name lookups ignore case.
 */
using System;
using System.Linq;
using BrideVo.Common;

namespace BrideVo.Script
{
    /// <summary>
    /// 腳本呼叫的預設（系統）函數
    /// </summary>
    public class PresetFunction
    {
        public PresetFunction(string sPresetID, string sName)
        {
            PresetID = sPresetID;
            Name = sName;
        }

        public string PresetID { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return PresetID + "." + Name;
        }
    }

    /// <summary>
    /// 預設函數清單，存成 "預設.函數;預設.函數"
    /// </summary>
    public class PresetFunctionCollection : ListTemp<PresetFunction>
    {
        public bool Contains(string sName)
        {
            // Matches by Name only, ignoring PresetID and case; the inherited Contains(T) instead
            // uses default equality on the objects.
            return this.Any(x => string.Equals(x.Name, sName, StringComparison.OrdinalIgnoreCase));
        }

        public static PresetFunctionCollection Parse(string sList)
        {
            var list = new PresetFunctionCollection();
            // Empty segments are skipped, so ";;a.b;" yields one entry, and a null list gives an
            // empty collection.
            foreach (var item in (sList ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nDot = item.IndexOf('.');
                // Splits at the first dot, so "S.Avg.X" gives id S and name Avg.X. Without a dot,
                // IndexOf is -1, so the id is empty and the name is the whole item.
                list.Add(new PresetFunction(item.Substring(0, Math.Max(nDot, 0)), item.Substring(nDot + 1)));
            }
            return list;
        }

        public override string ToString()
        {
            // An entry with an empty id is written as ".name", which Parse reads back to the same
            // pair.
            return string.Join(";", this.Select(x => x.ToString()).ToArray());
        }
    }

    /// <summary>
    /// 使用者函數
    /// </summary>
    public class UserFunc
    {
        public UserFunc(string sName)
        {
            Name = sName;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// 使用者函數清單，存成 "函數;函數"
    /// </summary>
    public class UserFuncCollection : ListTemp<UserFunc>
    {
        public void Add(string sName)
        {
            Add(new UserFunc(sName));
        }

        public bool Contains(string sName)
        {
            return this.Any(x => string.Equals(x.Name, sName, StringComparison.OrdinalIgnoreCase));
        }

        public static UserFuncCollection Parse(string sList)
        {
            var list = new UserFuncCollection();
            // Each segment is taken whole without trimming, so " a" keeps its leading space.
            foreach (var item in (sList ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                list.Add(item);
            return list;
        }

        public override string ToString()
        {
            return string.Join(";", this.Select(x => x.Name).ToArray());
        }
    }
}
