/*
 * Reads keyword names from two embedded XML resources into six string lists at construction: five
 * categories from Keyword.xml and the system function names from SystemFunc.xml. IsDefined then
 * reports whether a word appears in any of them. Global holds one shared instance, built when the
 * type is first used. The properties hand out the lists themselves, so a caller that edits one
 * changes what IsDefined reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using System.IO;

namespace XQScriptParser.Object
{
    /// <summary>
    /// 讀取 Keyword.xml 與 SystemFunc.xml，並提供關鍵字查詢
    /// </summary>
    public class KeywordParser
    {
        /// <summary>
        /// Names are stored exactly as written in the XML, in document order, and duplicates are
        /// kept.
        /// </summary>
        private List<String> m_listControlFlow = new List<string>();
        private List<String> m_listDeclaration = new List<string>();
        private List<String> m_listField = new List<string>();
        private List<String> m_listType = new List<String>();
        private List<String> m_listBIF = new List<String>();
        private List<String> m_listSysFunc = new List<String>();

        public KeywordParser()
        {
            try
            {
                XmlDocument docKeywordParser = new XmlDocument();
                String strSource;
                Assembly asm = Assembly.GetExecutingAssembly();

                // The bytes are decoded with Encoding.Default before LoadXml, so the resource must
                // be stored in that encoding; a missing resource makes construction throw.
                using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("XQScriptParser.Config.Keyword.xml"), Encoding.Default))
                {
                    strSource = sr.ReadToEnd();
                }
                docKeywordParser.LoadXml(strSource);

                // The paths are absolute from a KeyWord root; a category with no elements simply
                // gives an empty list.
                XmlNodeList listControlFlow = docKeywordParser.SelectNodes("/KeyWord/ControlFlow");
                XmlNodeList listDeclaration = docKeywordParser.SelectNodes("/KeyWord/Declaration");
                XmlNodeList listField = docKeywordParser.SelectNodes("/KeyWord/Field");
                XmlNodeList listType = docKeywordParser.SelectNodes("/KeyWord/DeclarationType");
                XmlNodeList listBIF = docKeywordParser.SelectNodes("/KeyWord/BIF");

                foreach (XmlElement p in listControlFlow)
                {
                    m_listControlFlow.Add(p.GetAttribute("name"));
                }

                foreach (XmlElement p in listDeclaration)
                {
                    m_listDeclaration.Add(p.GetAttribute("name"));
                }

                foreach (XmlElement p in listField)
                {
                    m_listField.Add(p.GetAttribute("name"));
                }

                foreach (XmlElement p in listType)
                {
                    m_listType.Add(p.GetAttribute("name"));
                }

                foreach (XmlElement p in listBIF)
                {
                    m_listBIF.Add(p.GetAttribute("name"));
                }

                docKeywordParser = new XmlDocument();

                using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("XQScriptParser.Config.SystemFunc.xml"), Encoding.Default))
                {
                    strSource = sr.ReadToEnd();
                }
                docKeywordParser.LoadXml(strSource);

                // System function names are read from SysFunc elements under a SysFuncSec root.
                XmlNodeList listSysFunc = docKeywordParser.SelectNodes("/SysFuncSec/SysFunc");
                foreach (XmlElement p in listSysFunc)
                {
                    m_listSysFunc.Add(p.GetAttribute("name"));
                }
            }
            catch (Exception e)
            {
                // Any load or parse failure propagates to the caller, and through Global to
                // whoever first touches the type.
                throw e;
            }
        }

        public List<string> ELControlFlow
        {
            get { return m_listControlFlow; }
        }

        public List<string> ELField
        {
            get { return m_listField; }
        }

        public List<string> ELDeclaration
        {
            get { return m_listDeclaration; }
        }

        public List<string> ELDeclarationType
        {
            get { return m_listType; }
        }

        public List<string> ELBif
        {
            get { return m_listBIF; }
        }

        public List<string> ELSysFunc
        {
            get { return m_listSysFunc; }
        }

        // 判斷字詞是否有被定義過，有定義為true，無為false
        public bool IsDefined(String strFuncName)
        {
            // Each list is searched by lowercasing both sides, so matching ignores case. The lists
            // are tried in a fixed order and the first hit returns true; a word found in none of
            // them means every list is scanned in full.
            if (m_listControlFlow.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            if (m_listDeclaration.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            if (m_listField.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            if (m_listType.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            if (m_listBIF.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            if (m_listSysFunc.Find(delegate(String str) { return str.ToLower().Equals(strFuncName.ToLower()); }) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Created by the static initializer; a construction failure then surfaces as a
        /// TypeInitializationException.
        /// </summary>
        public static KeywordParser Global = new KeywordParser();
    }
}
