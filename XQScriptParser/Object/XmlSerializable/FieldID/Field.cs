/*
 * Describes fields loaded from XML and indexes them. Field carries a field's identifiers and type,
 * semicolon-separated lists of script types and frequencies, and child elements for its names,
 * abbreviations and parameter. FieldSec holds the fields. As each one is added, it rejects a field
 * whose abbreviations overlap another field's for a shared script type under a different XQTAId,
 * then files the field in case-insensitive name and abbreviation lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BrideVo.Xml.XmlHelper;
using BrideVo.Attributes;
using BrideVo.Script;
using BrideVo.Common;
using BrideVo.Common.FieldType;
using System.IO;

namespace XQScriptParser.Object.XmlSerializable.FieldID
{
    using XmlSerializable = BrideVo.Xml.XmlHelper.XmlSerializable;

    public class Field : XmlSerializable
    {
        public string ELId;
        public string XQField;
        public int XQTAId;
        public ELType Type;
        public string ScriptType;
        public FieldType FieldType;
        public string Category;
        public string Description;
        public string Freq;
        public string Unit;
        public int Group;
        public string Attr;

        /// <summary>
        /// Lists the values of the public fields that lack IgnoreToString, skipping nulls,
        /// comma-separated inside braces, as in {X,Y,1}.
        /// </summary>
        public override string ToString()
        {
            string s = "{";
            bool bFirst = true;
            foreach (System.Reflection.FieldInfo fi in (from item in this.GetType().GetFields()
                       where item.GetCustomAttributes(typeof(IgnoreToString), false).FirstOrDefault() == null
                                                        select item))
            {
                object o = fi.GetValue(this);
                if (o != null)
                {
                    if (!bFirst)
                        s += ",";
                    else
                        bFirst = false;
                    s += string.Format("{0}", o.ToString());
                }
            }
            s += "}";
            return s;
        }

        /// <summary>
        /// ScriptType holds integers separated by semicolons, so "1;3" yields two entries; an empty
        /// piece, as from "1;", makes int.Parse throw.
        /// </summary>
        public ScriptTypeCollection GetScriptTypeCollection()
        {
            ScriptTypeCollection stc = new ScriptTypeCollection();
            foreach(string s in ScriptType.Split(';'))
            {
                stc.Add((ScriptType)(int.Parse(s)));
            }
            return stc;
        }

        /// <summary>
        /// The same parsing as for the script types, applied to Freq.
        /// </summary>
        public XSFreqCollection GetXSFreqCollection()
        {
            return new XSFreqCollection((from x in Freq.Split(';')
                                         select (XSFreq)(int.Parse(x))));
        }

        public NamesCollection GetNames()
        {
            return new NamesCollection(GetChilds<Names>());
        }

        /// <summary>
        /// Returns the first Abbrs child, or null when the field has none.
        /// </summary>
        public Abbrs GetAbbrs()
        {
            return (from item in GetChilds<Abbrs>()
                    select item).FirstOrDefault();
        }

        public FieldParam GetParam()
        {
            return (from item in GetChilds<FieldParam>()
                    select item).FirstOrDefault();
        }
    }

    public class FieldSec : XmlSerializable
    {
        /// <summary>
        /// The first field added under a name is the only one stored for it, so FindByName returns
        /// that field.
        /// </summary>
        private Dictionary<string, List<Field>> NameCache = new Dictionary<string, List<Field>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every field that has abbreviations is appended here under each one, and FindByAbbr
        /// returns the earliest.
        /// </summary>
        private Dictionary<string, List<Field>> AbbrCache = new Dictionary<string, List<Field>>(StringComparer.OrdinalIgnoreCase);
        public FieldSec() { }
        public FieldSec(IEnumerable<Field> fids)
            : base(fids.Cast<XmlSerializable>())
        {

        }
        public Field FindByName(string name)
        {
            if (!NameCache.ContainsKey(name))
                return null;
            return (from field in NameCache[name]
                    select field).FirstOrDefault();
        }
        public Field FindByAbbr(string abbr)
        {
            if (!AbbrCache.ContainsKey(abbr))
                return null;
            return (from field in AbbrCache[abbr]
                    select field).FirstOrDefault();
        }
        /// <summary>
        /// Scans in insertion order and returns the first match, or null.
        /// </summary>
        public Field FindByELId(string elid)
        {
            foreach (Field f in this)
            {
                if (f.ELId.Equals(elid))
                    return f;
            }
            return null;
        }

        public Field FindByXQTAId(int xqtaid)
        {
            foreach (Field f in this)
            {
                if (f.XQTAId == xqtaid)
                    return f;
            }
            return null;
        }

        public override void Add(XmlSerializable item)
        {
            if (item is Field)
            {
                Field f = item as Field;
                // The conflict rule: the new field and an existing one share a script type, both
                // have abbreviations, those abbreviations overlap under Abbrs.Equals, and their
                // XQTAId values differ. Fields with matching XQTAId values are allowed.
                foreach (Field xqscript_field in this.GetChilds<Field>())
                {
                    foreach (ScriptType st in xqscript_field.GetScriptTypeCollection())
                    {
                        if (!f.GetScriptTypeCollection().Contains(st))
                            continue;
                        if (f.GetAbbrs() == null)
                            continue;
                        if (xqscript_field.GetAbbrs() == null)
                            continue;
                        if (!f.GetAbbrs().Equals(xqscript_field.GetAbbrs()))
                            continue;
                        if (f.XQTAId.Equals(xqscript_field.XQTAId))
                            continue;
                        // The exception text carries the ToString output of both fields.
                        throw new InvalidDataException(string.Format("不同欄位同時支援同種腳本且縮寫字與 XQTAId 一樣，會引起混淆。\n{0}\n{1}\n", xqscript_field.ToString(), item.ToString()));
                    }
                }
                // Names from every encoding are indexed together, and a name already taken by an
                // earlier field is not re-pointed.
                foreach (string strName in f.GetNames().GetNames())
                {
                    if (!NameCache.ContainsKey(strName))
                        NameCache.Add(strName, new List<Field>(new Field[] { f }));
                }
                if (f.GetAbbrs() != null)
                    foreach (string strAbbr in f.GetAbbrs().GetNames())
                    {
                        if (!AbbrCache.ContainsKey(strAbbr))
                            AbbrCache.Add(strAbbr, new List<Field>());
                        AbbrCache[strAbbr].Add(f);
                    }
            }
            // Items that are not Field objects skip the checks and caches but are still added.
            base.Add(item);
        }

        /// <summary>
        /// Routes each item through Add, so the conflict checks and caches also apply to ranges.
        /// </summary>
        public override void AddRange(IEnumerable<XmlSerializable> list)
        {
            foreach (XmlSerializable item in list)
            {
                this.Add(item);
            }
        }
    }
}
