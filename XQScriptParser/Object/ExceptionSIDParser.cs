/*
 * Loads name-to-attribute pairs from an embedded XML resource into one global dictionary,
 * upper-casing every attribute. It answers whether a string is a known name or attribute, and
 * which attribute a string maps to.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

namespace XQScriptParser.Object
{
    internal class ExceptionSIDParser
    {
        public ExceptionSIDParser()
        {
            m_dictExceptionSID = new Dictionary<string, string>();
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string strResult;
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream(@"XQScriptParser.Config.ExceptionSID.xml"), Encoding.Default))
                {
                    strResult = sr.ReadToEnd();
                }
                //---------------------------
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResult);
                XmlElement root = xmlDoc.SelectSingleNode("/ExceptionSIDSec") as XmlElement;
                XmlNodeList nodeList = root.SelectNodes("ExceptionSID");
                foreach (XmlElement xeData in nodeList)
                {
                    string n = xeData.GetAttribute("name");
                    string v = xeData.GetAttribute("attr").ToUpper();
                    // Only the first entry for a name is kept; later duplicates are ignored
                    // instead of throwing.
                    if (!m_dictExceptionSID.ContainsKey(n))
                    {
                        m_dictExceptionSID.Add(n, v);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Parse ExceptionSID.xml with exception", ex);
            }

        }
        public bool IsDefined(string s)
        {
            // Name lookup is case-sensitive. Attribute lookup ignores case, because stored
            // attributes and the probe are both upper-cased.
            if (m_dictExceptionSID.ContainsKey(s) || m_dictExceptionSID.ContainsValue(s.ToUpper()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A string that already matches an attribute is returned upper-cased. Otherwise the
        /// upper-cased string is looked up as a name, and a miss or an empty value gives an empty
        /// string. Example: if a stored attribute is ABC, passing abc returns ABC.
        /// </summary>
        public string GetAttr(string s)
        {
            if (m_dictExceptionSID.ContainsValue(s.ToUpper()))
            {
                return s.ToUpper();
            }
            m_dictExceptionSID.TryGetValue(s.ToUpper(), out s);
            if (!string.IsNullOrEmpty(s)) { return s; }
            return "";
        }

        public static ExceptionSIDParser Global = new ExceptionSIDParser();

        private Dictionary<string, string> m_dictExceptionSID;
    }
}
