/*
 * Reads the exchange codes from an embedded XML resource into one global instance. It checks
 * whether a symbol ID ends in one of those codes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

namespace XQScriptParser.Object
{
    public class ExchangeParser
    {
        public ExchangeParser()
        {
            m_listExchangeType = new List<string>();
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string strResult;
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream(@"XQScriptParser.Config.Exchange.xml"), Encoding.Default))
                {
                    strResult = sr.ReadToEnd();
                }
                //---------------------------
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResult);
                XmlElement root = xmlDoc.SelectSingleNode("/Exchange") as XmlElement;
                foreach (XmlElement xeData in root.SelectNodes("Type"))
                {
                    string nCode = xeData.GetAttribute("Code");
                    // Duplicate codes are dropped using a case-sensitive comparison.
                    if (!m_listExchangeType.Contains(nCode))
                    {
                        m_listExchangeType.Add(nCode);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Parse Exchange.xml with exception", ex);
            }            
        }

        /// <summary>
        /// Only the text after the last dot is compared, case-insensitively, with each code, and an
        /// ID without a dot is rejected. Example: for ABC.XY the suffix XY is checked, and for
        /// A.B.XY only XY is checked too. A null ID throws.
        /// </summary>
        public static bool IsLegalSymbolID(string strSymbolID)
        {
            int nIndex = strSymbolID.LastIndexOf(".");
            if (nIndex < 0)
            {
                return false;
            }
            return ExchangeParser.Global.m_listExchangeType.Any(x => string.Compare(strSymbolID.Substring(nIndex + 1), x, true) == 0);
        }

        private List<string> m_listExchangeType;
        /// <summary>
        /// Built on first use of the type. A missing or malformed resource makes that
        /// initialization throw.
        /// </summary>
        public static ExchangeParser Global = new ExchangeParser();
    
    }
}
