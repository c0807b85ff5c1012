/*
 * Loads two code templates, one for generated .cpp files and one for .h files, from XML resources
 * embedded in this assembly, and exposes their text through CodeCPP and CodeH. Init must run
 * before either property is read; until then, or if a resource lacks its Configuration/Code node,
 * the text stays "" and the translators' Compose methods return "".
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

using XQScriptParser;

namespace XQScriptTranslator
{
    public class CodeTemplate
    {
        /// <summary>
        /// Body text of the .cpp template; translators pass it to string.Format as the pattern, so
        /// any literal braces in it must be doubled.
        /// </summary>
        private string m_sTemplateCPP;
        private string m_sTemplateH;

        public CodeTemplate()
        {
            m_sTemplateCPP = "";
            m_sTemplateH = "";
        }

        public void Init()
        {
            try
            {
                Assembly __assembly = Assembly.GetExecutingAssembly();
                string xmlContent;
                string __filename = "XQScriptTranslator.Config.CodeTemplate.cpp.xml";
                using (StreamReader _reader = new StreamReader(
                    __assembly.GetManifestResourceStream(__filename)))
                {
                    xmlContent = _reader.ReadToEnd();
                }

                XmlDocument __doc = new XmlDocument();
                __doc.LoadXml(xmlContent);
                // A missing Code node returns early; for the .cpp resource this also skips loading
                // the header, so both templates stay "".
                XmlNode __node = __doc.SelectSingleNode("Configuration/Code");
                if (__node == null)
                    return;

                // If Code exists but Body does not, reading InnerText on null throws and ends up
                // in the catch below.
                XmlNode __node1 = __doc.SelectSingleNode("Configuration/Code/Body");
                m_sTemplateCPP = __node1.InnerText;

                __filename = "XQScriptTranslator.Config.CodeTemplate.h.xml";
                using (StreamReader _reader = new StreamReader(
                    __assembly.GetManifestResourceStream(__filename)))
                {
                    xmlContent = _reader.ReadToEnd();
                }

                __doc = new XmlDocument();
                __doc.LoadXml(xmlContent);
                __node = __doc.SelectSingleNode("Configuration/Code");
                if (__node == null)
                    return;

                __node1 = __doc.SelectSingleNode("Configuration/Code/Body");
                m_sTemplateH = __node1.InnerText;
            }
            catch (Exception e)
            {
                // Any failure, including a missing resource stream, is rethrown as a plain
                // Exception that carries only the original message.
                throw new Exception(string.Format("Init CodeTemplate xml error:{0}", e.Message));
            }
        }

        public string CodeCPP
        {
            get
            {
                return m_sTemplateCPP;
            }
        }

        public string CodeH
        {
            get
            {
                return m_sTemplateH;
            }
        }
    }
}
