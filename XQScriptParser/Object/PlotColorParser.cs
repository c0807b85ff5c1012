/*
 * Loads named plot colors from an embedded XML resource into one global, case-insensitive map,
 * parsing each value as hexadecimal. Colors are then looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

namespace XQScriptParser.Object
{
    internal class PlotColorParser
    {
        public PlotColorParser()
        {
            m_mapPlotColor = new Dictionary<string, uint>(StringComparer.CurrentCultureIgnoreCase);
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string strResult;
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream(@"XQScriptParser.Config.PlotColor.xml"), Encoding.Default))
                {
                    strResult = sr.ReadToEnd();
                }
                //---------------------------
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strResult);
                XmlElement root = xmlDoc.SelectSingleNode("/PlotColorSec") as XmlElement;
                XmlNodeList nodeList = root.SelectNodes("PlotColor");
                foreach (XmlElement xeData in nodeList)
                {
                    string n = xeData.GetAttribute("name");
                    // The value must be plain hex digits that fit in 32 bits. A 0x prefix or a
                    // value that is too large fails the parse, and the whole load throws. Example:
                    // FF0000 becomes 16711680.
                    uint v = uint.Parse(xeData.GetAttribute("value"), System.Globalization.NumberStyles.HexNumber);
                    // The first entry for a name wins; later entries with the same name are
                    // ignored.
                    if (!m_mapPlotColor.ContainsKey(n))
                    {
                        m_mapPlotColor.Add(n, v);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Parse PlotColor.xml with exception", ex);
            }
        }

        /// <summary>
        /// An unknown name returns 0, which cannot be told apart from a color stored as 0.
        /// </summary>
        public uint GetColor(string strToken)
        {
            if (m_mapPlotColor.ContainsKey(strToken))
            {
                return m_mapPlotColor[strToken];
            }
            else
            {
                return 0;
            }
        }

        public static PlotColorParser Global = new PlotColorParser();

        private Dictionary<string, uint> m_mapPlotColor;       
    }
}
