/*
 * Loads field definitions from four XML config files into one process-wide instance and answers
 * lookups by name, abbreviation, script type and field type. Reload parses each file through
 * ReadFieldFromXml and builds three indexes from the combined list: by script type and field type,
 * by script type, and by field type. Only then does it swap all four references in under the
 * writer lock, so readers never see old and new data mixed. The static queries read through the
 * shared Global instance under a reader lock. Static initializers run in textual order, so s_lock
 * exists before Global's constructor calls Reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using BrideVo.Xml;
using static BrideVo.Xml.XmlHelper;
using XQScriptParser.Object.XmlSerializable.FieldID;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Common.FieldType;
using System.Threading;

namespace XQScriptParser.Object
{
    public class FieldIDParser
    {
        /// <summary>
        /// Guards the four cache references. Acquire calls wait at most s_lock_timeout (5 seconds)
        /// and throw if it runs out.
        /// </summary>
        static ReaderWriterLock s_lock = new ReaderWriterLock();
        static TimeSpan s_lock_timeout = new TimeSpan(0, 0, 5);

        private FieldSec m_Fields { get; set; }

        /// <summary>
        /// Built during static initialization; its constructor runs the first Reload, so every
        /// static query below sees loaded data.
        /// </summary>
        private static FieldIDParser Global = new FieldIDParser();

        private Dictionary<ScriptType, FieldSec> ScriptTypeCache { get; set; }
        private Dictionary<FieldType, FieldSec> FieldTypeCache { get; set; }
        /// <summary>
        /// Nested index: script type, then field type, then the matching fields. ScriptTypeCache
        /// holds, for each script type, the union of its inner groups.
        /// </summary>
        private Dictionary<ScriptType, Dictionary<FieldType, FieldSec>> Cached { get; set; }

        private FieldIDParser()
        {
            this.Reload();
        }

        public void Reload() {
            var fids = this.ReadFieldFromXmlFile(GlobalConfig.StartingDirectory + "\\System\\XSSystem\\Config\\XSTAField.xml");
            fids.AddRange(this.ReadFieldFromXmlFile(GlobalConfig.StartingDirectory + "\\System\\XSSystem\\Config\\XSQuoteField.xml"));
            fids.AddRange(this.ReadFieldFromXmlFile(GlobalConfig.StartingDirectory + "\\System\\XSSystem\\Config\\XSFilterField.xml"));
            fids.AddRange(this.ReadFieldFromXmlFile(GlobalConfig.StartingDirectory + "\\System\\XSSystem\\Config\\XSSymbolInfoField.xml"));

            var scripttype_cache = new Dictionary<ScriptType, FieldSec>();
            // Each Reload builds fresh dictionaries. Instances handed out earlier are never
            // modified, only replaced.
            var cached = Enum.GetValues(typeof(ScriptType)).Cast<ScriptType>().Where(st => !st.Is(ScriptType.None)).Aggregate(new Dictionary<ScriptType, Dictionary<FieldType, FieldSec>>(),
                (L1, stype) =>
                {
                    var stype_cache = new FieldSec();

                    L1.Add(stype,
                        Enum.GetValues(typeof(FieldType)).Cast<FieldType>().Where(ft => !ft.Is(FieldType.None)).Aggregate(new Dictionary<FieldType, FieldSec>(),
                        (L2, ftype) => {
                            var p = fids.GetChilds<Field>().Aggregate(new FieldSec(), (L3, fid) => {
                                // ScriptType is a semicolon-separated list of integers, e.g. "1;4"
                                // gives the script types with values 1 and 4. A non-numeric or
                                // empty segment makes int.Parse throw, which aborts Reload before
                                // the swap, so the previous caches stay in use.
                                if (stype.Is(fid.ScriptType.Split(';').Select(st => (ScriptType)(int.Parse(st))).ToArray()) && fid.FieldType.Equals(ftype))
                                {
                                    L3.Add(fid);
                                }
                                return L3;
                            });

                            // A field matches only one field type, so it lands in each script
                            // type's cache at most once. Fields whose FieldType is excluded here
                            // appear only in m_Fields.
                            stype_cache.AddRange(p);
                            L2.Add(ftype, 
                               p);
                            return L2;
                        })
                    );

                    scripttype_cache.Add(stype, stype_cache);

                    return L1;
                });

            var fieldtype_cache = Enum.GetValues(typeof(FieldType)).Cast<FieldType>().Where(ft => !ft.Is(FieldType.None)).Aggregate(new Dictionary<FieldType, FieldSec>()
            , (L1, ftype) => {
                L1.Add(ftype, fids.GetChilds<Field>().Where(fid => fid.FieldType.Equals(ftype)).Aggregate(new FieldSec(), (L2, fid) => {
                    L2.Add(fid);
                    return L2;
                }));

                return L1;
            });

            try
            {
                // Everything above is built without the lock. Only the reference assignment is
                // serialized, which keeps the time writers block readers short.
                s_lock.AcquireWriterLock(s_lock_timeout);

                m_Fields = fids;
                Cached = cached;
                ScriptTypeCache = scripttype_cache;
                FieldTypeCache = fieldtype_cache;
            }
            finally {
                s_lock.ReleaseLock();
            }
        }

        protected FieldSec ReadFieldFromXml(XmlDocument doc) { 
			var fids = new FieldSec();

			foreach (XmlElement field_node in doc.SelectNodes("/FieldSec/Field")) {
				var field = new Field();
				// Copies the Field element's attributes onto the new field's public instance
				// members.
				MappingAttributesToFields<Field>(field_node, field, BindingFlags.Public | BindingFlags.Instance);
				
				foreach (XmlElement names_node in field_node.SelectNodes("Names")) { 
					// The codepage attribute must be an integer code page. If it is missing,
					// GetAttribute returns an empty string and int.Parse throws.
					var names = new Names(Encoding.GetEncoding(int.Parse(names_node.GetAttribute("codepage"))));
					foreach (XmlNode name in names_node.ChildNodes) { 
						names.Add(new CDataName(name.InnerText));
					}

					field.Add(names);
				}

				foreach (XmlElement abbrs_node in field_node.SelectNodes("Abbrs")) {
					var abbrs = new Abbrs();
					foreach (XmlNode abbr in abbrs_node.ChildNodes) { 
						abbrs.Add(new CDataName(abbr.InnerText));
					}

					field.Add(abbrs);
				}

				// A FieldParam is added even when no Param element exists, so every field carries
				// one, possibly with default values.
				var param = new FieldParam();
				var param_node = field_node.SelectSingleNode("Param");
				if (param_node != null && param_node.NodeType == XmlNodeType.Element) { 
					MappingAttributesToFields<FieldParam>((XmlElement)param_node, param, BindingFlags.Public | BindingFlags.Instance);
				}
				field.Add( param);
				fids.Add(field);
			}
			return fids;
		}

		protected FieldSec ReadFieldFromResource(string sResourceName) { 
			// GetManifestResourceStream returns null for an unknown resource name, and the
			// StreamReader constructor then throws.
			using (var infos = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))) { 
				var doc = new XmlDocument();
				doc.LoadXml(infos.ReadToEnd());
            	return this.ReadFieldFromXml(doc);
			}
        }

		protected FieldSec ReadFieldFromXmlFile(string sFilepath) { 
			return this.ReadFieldFromXml(XmlHelper.LoadXmlWithEncoding(sFilepath));
		}

        public static Field FindByNameAndScriptType(string name, ScriptType script_type)
        {
            try
            {
                s_lock.AcquireReaderLock(s_lock_timeout);
                // Surrounding double quotes are stripped, so "\"Close\"" is looked up as Close.
                // Script types excluded during Reload have no entry, so the indexer throws
                // KeyNotFoundException for them.
                return (Global.ScriptTypeCache[script_type]).FindByName(name.Trim(new char[] { '"' }));
            }
            finally {
                s_lock.ReleaseLock();
            }
        }

        public static Field QueryByAbbr(string abbr, ScriptType script_type, params FieldType[] ftype)
        {
            try
            {
                s_lock.AcquireReaderLock(s_lock_timeout);

                FieldSec fields = null;

                // With field types given, only those groups for this script type are searched.
                // Otherwise the whole script-type cache is searched.
                if (!script_type.Is(ScriptType.None) && ftype.Any())
                {
                    fields = new FieldSec();
                    foreach (var type in ftype)
                    {
                        // Each pass unions the running set with one more group into a new
                        // FieldSec. For types A and B the result is the A group followed by the
                        // members of the B group not already present.
                        fields = new FieldSec(fields.Union(Global.Cached[script_type][type]).Cast<Field>());
                    }
                }
                else {
                    fields = Global.ScriptTypeCache[script_type];
                }

                // Matching is case-insensitive: both sides are lowercased, so "\"VOL\"" matches an
                // abbreviation "vol". The first field in cache order wins.
                abbr = abbr.Trim(new char[] { '"' }).ToLower();

                Field f = null;

                foreach (Field fnode in fields.GetChilds<Field>())
                {
                    var abbrs = fnode.GetAbbrs();

                    if (abbrs != null)
                    {
                        if (abbrs.GetNames().Any(name => name.ToLower() == abbr))
                        {
                            f = fnode;
                            break;
                        }
                    }
                }

                return f;
            }
            finally {
                s_lock.ReleaseReaderLock(); // IsSupportedByAbbrAndScriptType calls this under its own reader lock
            }
        }

        public static int IsSupportedByAbbrAndScriptType(string abbr, ScriptType script_type)
        {
            try {
                s_lock.AcquireReaderLock(s_lock_timeout);

                // This nested call takes a second reader lock on the same thread. It releases only
                // that one, so this method's own lock stays held.
                if (FieldIDParser.QueryByAbbr(abbr, script_type) != null)
                {
                    return 1;
                }

                // Unlike QueryByAbbr, this check uses the raw abbr, without trimming quotes or
                // lowercasing, and compares it through Abbrs.Contains.
                var nAbbr = new CDataName(abbr);

                // Result codes: 1 means the abbr exists for the requested script type, 0 means it
                // exists only under some other script type, and -1 means it was not found
                // anywhere.
                foreach (ScriptType stype in Enum.GetValues(typeof(ScriptType)).Cast<ScriptType>().Where(st => !st.Is(ScriptType.None)))
                {
                    if (stype != script_type)
                    {
                        foreach (BrideVo.Xml.XmlHelper.XmlSerializable field in Global.ScriptTypeCache[stype])
                        {
                            foreach (BrideVo.Xml.XmlHelper.XmlSerializable field_param in (Field)field)
                            {
                                if (field_param is Abbrs)
                                {
                                    if (((Abbrs)field_param).Contains(nAbbr))
                                    {
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }

                return -1;
            }
            finally {
                s_lock.ReleaseLock();
            }
        }

        public static FieldSec GetFields(ScriptType script_type)
        {
            try {
                s_lock.AcquireReaderLock(s_lock_timeout);
                // Returns the cached instance itself. A later Reload swaps in a new one instead of
                // changing this one, so callers keep a consistent but possibly outdated set.
                return Global.ScriptTypeCache[script_type];
            }
            finally {
                s_lock.ReleaseLock();
            }
        }

        public static FieldSec GetFields(FieldType field_type)
        {
            try {
                s_lock.AcquireReaderLock(s_lock_timeout);
                return Global.FieldTypeCache[field_type];
            }
            finally {
                s_lock.ReleaseLock();
            }
        }

        public static FieldSec Fields {
            get {
                try {
                    s_lock.AcquireReaderLock(s_lock_timeout);
                    // Returns every parsed field, including those whose field type is left out of
                    // the indexes.
                    return Global.m_Fields;
                }
                finally {
                    s_lock.ReleaseLock();
                }
            }
        }

        public static Field QueryByName(string fname, ScriptType stype = ScriptType.None, params FieldType[] ftype)
        {
            try
            {
                s_lock.AcquireReaderLock(s_lock_timeout);

                fname = fname.Trim(new char[] { '"' });

                FieldSec fields = null;

                // With no script type given, the per-field-type index is used, otherwise the
                // nested one. With no field types given, the search covers either every field or
                // the whole script-type cache.
                if (ftype.Any())
                {
                    fields = new FieldSec();
                    foreach (var type in ftype)
                    {
                        fields = new FieldSec(fields.Union(stype.Is(ScriptType.None) ? Global.FieldTypeCache[type] : Global.Cached[stype][type]).Cast<Field>());
                    }
                }
                else
                {
                    fields = stype.Is(ScriptType.None) ? Global.m_Fields : Global.ScriptTypeCache[stype];
                }

                // This is a case-sensitive substring match, not equality: after trimming,
                // "\"Vol\"" finds the first field having any name that contains Vol, such as
                // Volume.
                return fields.GetChilds<Field>()
                             .FirstOrDefault(fid => fid.GetNames().Any(name => name.Contains(fname)));
            }
            finally {
                s_lock.ReleaseLock();
            }
        }
    }
}
