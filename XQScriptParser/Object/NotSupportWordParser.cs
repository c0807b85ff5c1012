/*
 * Loads two lists from the embedded NotSupport.xml, whole words and name prefixes, and checks
 * names against them ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using System.IO;

namespace XQScriptParser.Object
{
    public class NotSupportWordParser
    {
        private List<String> m_listNotSupportWord = new List<string>();
        private List<String> m_listNotSupportWordBegin = new List<string>();


        /// <summary>
        /// Shared instance created on first use of the type; a load failure surfaces as a
        /// TypeInitializationException.
        /// </summary>
        public static NotSupportWordParser Global = new NotSupportWordParser();

        public NotSupportWordParser()
        {
            try
            {
                XmlDocument docNotSupportWordParser = new XmlDocument();
                String strSource;
                Assembly asm = Assembly.GetExecutingAssembly();

                // Decoded with Encoding.Default before parsing, so the resource must be stored in
                // that encoding.
                using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("XQScriptParser.Config.NotSupport.xml"), Encoding.Default))
                {
                    strSource = sr.ReadToEnd();
                }
                docNotSupportWordParser.LoadXml(strSource);

                XmlNodeList listNotSupportWord = docNotSupportWordParser.SelectNodes("/NotSupportWordSec/NotSupportWord");
                XmlNodeList listNotSupportWordBegin = docNotSupportWordParser.SelectNodes("/NotSupportWordSec/NotSupportWordBegin");

                foreach (XmlElement p in listNotSupportWord)
                {
                    m_listNotSupportWord.Add(p.GetAttribute("name"));
                }

                foreach (XmlElement p in listNotSupportWordBegin)
                {
                    m_listNotSupportWordBegin.Add(p.GetAttribute("name"));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        // 判斷字詞是否有被定義過，有定義為true，無為false
        public bool IsDefined(String strName)
        {
            // Whole-word match after lowercasing both sides; a longer word that merely contains a
            // listed word does not count.
            if (m_listNotSupportWord.Find(delegate(String str) { return str.ToLower().Equals(strName.ToLower()); }) != null)
            {
                return true;
            }

            return false;
        }

        public bool IsBeginWithReserve(String strName, ref String refStrStart)
		{
            String strStart = "";
            // Find stops at the first prefix that matches, so strStart holds that prefix when the
            // result is non-null. Prefixes are tried in document order: with "ab" listed before
            // "abc", the name "abcd" reports "ab". refStrStart is left unchanged when the result
            // is false.
            if(m_listNotSupportWordBegin.Find(delegate(String str) { strStart = str; return strName.ToLower().StartsWith(str.ToLower()); }) != null)
            {
                refStrStart = strStart;
                return true;
            }
            return false;
        }
    }
}
