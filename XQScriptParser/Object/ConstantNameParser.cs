/*
 * Builds one global, case-insensitive table of named constants from an embedded XML resource. A
 * name resolves either to its stored string value or to an object. That object is an enum member
 * matched by name, or a new instance of the named type loaded from the named assembly.
 */
using System;
using System.IO;
using GoldParser;
using System.Reflection;
using System.Xml;
using static BrideVo.Util.Utils;
using System.Xml.Serialization;
using XQScriptParser.Node;
using static BrideVo.Xml.XmlHelper;
using BrideVo.Xml;
using BrideVo.Common;


namespace XQScriptParser.Object
{
    internal class ConstantNameParser : DictionaryTemp<string, ConstantName.constant>
    {
        public ConstantNameParser()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string strResult;
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream(@"XQScriptParser.Config.Constant.xml")))
                {
                    strResult = sr.ReadToEnd();
                }
                //---------------------------
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResult);
                XmlNodeList root = xmlDoc.SelectNodes("/ConstantSec/constant");
                // Each constant element is deserialized whole. A repeated name makes Add throw,
                // and the catch wraps that error, so the static Global field cannot be
                // initialized.
                foreach (XmlElement xeData in root)
                {
                    ConstantName.constant item = XmlHelper.Deserialize<ConstantName.constant>(xeData);
                    Add(item.name, item);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Parse Constant.xml with exception", ex);
            }
        }
        public static string ParseToValue(string strToken)
        {

            // Returns null for an unknown name, so callers can tell a missing constant from a
            // defined one.
            if (!Global.ContainsKey(strToken))
            {
                return null;
            }
            else
            {
                return Global[strToken].value;
            }

        }

        /// <summary>
        /// An unknown name yields default(T), and so does a type the assembly does not contain. An
        /// enum with no member whose name equals enum_value exactly, with case counting, also
        /// yields default(T). Any non-enum type is created through its parameterless constructor.
        /// </summary>
        public static T ParseToObject<T>(string strToken)
        {
            if (!Global.ContainsKey(strToken))
            {
                return default(T);
            }
            else
            {
                Type type = System.Reflection.Assembly.Load(Global[strToken].assembly).GetType(Global[strToken].type);
                if (null == type)
                {
                    return default(T);
                }
                if (type.IsEnum)
                {
                    foreach (object o in Enum.GetValues(type))
                    {
                        if (o.ToString().Equals(Global[strToken].enum_value))
                        {
                            return (T)o;
                        }
                    }
                    return default(T);
                }
                return (T)Activator.CreateInstance(type);
            }
        }
        public static bool IsDefined(string strFuncName)
        {
            return Global.ContainsKey(strFuncName);
        }


        protected static ConstantNameParser Global = new ConstantNameParser();

    }

}
