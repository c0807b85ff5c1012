/*
 * Maps object trees to and from XML, and turns script records into a Scripts/Script XML layout and
 * back again. XmlSerializable nodes are lists of child nodes. Serialize writes each node as an
 * element named after its runtime type, turns its own public members into attributes through
 * MappingFieldsToAttributes, and recurses into the children. Deserialize walks the elements,
 * resolves each element name to a type in the parent's namespace, and fills it through
 * InternalMappingAttributesToFields. The two CustomConversion overloads keep the text forms of
 * enums, bools and dates the same in both directions, and script export nests serialized Arg,
 * Plots and Extra trees as CDATA text that CreateScriptDoc feeds back into Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Text;
using BrideVo.Attributes;
using BrideVo.Common;
using static BrideVo.Data.DbHelper;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Extra;
using BrideVo.Script.Property.Plot;
using BrideVo.Util;
using DJLibrary.Log;
using DJLibrary.Utility;

namespace BrideVo.Xml
{
    /// <summary>
    /// Holds static helpers, constants and nested node and flag types; it keeps no state of its
    /// own, so each method works only on its arguments.
    /// </summary>
    public class XmlHelper
    {
        #region Consts
        /// <summary>
        /// The process's preset code page depends on the language support.And the language support is the result of the installation.
        /// </summary>
        private const int LocaleSystemDefault = 0x0800;
        /// <summary>
        /// Conversion flag 1 for dwMapFlags
        /// </summary>
        private const int LcmapSimplifiedChinese = 0x02000000;
        /// <summary>
        /// Conversion flag 2 for dwMapFlags
        /// </summary>
        private const int LcmapTraditionalChinese = 0x04000000;
        #endregion

        #region Private Method
        /// <summary>
        /// Windows native text mapping; the destination is passed as a string buffer, and the
        /// mapping flags come from the constants above.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LCMapString", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int LCMapString(int locale, int dwMapFlags, string lpSrcStr, int cchSrc,
            [Out] string lpDestStr, int cchDest);
        #endregion

        /// <summary>
        /// Produces the same text forms used for XML attributes: DateTime through
        /// Utils.DateTimeFormat, enums as their integer value, bools as "1" or "0", and anything
        /// else through ToString. obj must not be null, because its runtime type is read first; for
        /// example true gives "1", and an enum member with value 3 gives "3".
        /// </summary>
        public static string ConvertToString(object obj)
        {
            var type = obj.GetType();
            if (type.Equals(typeof(DateTime)))
                return Convert.ToDateTime(obj).ToString(Utils.DateTimeFormat);
            if (type.IsEnum)
                return ((int)obj).ToString();
            if (type.Equals(typeof(bool)))
                if ((bool)obj) return "1";
                else return "0";
            return obj.ToString();
        }

        /// <summary>
        /// A node of the XML tree that is also the list of its child nodes. Its own public
        /// properties become attributes and its children become nested elements. Equals compares
        /// both, so Find(item) and the object indexer match by content rather than by reference.
        /// </summary>
        public class XmlSerializable : ListTemp<XmlSerializable>, IEquatable<XmlSerializable>
        {
            /// <summary>
            /// When true, Add refuses a child whose exact runtime type is already present, so the
            /// node holds at most one child per type; it is set by the bool constructor or copied
            /// by the copy constructor.
            /// </summary>
            protected bool m_bIsUnitaryChild;

            #region Constructors
            public XmlSerializable()
            {
            }
            /// <summary>
            /// Specialized CopyConstructor
            /// </summary>
            /// <param name="rhs"></param>
            public XmlSerializable(XmlSerializable rhs)
                : base(rhs.m_container)
            {
                // Only the unitary flag is copied here; the children come from the base
                // constructor, which receives rhs's container.
                this.m_bIsUnitaryChild = rhs.m_bIsUnitaryChild;
            }
            public XmlSerializable(bool bIsUnitaryChild)
            {
                m_bIsUnitaryChild = bIsUnitaryChild;
            }
            public XmlSerializable(IEnumerable<XmlSerializable> coll)
                : base(coll)
            {
            }
            #endregion

            #region Add, Set, Remove, Get Relative Nodes
            /// <summary>
            /// Unlike Find and Query, this uses an is-test, so children of types derived from T are
            /// returned too, in list order; an empty list comes back when none match.
            /// </summary>
            public List<T> GetChilds<T>() where T : XmlSerializable
            {
                var list = new List<T>();
                foreach (var item in this)
                    if (item is T)
                        list.Add((T)item);
                return list;
            }
            /// <summary>
            /// Get-or-create: if no child has exactly type T, a new T is built with its
            /// parameterless constructor, added and returned, so repeated calls yield the same
            /// child.
            /// </summary>
            public T Query<T>() where T : XmlSerializable
            {
                return this[typeof(T)] as T;
            }
            /// <summary>
            /// Read-only counterpart of Query: returns null instead of creating a child when no
            /// exact-type match exists.
            /// </summary>
            public T Find<T>() where T : XmlSerializable
            {
                return Find(typeof(T)) as T;
            }
            /// <summary>
            /// Compares exact runtime types, so a child of a derived type does not count as a match
            /// for its base type.
            /// </summary>
            public virtual bool ContainsTypeNode(Type node_type)
            {
                foreach (var item in this)
                    if (item.GetType().Equals(node_type))
                        return true;
                return false;
            }

            [XmlIgnore]
            protected virtual XmlSerializable this[Type node_type]
            {
                get
                {
                    foreach (var item in this)
                        if (item.GetType().Equals(node_type))
                            return item;

                    // No match: a new instance is created and appended. If node_type is not an
                    // XmlSerializable, the cast yields null, Add ignores it, and null is returned.
                    var re = Activator.CreateInstance(node_type) as XmlSerializable;
                    Add(re);
                    return re;

                }
                set
                {
                    // Replaces the first child of exactly node_type in place, keeping its
                    // position; if there is none, the value is appended through Add, which drops
                    // null.
                    for (var i = 0; i < Count; i++)
                    {
                        if (this[i].GetType().Equals(node_type))
                        {
                            this[i] = value;
                            return;
                        }
                    }
                    Add(value);
                }
            }

            /// <summary>
            /// Marked XmlIgnore because Equals and the attribute mapping enumerate public
            /// properties and call GetValue without index arguments, which an indexer cannot
            /// satisfy.
            /// </summary>
            [XmlIgnore]
            public override XmlSerializable this[XmlSerializable obj]
            {
                get
                {
                    // Matching uses Equals, so a different instance with the same type, property
                    // values and children counts as found, and the stored instance is returned.
                    foreach (var item in this)
                        if (item.Equals(obj))
                            return item;

                    // Not found: obj itself is appended, subject to Add's null and unitary rules,
                    // and returned.
                    Add(obj);
                    return obj;
                }
                set
                {
                    // Replaces the first child equal to obj with value. Set passes the same node
                    // for both, which swaps in the new instance without duplicating it.
                    for (var i = 0; i < Count; i++)
                    {
                        if (this[i].Equals(obj))
                        {
                            this[i] = value;
                            return;
                        }
                    }
                    Add(value);
                }
            }
            /// <summary>
            /// Exact-type lookup without creation; Find&lt;T&gt; goes through here.
            /// </summary>
            public virtual XmlSerializable Find(Type node_type)
            {
                foreach (var item in this)
                    if (item.GetType() == node_type)
                        return item;
                return null;
            }
            /// <summary>
            /// Returns the stored child that equals item by content, or null; nothing is added.
            /// </summary>
            public virtual XmlSerializable Find(XmlSerializable item)
            {
                foreach (var node in this)
                    if (node.Equals(item))
                        return node;
                return null;
            }
            public override void Add(XmlSerializable item)
            {
                // Null items are dropped silently rather than stored.
                if (item == null)
                    return;
                // With the unitary flag set, a second child of an exact type that is already
                // present is discarded without error; adding two children of one type keeps only
                // the first.
                if (m_bIsUnitaryChild && ContainsTypeNode(item.GetType()))
                    return;
                base.Add(item);
            }
            /// <summary>
            /// Upsert by content: if a child equal to node exists it is replaced by node, otherwise
            /// node is appended; null is ignored.
            /// </summary>
            public virtual void Set(XmlSerializable node)
            {
                if (node == null)
                    return;
                this[node] = node;
            }
            new public void Remove(Type node_type)
            {
                // Removes only the first child of exactly node_type; the break ends the loop right
                // after the list is modified, so enumeration does not go on over the changed list.
                foreach (var item in this)
                    if (item.GetType().Equals(node_type))
                    {
                        base.Remove(item);
                        break;
                    }
            }
            /// <summary>
            /// Value equality. The runtime types must be identical, then each public, non-ignored
            /// property declared on that concrete type must match, with two nulls counting as
            /// equal. Finally the children must be equal pairwise in the same order. obj must not
            /// be null.
            /// </summary>
            public virtual bool Equals(XmlSerializable obj)
            {
                if (!GetType().Equals(obj.GetType()))
                    return false;

                // DeclaredOnly leaves out members inherited from base classes, such as the list's
                // own public properties, so only the concrete node's data is compared.
                foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(x => x.GetCustomAttributes(typeof(XmlIgnore), false).FirstOrDefault() == null))
                {
                    var oValue_this = property.GetValue(this, null);
                    var oValue_rhs = property.GetValue(obj, null);
                    if (oValue_this != null || oValue_rhs != null)
                    {
                        if (oValue_this == null || oValue_rhs == null)
                            return false;
                        if (!oValue_this.Equals(oValue_rhs))
                            return false;
                    }
                }

                // SequenceEqual compares children one by one with default equality, which for
                // these nodes resolves to this IEquatable Equals. The comparison therefore
                // recurses through the whole subtree, and the same children in a different order
                // make the nodes unequal.
                return this.SequenceEqual(obj);
            }
            #endregion

            #region ToString
            public override string ToString()
            {
                // Serializes this node as the root of a fresh document without a declaration, so
                // the result is the markup of a single element; this is the text that script
                // export wraps in CDATA.
                return Serialize(this).OuterXml;
            }
            #endregion
        }
        /// <summary>
        /// Use class with this attribute as CData node,such as Desc/Code node in script config.
        /// </summary>
        [XmlCDataNode]
        public class XmlSerializableCData : XmlSerializable
        {
            /// <summary>
            /// Because the class carries XmlCDataNode, the three-argument Serialize writes this
            /// value as a bare CDATA section into the parent, with no element of its own.
            /// </summary>
            public String CDATA { get; set; }
            public XmlSerializableCData()
               : base()
            {
            }

            public override string ToString()
            {
                return CDATA;
            }
            public override bool Equals(XmlSerializable obj)
            {
                // Compares the stored text with obj.ToString() ordinally and case-sensitively, so
                // any node whose string form equals this text is equal regardless of its type;
                // CDATA must be set before comparing.
                return CDATA.Equals(obj.ToString(), StringComparison.Ordinal);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Use class with this attribute as PCData node.
        /// </summary>
        [XmlPCDataNode]
        public class XmlSerializablePCData : XmlSerializable
        {
            /// <summary>
            /// Serialize writes this as an escaped text node inside an element named after the
            /// type, and Deserialize reads it back from that element's first child.
            /// </summary>
            public String PCDATA { get; set; }
            public XmlSerializablePCData()
                : base()
            {
            }

            public override string ToString()
            {
                return PCDATA;
            }
            public override bool Equals(XmlSerializable obj)
            {
                // Same as the CDATA variant but case is ignored, so "abc" equals "ABC".
                return PCDATA.Equals(obj.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        #region XmlDocument - Create an empty XmlDocument object with basical node.
        /// <summary>
        /// Create XmlDeclaration.
        /// </summary>
        /// <param name="doc">XmlDocument object which created by LogicArea.</param>
        /// <param name="strLang">Set language if applicable.</param>
        /// <returns>is OK</returns>
        public static bool CreateXMLDecl(ref XmlDocument doc, string strLang = null)
        {
            // Language codes choose the declared encoding: "TW" gives big5 and "CN" gives gb2312,
            // with case ignored. Anything else, including null or empty, falls back to utf-8.
            var strVer = "1.0";
            XmlNode xmldecl = null;
            try
            {
                if (!string.IsNullOrEmpty(strLang))
                {
                    if (strLang.Equals("TW", StringComparison.OrdinalIgnoreCase)) xmldecl = doc.CreateXmlDeclaration(strVer, "big5", null);
                    if (strLang.Equals("CN", StringComparison.OrdinalIgnoreCase)) xmldecl = doc.CreateXmlDeclaration(strVer, "gb2312", null);
                }
                if (xmldecl == null)
                    xmldecl = doc.CreateXmlDeclaration(strVer, "utf-8", null);
                // PrependChild keeps the declaration ahead of any nodes already in the document.
                doc.PrependChild(xmldecl);
            }
            catch (Exception)
            {
                // Any failure is reported only as false, with no exception reaching the caller.
                return false;
            }

            return true;
        }
        /// <summary>
        /// 根据 编码方式 获取 XML 文档
        /// </summary>
        /// <param name="sFilepath"></param>
        /// <returns></returns>
        public static XmlDocument LoadXmlWithEncoding(string sFilepath)
        {
            // Reads the file a second time only when needed. The first read uses the reader's
            // default UTF-8 decoding to parse the declaration; if the declared encoding resolves
            // to a different Encoding object than Encoding.UTF8, the file is read again with that
            // encoding. A file declaring gb2312 is re-read with that code page, while a file with
            // no declaration or encoding attribute keeps the first parse. An unknown encoding name
            // makes Encoding.GetEncoding throw.
            var enc = Encoding.UTF8;
            using (var r = new StreamReader(sFilepath))
            {
                var doc = new XmlDocument();
                doc.LoadXml(r.ReadToEnd());
                var decl = doc.ChildNodes.OfType<XmlDeclaration>().FirstOrDefault();
                var encoding = decl == null || string.IsNullOrEmpty(decl.Encoding) ? enc : Encoding.GetEncoding(decl.Encoding);
                if (encoding == enc)
                    return doc;
                enc = encoding;
            }
            using (var r = new StreamReader(sFilepath, enc))
            {
                var doc = new XmlDocument();
                doc.LoadXml(r.ReadToEnd());
                return doc;
            }
        }
        /// <summary>
        /// Create an empty XmlDocument object with basical node.
        /// </summary>
        /// <param name="sLang"></param>
        /// <returns></returns>
        public static XmlDocument CreateXmlDocument(string sLang = null)
        {
            var xmlDoc = new XmlDocument();
            // The declaration result is ignored, so a failure there yields a document without one.
            CreateXMLDecl(ref xmlDoc, sLang);
            return xmlDoc;
        }
        #endregion

        #region CreateXML
        #region CreateScript
        /// <summary>
        /// CreateScript from xml node.
        /// </summary>
        /// <param name="ScriptNode"></param>
        /// <returns></returns>
        public static BrideVo.Script.ScriptDoc CreateScriptDoc(XmlElement ScriptNode)
        {
            // Type and ReturnType are parsed as integers. GetAttribute returns an empty string for
            // a missing attribute, which int.Parse rejects, so both must be present.
            var script = new ScriptDoc();
            script.Scripttype = int.Parse(ScriptNode.GetAttribute("Type"));
            script.Name = ScriptNode.GetAttribute("Name");
            script.ID = ScriptNode.GetAttribute("ID");
            script.RetType = (ELType)int.Parse(ScriptNode.GetAttribute("ReturnType"));
            // ExecType is not read from the node; every imported script gets Auto, even when an
            // ExecType attribute was written.
            script.ExecType = ELExecType.Auto;

            var folderName = ScriptNode.GetAttribute("Folder");
            // Folder data is filled only when a Folder attribute is present; an absent or empty
            // ParentPath becomes "/".
            if (!string.IsNullOrEmpty(folderName))
            {
                script.Folder.Name = folderName;
                script.Folder.ScriptType = (ScriptType)script.Scripttype;
                var parentPath = ScriptNode.GetAttribute("ParentPath");
                if (!string.IsNullOrEmpty(parentPath))
                {
                    script.Folder.ParentPath = parentPath;
                }
                else
                {
                    script.Folder.ParentPath = "/";
                }
            }
            // CreateTime is taken from SQLite.Now, and UpdateTime copies it when the node carries
            // no UpdateTime attribute.
            script.CreateTime = SQLite.Now;
            if (ScriptNode.GetAttributeNode("UpdateTime") != null)
                script.UpdateTime = Utils.ParseFormatString(ScriptNode.GetAttribute("UpdateTime"));
            else
                script.UpdateTime = script.CreateTime;

            // StatusMask stays unset when the attribute is absent, so CreateScriptDocs can detect
            // that and apply the collection default.
            if (ScriptNode.GetAttributeNode("StatusMask") != null)
                script.StatusMask = ScriptNode.GetAttribute("StatusMask");

            if (ScriptNode.SelectSingleNode("Desc") != null)
                script.Description = ScriptNode.SelectSingleNode("Desc").InnerText;
            if (ScriptNode.SelectSingleNode("Code") != null)
                script.XS = ScriptNode.SelectSingleNode("Code").InnerText;
            // Arg, Plots and Extra hold a serialized node tree as the text of their first child,
            // normally the CDATA section that AppendScriptToXmlNode writes in XSB format, and
            // Deserialize<T>(string) parses that text again. Each of these elements needs a child
            // node, since FirstChild is dereferenced.
            if (ScriptNode.SelectSingleNode("Extra") != null)//Extra is element Of XmlElement
                script.Extra = Deserialize<Extra>(ScriptNode.SelectSingleNode("Extra").FirstChild.Value);
            if (ScriptNode.SelectSingleNode("Plots") != null)
                script.PlotList = Deserialize<Plots>(ScriptNode.SelectSingleNode("Plots").FirstChild.Value);
            if (ScriptNode.SelectSingleNode("Arg") != null)
                script.ParamList = Deserialize<Arg>(ScriptNode.SelectSingleNode("Arg").FirstChild.Value);
            return script;
        }
        /// <summary>
        /// CreateScript from xml content.
        /// </summary>
        /// <param name="sFuncXML"></param>
        /// <returns></returns>
        public static ScriptDocCollection CreateScriptDocs(string sFuncXML)
        {
            var Scripts = new ScriptDocCollection();
            // Null or empty input yields an empty collection rather than an error.
            if (string.IsNullOrEmpty(sFuncXML))
                return Scripts;
            var FuncDoc = new XmlDocument();
            FuncDoc.LoadXml(sFuncXML);
            // The root must be a Scripts element; its AppID and UserID overwrite the values of
            // every script it contains.
            var scriptsNode = FuncDoc.SelectSingleNode("/Scripts") as XmlElement;
            var newAppID = scriptsNode.GetAttribute("AppID");
            var newUserID = scriptsNode.GetAttribute("UserID");
            // StatusMask precedence: the script's own attribute, then the Scripts attribute, then
            // "2". A root with StatusMask="1" and a script without one gives "1"; with neither
            // present, the script gets "2".
            var newStatusMask = "2";
            if (scriptsNode.GetAttributeNode("StatusMask") != null)
                newStatusMask = scriptsNode.GetAttribute("StatusMask");
            var nodes = FuncDoc.SelectNodes("/Scripts/Script");
            foreach (XmlElement ScrNode in nodes)
            {
                var script = CreateScriptDoc(ScrNode);
                script.AppID = newAppID;
                script.UserID = newUserID;
                if (string.IsNullOrEmpty(script.StatusMask))
                    script.StatusMask = newStatusMask;
                Scripts.Add(script);
            }
            return Scripts;
        }
        public static string GetELCode(string sFuncXML)
        {
            var sELCode = string.Empty;
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(sFuncXML);
                // Returns the Code text of the first Script under Scripts; parse errors, and a
                // missing Code element (a null node), reach the caller as exceptions.
                sELCode = xmldoc.SelectSingleNode("/Scripts/Script/Code").InnerText;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sELCode;
        }
        public static ELType GetReturnType(string sFuncXML)
        {
            var returnType = ELType.None;
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(sFuncXML);
                // Looks up /Script/ReturnType through GetNodeValue_String and maps the name
                // through GetRetType, so unrecognised text yields ELType.None.
                returnType = GetRetType(xmldoc.GetNodeValue_String("/Script/ReturnType"));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnType;
        }
        public static string GetAPPID(string sFuncXML)
        {
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(sFuncXML);
                // Returns the AppID attribute of the Scripts root, or an empty string when the
                // attribute is absent.
                return (xmldoc.SelectSingleNode("/Scripts") as XmlElement).GetAttribute("AppID");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static string GetUserID(string sFuncXML)
        {
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(sFuncXML);
                // Returns the UserID attribute of the Scripts root, or an empty string when the
                // attribute is absent.
                return (xmldoc.SelectSingleNode("/Scripts") as XmlElement).GetAttribute("UserID");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Enum Converter
        public static ELType GetRetType(string strRetType)
        {
            var elType = ELType.None;
            // Matching is case-sensitive. "Bool" and "TrueFalse" both map to TrueFalse, and null
            // or any other text keeps None.
            switch (strRetType)
            {
                case "Numeric": elType = ELType.Numeric; break;
                case "Bool": elType = ELType.TrueFalse; break;
                case "TrueFalse": elType = ELType.TrueFalse; break;
                case "String": elType = ELType.String; break;
            }
            return elType;
        }

        public static ELExecType GetExecType(string strExecType)
        {
            var elExecType = ELExecType.Auto;
            // Case-sensitive; anything other than "Simple" or "Series", including null, yields
            // Auto.
            switch (strExecType)
            {
                case "Simple": elExecType = ELExecType.Simple; break;
                case "Series": elExecType = ELExecType.Series; break;
            }
            return elExecType;
        }
        #endregion
        #endregion

        #region CreateXMLDocument
        #region CreateXS
        /// <summary>
        /// Convert a script to PlotPilot format string.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static string CreateXS(ScriptDoc script, string strLang)
        {
            // Single scripts, collections and arrays all lead to the array overload, which builds
            // the document and returns its OuterXml.
            return CreateXS(new[] { script }, strLang);
        }
        /// <summary>
        /// Convert ScriptDocCollection into PlotPilot format string
        /// </summary>
        /// <param name="scripts"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static string CreateXS(ScriptDocCollection scripts, string strLang)
        {
            return CreateXS(scripts.ToArray(), strLang);
        }
        /// <summary>
        /// Convert ScriptDoc array into PlotPilot format string.
        /// </summary>
        /// <param name="scripts"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static string CreateXS(ScriptDoc[] scripts, string strLang)
        {
            return (CreateXSXmlDoc(scripts, strLang).OuterXml);
        }
        /// <summary>
        /// Convert a script into XmlDocument in PlotPilot format.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static XmlDocument CreateXSXmlDoc(ScriptDoc script, string strLang)
        {
            return CreateXSXmlDoc(new[] { script }, strLang);
        }
        /// <summary>
        /// Convert ScriptDocCollection into XmlDocument in PlotPilot format.
        /// </summary>
        /// <param name="scripts"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static XmlDocument CreateXSXmlDoc(ScriptDocCollection scripts, string strLang)
        {
            return CreateXSXmlDoc(scripts.ToArray(), strLang);
        }
        /// <summary>
        /// Convert ScriptDoc array into XmlDocument in PlotPilot format.
        /// </summary>
        /// <param name="scripts"></param>
        /// <param name="strLang"></param>
        /// <returns></returns>
        public static XmlDocument CreateXSXmlDoc(ScriptDoc[] scripts, string strLang)
        {
            // The Scripts element is appended directly to the document, so it becomes the root
            // element after the declaration.
            var doc = CreateXmlDocument(strLang);
            AppendScriptsToXmlNode(new ScriptDocCollection(scripts), doc, doc, strLang);
            return doc;
        }
        /// <summary>
        /// Append the script to the end of target_node.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="target_node"></param>
        /// <param name="doc"></param>
        /// <param name="sLang"></param>
        /// <returns></returns>
        public static XmlElement AppendScriptsToXmlNode(ScriptDoc script,
            XmlNode target_node, XmlDocument doc, string sLang)
        {
            return AppendScriptsToXmlNode(new ScriptDocCollection(script),
                target_node, doc, sLang);
        }
        /// <summary>
        /// Append the scripts to the end of target_node.
        /// </summary>
        /// <param name="scripts"></param>
        /// <param name="target_node"></param>
        /// <param name="doc"></param>
        /// <param name="sLang"></param>
        /// <returns></returns>
        public static XmlElement AppendScriptsToXmlNode(ScriptDocCollection scripts,
            XmlNode target_node, XmlDocument doc, string sLang)
        {
            // Reuses an existing Scripts child of target_node or creates one. AppID, UserID and
            // StatusMask on it come from the first script only, so the collection must not be
            // empty, and sLang must not be null because it is upper-cased. These are the
            // attributes CreateScriptDocs reads back and applies to every script.
            var node = target_node.SelectSingleNode("./Scripts") as XmlElement;
            if (node == null)
                node = target_node.AppendChild(doc.CreateElement("Scripts")) as XmlElement;
            node.SetAttribute("AppID", scripts[0].AppID);
            node.SetAttribute("UserID", scripts[0].UserID);
            node.SetAttribute("Version", "2");
            node.SetAttribute("Lang", sLang.ToUpper());
            node.SetAttribute("StatusMask", scripts[0].StatusMask);
            // Each script is written with the defaults: every attribute except CompileStatus, all
            // five child nodes, and the XSB CDATA format that CreateScriptDoc expects.
            foreach (var script in scripts)
                AppendScriptToXmlNode(script, node, doc, ScriptAttributes.Default,
                    ScriptNodes.Default, ScriptFormat.Default);
            return node;
        }

        /// <summary>
        /// Append elements to target node inside doc
        /// </summary>
        /// <param name="script"></param>
        /// <param name="target_node"></param>
        /// <param name="doc"></param>
        /// <param name="attrs"></param>
        /// <param name="nodes"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static XmlElement AppendScriptToXmlNode(ScriptDoc script,
            XmlNode target_node, XmlDocument doc,
            ScriptAttributes attrs = ScriptAttributes.Default,
            ScriptNodes nodes = ScriptNodes.Default,
            ScriptFormat format = ScriptFormat.Default)
        {
            // Each set bit in attrs adds one attribute, and each set bit in nodes adds one child
            // element; format decides how Arg, Plots and Extra are written.
            var newNode = target_node.AppendChild(doc.CreateElement("Script")) as XmlElement;
            if ((attrs & ScriptAttributes.Type) != 0)
                newNode.SetAttribute("Type", Convert.ToString(script.Scripttype));
            if ((attrs & ScriptAttributes.Name) != 0)
                newNode.SetAttribute("Name", (string.IsNullOrEmpty(script.Name)) ? string.Empty : script.Name);
            if ((attrs & ScriptAttributes.ID) != 0)
                newNode.SetAttribute("ID", (string.IsNullOrEmpty(script.ID)) ? string.Empty : script.ID);
            if ((attrs & ScriptAttributes.ReturnType) != 0)
                newNode.SetAttribute("ReturnType", Convert.ToString((int)script.RetType));
            if ((attrs & ScriptAttributes.ExecType) != 0)
                newNode.SetAttribute("ExecType", Convert.ToString((int)script.ExecType));
            if ((attrs & ScriptAttributes.Folder) != 0)
                newNode.SetAttribute("Folder", script.Folder.FullPath);
            if ((attrs & ScriptAttributes.UpdateTime) != 0)
                newNode.SetAttribute("UpdateTime", script.UpdateTime.DateTimeToFormatString());
            if ((attrs & ScriptAttributes.CompileStatus) != 0)
                newNode.SetAttribute("CompileStatus", ((int)script.CompileStatus).ToString());

            // Description and code are stored as CDATA text rather than as escaped text.
            if ((nodes & ScriptNodes.Desc) != 0)
            {
                var desc = doc.CreateElement("Desc");
                desc.AppendChild(doc.CreateCDataSection(script.Description));
                newNode.AppendChild(desc);
            }

            if ((nodes & ScriptNodes.Code) != 0)
            {
                var code = doc.CreateElement("Code");
                code.AppendChild(doc.CreateCDataSection(script.XS));
                newNode.AppendChild(code);
            }

            if ((nodes & ScriptNodes.Arg) != 0)
            {
                // XSB stores the tree's ToString() output, which is its serialized XML, as CDATA
                // inside an Arg element, while NoCDATA serializes the tree as real child elements.
                // With both bits set, both forms are written; with neither set, nothing is written
                // even though the Arg bit is on.
                if ((format & ScriptFormat.XSB) != 0)
                    newNode.AppendChild(doc.CreateElement("Arg"))
                        .AppendChild(doc.CreateCDataSection(script.ParamList.ToString()));

                if ((format & ScriptFormat.NoCDATA) != 0)
                    Serialize(script.ParamList, newNode, doc);
            }

            // Plots is written for indicator scripts even when nodes lacks the Plots bit;
            // ScriptNodes.List, which holds only Arg and Extra, still yields Plots for an
            // indicator.
            if ((nodes & ScriptNodes.Plots) != 0 ||
                script.Scripttype == (int)ScriptType.Indicator)
            {
                if ((format & ScriptFormat.XSB) != 0)
                    newNode.AppendChild(doc.CreateElement("Plots"))
                        .AppendChild(doc.CreateCDataSection(script.PlotList.ToString()));

                if ((format & ScriptFormat.NoCDATA) != 0)
                    Serialize(script.PlotList, newNode, doc);
            }

            // Extra follows the same XSB and NoCDATA rules as Arg.
            if ((nodes & ScriptNodes.Extra) != 0)
            {
                if ((format & ScriptFormat.XSB) != 0)
                    newNode.AppendChild(doc.CreateElement("Extra"))
                        .AppendChild(doc.CreateCDataSection(script.Extra.ToString()));

                if ((format & ScriptFormat.NoCDATA) != 0)
                    Serialize(script.Extra, newNode, doc);
            }
            return newNode;
        }
        /// <summary>
        /// Script property on some attributes.
        /// </summary>
        public enum ScriptAttributes : uint
        {
            None = 0,
            Type = 1,
            Name = 2,
            ID = 4,
            ReturnType = 8,
            ExecType = 16,
            Folder = 32,
            UpdateTime = 64,
            CompileStatus = 128,
            /// <summary>
            /// 0x7F equals 1+2+4+8+16+32+64, so Default covers every attribute except
            /// CompileStatus.
            /// </summary>
            Default = 0x7F, //7bits
            List = 0x0A7//1,2,4,32,128
        }
        /// <summary>
        /// Script property on some child nodes.
        /// </summary>
        public enum ScriptNodes : uint
        {
            None = 0,
            Desc = 1,
            Code = 2,
            Arg = 4,
            Plots = 8,
            Extra = 16,
            /// <summary>
            /// 0x1F is the sum of all five node bits.
            /// </summary>
            Default = 0x1F,//5bits
            List = 20//4,16
        }
        /// <summary>
        /// Bit flags for how Arg, Plots and Extra are written. Default equals XSB and List equals
        /// NoCDATA, so they are aliases rather than extra bits.
        /// </summary>
        public enum ScriptFormat : uint
        {
            None = 0,
            XSB = 1,
            NoCDATA = 2,
            Default = 1,
            List = 2
        }
        #endregion
        #endregion

        //CustomConversion was implied to two sides.
        private static string CustomConversion(object obj, Type type)
        {
            // Object-to-text half of the pair. Null yields null, which makes the mapping skip the
            // member. The enum test uses the runtime type of the value, so a nullable enum member
            // holding a value is still written as its integer, while the bool and DateTime tests
            // use the declared member type. Other values pass through Convert.ChangeType to the
            // underlying non-nullable type and then ToString; an int? holding 5 becomes "5".
            if (obj == null) return null;
            if (obj.GetType().IsEnum)
                return ((int)obj).ToString();
            if (type == typeof(bool))
                if ((bool)obj) return "1";
                else return "0";
            if (type == typeof(DateTime))
                return Convert.ToDateTime(obj).ToString(Utils.DateTimeFormat);
            return Convert.ChangeType(obj, Nullable.GetUnderlyingType(type) ?? type).ToString();
        }
        /// <summary>
        /// Text-to-object half. Enum.Parse accepts both member names and the integer strings
        /// written above, so "3" restores the member with value 3. For bool, only "0" is false and
        /// any other text, such as "1", is true. Other types go through Convert.ChangeType to the
        /// underlying type of a nullable.
        /// </summary>
        private static object CustomConversion(string value, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(bool))
                return value != "0";
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
        //Field properties need standardisation if MappingFieldsToAttributes method was used.
        private static string FieldNameStandardization(string sOriName)
        {
            // Strips one leading and one trailing underscore only when both are present: "_Name_"
            // becomes "Name", while "_Name" and "Name_" stay unchanged. It is applied to the name
            // after the XmlName override on both the write and read paths, so the two sides agree.
            if (sOriName.First().Equals('_'))
            {
                if (sOriName.Last().Equals('_'))
                {
                    return sOriName.Substring(1, sOriName.Length - 2);
                }
            }
            return sOriName;
        }
        /// <summary>
        ///  Set all public layer fields and properties as attributes into the xml node which specified by parameter 2.
        ///  Parameter3 is is a XmlDocument which contents the parameter2. *it can be null.
        /// </summary>
        /// <typeparam name="T">Any</typeparam>
        /// <param name="TargetNode">XmlNode</param>
        /// <param name="TargetDoc">XmlDocument or null</param>
        /// <returns>TargetNode</returns>
        public static XmlNode MappingFieldsToAttributes<T>(T obj, XmlNode TargetNode, XmlDocument TargetDoc
            , BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) where T : new()
        {
            // Writes every property, then every field, selected by flags, skipping members marked
            // XmlIgnore; the runtime type of obj is inspected, not T. Members whose converted text
            // is null or empty are not written, so an empty string leaves no attribute, while
            // false still appears as "0". Attributes are created through TargetDoc, so it is
            // needed whenever a value is written.
            foreach (var property in obj.GetType()
                .GetProperties(flags)
                .Where(prop => prop.GetCustomAttributes(typeof(XmlIgnore), false).FirstOrDefault() == null))
            {
                var props = CustomConversion(property.GetValue(obj, null), property.PropertyType);

                if (!string.IsNullOrEmpty(props))
                {
                    var xname = property.Name;
                    var xmlname = property.GetCustomAttributes(typeof(XmlName), false).FirstOrDefault() as XmlName;
                    if (xmlname != null)
                    {
                        xname = xmlname.Name;
                    }
                    // XmlName overrides the member name before underscore stripping. Appending an
                    // attribute whose name already exists replaces the earlier one, so a field
                    // that maps to the same name as a property wins.
                    TargetNode.Attributes.Append(TargetDoc.CreateAttribute(FieldNameStandardization(xname))).Value = props;
                }
            }
            foreach (var field in obj.GetType()
               .GetFields(flags)
                .Where(field => field.GetCustomAttributes(typeof(XmlIgnore), false).FirstOrDefault() == null))
            {
                var fields = CustomConversion(field.GetValue(obj), field.FieldType);
                if (!string.IsNullOrEmpty(fields))
                {

                    var xname = field.Name;
                    var xmlname = field.GetCustomAttributes(typeof(XmlName), false).FirstOrDefault() as XmlName;
                    if (xmlname != null)
                    {
                        xname = xmlname.Name;
                    }
                    TargetNode.Attributes.Append(TargetDoc.CreateAttribute(FieldNameStandardization(xname))).Value = fields;
                }
            }
            return TargetNode;
        }
        /// <summary>
        /// Set Fields and Properties by Attributes from parameter 1, Target is the instance of parameter 2's type.
        /// </summary>
        /// <typeparam name="T">Any</typeparam>
        /// <param name="TargetNode"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T MappingAttributesToFields<T>(XmlElement TargetNode, T obj, BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) where T : new()
        {
            // Typed wrapper; the object is filled in place and returned, so the result is the same
            // instance as obj.
            return (T)InternalMappingAttributesToFields(TargetNode, obj, flags);
        }
        /// <summary>
        /// Set Fields and Properties by Attributes from parameter 1, Target is the instance of parameter 2's type.
        /// </summary>
        /// <param name="TargetNode"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object InternalMappingAttributesToFields(XmlElement TargetNode, object obj, BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
        {
            // Uses the same member selection, XmlName override and underscore stripping as
            // MappingFieldsToAttributes, so written names are found again. Only members with a
            // matching attribute are set; others keep their constructor values. The default flags
            // lack DeclaredOnly, so inherited public members are considered here as well.
            foreach (var property in obj.GetType()
               .GetProperties(flags)
                .Where(prop => prop.GetCustomAttributes(typeof(XmlIgnore), false).FirstOrDefault() == null))
            {
                var xname = property.Name;
                var xmlname = property.GetCustomAttributes(typeof(XmlName), false).FirstOrDefault() as XmlName;
                if (xmlname != null)
                {
                    xname = xmlname.Name;
                }
                if (TargetNode.HasAttribute(FieldNameStandardization(xname)))
                    property.SetValue(obj, CustomConversion(TargetNode.GetAttribute(FieldNameStandardization(xname)), property.PropertyType), null);
            }
            foreach (var field in obj.GetType()
               .GetFields(flags)
                .Where(field => field.GetCustomAttributes(typeof(XmlIgnore), false).FirstOrDefault() == null))
            {
                var xname = field.Name;
                var xmlname = field.GetCustomAttributes(typeof(XmlName), false).FirstOrDefault() as XmlName;
                if (xmlname != null)
                {
                    xname = xmlname.Name;
                }
                if (TargetNode.HasAttribute(FieldNameStandardization(xname)))
                    field.SetValue(obj, CustomConversion(TargetNode.GetAttribute(FieldNameStandardization(xname)), field.FieldType));
            }
            return obj;
        }
        #region Main Method!!!!!
        /// <summary>
        /// Serialize a class instance to an xml content by  "XXX.ToString()" or "XXX.OutXML".
        /// </summary>
        /// <param name="obj">XmlSerializable object</param>
        /// <returns>the serialized XmlDocument(contents have OuterXml, InnerXml and InnerText 3 levels)</returns>
        public static XmlDocument Serialize(XmlSerializable obj)
        {
            // Top-level entry: builds a new document whose root element is named after the runtime
            // type's short name. Unlike the three-argument overload, the root is kept even with no
            // attributes or children, and the CDATA marker is not checked here.
            if (obj == null)
                return null;

            var result = new XmlDocument();
            var root = result.AppendChild(result.CreateElement(obj.GetType().Name)) as XmlElement;

            // DeclaredOnly limits the attributes to members declared on the concrete node type,
            // which keeps inherited list members such as Count out of the XML.
            MappingFieldsToAttributes<XmlSerializable>(
                obj, root, result, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

            if (obj.Count > 0)
                foreach (var item in obj)
                    Serialize(item, root, result);

            return result;
        }
        /// <summary>
        /// Add an xml node to target node, recursively for child nodes.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="target"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static XmlElement Serialize(XmlSerializable obj, XmlElement target, XmlDocument doc)
        {
            // Appends obj under target and recurses into its children. The returned element is
            // null when the node was written as a bare CDATA section or dropped as empty.
            if (obj == null)
                return null;

            // The XmlCDataNode check passes false for inherit, so only a class that carries the
            // attribute itself, such as XmlSerializableCData, becomes a bare CDATA section;
            // casting that section to XmlElement yields null.
            XmlElement current = null;
            //XmlCDataNode Attribute:
            if (obj.GetType().GetCustomAttributes(typeof(XmlCDataNode), false).FirstOrDefault() != null)
                //take obj.ToString as content and insert into parent with CDATA-node
                return target.AppendChild(doc.CreateCDataSection(obj.ToString())) as XmlElement;

            // Any other node gets an element named after its runtime type. A subclass of
            // XmlSerializableCData without its own XmlCDataNode comes here, and the next check
            // puts its CDATA inside the element; DeclaredOnly keeps the inherited CDATA property
            // from also appearing as an attribute.
            current = target.AppendChild(doc.CreateElement(obj.GetType().Name)) as XmlElement;

            //SpecialChildren ,not Fields nor Properties:
            if (obj is XmlSerializableCData)
                current.AppendChild(doc.CreateCDataSection((obj as XmlSerializableCData).CDATA));
            else if (obj is XmlSerializablePCData)
                current.AppendChild(doc.CreateTextNode((obj as XmlSerializablePCData).PCDATA));

            //public member to attributes only,Don't inherit base attributes!!!!
            MappingFieldsToAttributes<XmlSerializable>(obj, current, doc,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

            if (obj.Count > 0)
                foreach (var item in obj)
                    Serialize(item, current, doc);

            // Elements with neither children nor attributes are removed again, so a node whose
            // values are all null or empty and that has no children leaves no trace, and reading
            // the XML back yields no child for it.
            if (current.ChildNodes.Count <= 0 && current.Attributes.Count <= 0)
            {
                target.RemoveChild(current);
                return null;
            }
            return current;
        }
        /// <summary>
        /// Deserialize from an xml content to a class object by xml and T comparing.
        /// The instance will be initialized by default constructors first.
        /// </summary>
        /// <typeparam name="T">Return class</typeparam>
        /// <param name="sXml"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string sXml) where T : XmlSerializable, new()
        {
            // Null or empty text gives a fresh T from its default constructor instead of failing.
            if (string.IsNullOrEmpty(sXml))
                return new T();
            // Trimming is needed because LoadXml rejects an XML declaration that has whitespace
            // before it.
            sXml = sXml.Trim();
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(sXml);
            }
            catch (Exception ex)
            {
                // Parse failures are logged together with the text that failed and rethrown
                // unchanged.
                var nvc = new NameValueCollection();
                nvc.Add("Xml", sXml);
                Logger.LogException(ex, nvc);
                throw;
            }
            XmlElement root = null;
            // The first element child is the root, so a declaration, comments or processing
            // instructions before it are skipped. Its name is not checked against T, since the
            // type comes from the generic argument.
            foreach (var item in doc.ChildNodes)
                if (item is XmlElement)
                {
                    root = item as XmlElement;
                    break;
                }
            return Deserialize<T>(root);
        }
        /// <summary>
        /// Deserialize from xml node to class object. 
        /// The instance of T will be initialized by default constructors first.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="node">XmlElement</param>
        /// <returns></returns>
        public static T Deserialize<T>(XmlElement node) where T : XmlSerializable
        {
            // Creates the top-level instance of T with its parameterless constructor and copies
            // the root's attributes onto it, then fills the child elements recursively. Failures
            // are logged with the node's markup and rethrown.
            var type = typeof(T);
            XmlSerializable parent = null;
            try
            {
                parent = Activator.CreateInstance(type) as XmlSerializable;
                InternalMappingAttributesToFields(node, parent);
            }
            catch (Exception e)
            {
                var nvc = new NameValueCollection();
                nvc.Add("node", node.OuterXml);
                Logger.LogException(e, nvc);
                throw;
            }
            return (T)(Deserialize(ref parent, type, node));
        }
        /// <summary>
        /// Recursively solve xml nodes.
        /// </summary>
        /// <param name="parent">When invoke first time, its Instance which initialized by default constructor.</param>
        /// <param name="parent_type">Always typeof(parent).</param>
        /// <param name="parent_node">An xml node to deserialize into parent instance.</param>
        /// <returns></returns>
        protected static XmlSerializable Deserialize(ref XmlSerializable parent, Type parent_type, XmlElement parent_node)
        {
            // CDATA and PCDATA nodes take their text from the element's first child, so such an
            // element must not be empty.
            if (parent is XmlSerializableCData)
                (parent as XmlSerializableCData).CDATA = parent_node.FirstChild.Value;
            else if (parent is XmlSerializablePCData)
                (parent as XmlSerializablePCData).PCDATA = parent_node.FirstChild.Value;

            // Non-element children, such as text or CDATA sections, fail the cast check and are
            // skipped, so only elements become child objects.
            foreach (var childNode in parent_node.ChildNodes)
            {
                var node = childNode as XmlElement;
                if (node != null)
                {
                    // A child's type is found by element name inside the parent's assembly and
                    // namespace: for a parent type in namespace N, an element named Item resolves
                    // to N.Item. Names with no such type are ignored silently.
                    var child_node_type = parent_type.Assembly.GetType(
                        String.Format("{0}.{1}", parent_type.Namespace, node.Name));

                    if (child_node_type == null)//property is not found
                        continue;

                    XmlSerializable child = null;
                    try
                    {
                        // A resolved type that is not an XmlSerializable yields null here, so the
                        // attribute mapping fails; the error is logged with the element markup and
                        // rethrown.
                        child = Activator.CreateInstance(child_node_type) as XmlSerializable;
                        InternalMappingAttributesToFields(node, child);

                    }
                    catch (Exception e)
                    {
                        var nvc = new NameValueCollection();
                        nvc.Add("node", node.OuterXml);
                        Logger.LogException(e, nvc);
                        throw;
                    }

                    // Children are built depth first and added in document order. Add still
                    // applies the parent's null and unitary rules, so a second child of the same
                    // type may be dropped.
                    parent.Add(Deserialize(ref child, child_node_type, node));
                }
            }
            return parent;
        }
        #endregion



        /// <summary>
        /// Maps the text to simplified Chinese through LCMapString with the system default locale.
        /// A string of spaces as long as the source is passed as the destination, with that length
        /// as its capacity, and the same string is returned. argSource must not be null.
        /// </summary>
        public static string ToSimplified(string argSource)
        {
            var str = new string(' ', argSource.Length);

            LCMapString(LocaleSystemDefault, LcmapSimplifiedChinese, argSource, argSource.Length, str, argSource.Length);

            return str;
        }
        /// <summary>
        /// Mirror of ToSimplified that uses the traditional Chinese mapping flag.
        /// </summary>
        public static string ToTraditional(string argSource)
        {
            var str = new string(' ', argSource.Length);

            LCMapString(LocaleSystemDefault, LcmapTraditionalChinese, argSource, argSource.Length, str, argSource.Length);

            return str;
        }
    }
}
