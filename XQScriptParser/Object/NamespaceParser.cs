/*
 * Loads namespace names from an embedded XML resource into one global list and answers whether a
 * name is among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

namespace XQScriptParser.Object
{
    internal class NamespaceParser
    {
        public NamespaceParser()
        {
            m_listNamespace = new List<string>();
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string strResult;
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream(@"XQScriptParser.Config.Namespace.xml"), Encoding.Default))
                {
                    strResult = sr.ReadToEnd();
                }
                //---------------------------
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResult);
                XmlElement root = xmlDoc.SelectSingleNode("/NamespaceSec") as XmlElement;
                foreach (XmlElement xeData in root.SelectNodes("Namespace"))
                {
                    string nName = xeData.GetAttribute("name");
                    // Duplicates are skipped using an exact, case-sensitive match, so two names
                    // that differ only in case are both stored.
                    if (!m_listNamespace.Contains(nName))
                    {
                        m_listNamespace.Add(nName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Parse Namespace.xml with exception", ex);
            }            
        }
        /// <summary>
        /// Matching here ignores case with an ordinal comparison, unlike the duplicate check made
        /// while loading.
        /// </summary>
        public bool IsDefined(string strName)
        {
            if (m_listNamespace.Contains(strName, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        private List<string> m_listNamespace;
        /// <summary>
        /// Built on first use of the type. Any read or parse error is rethrown wrapped, so that
        /// initialization fails.
        /// </summary>
        public static NamespaceParser Global = new NamespaceParser();
    }
}
