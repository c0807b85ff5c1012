// Stand-in for DJLibrary.Utility.ConfigUtil and its XmlDocument extension (the maker's unpublished library), written from their callers:
// values come from the appSettings of the running program's config file.
using System.Configuration;
using System.Xml;

namespace DJLibrary.Utility
{
    public static class ConfigUtil
    {
        public static string GetValue(string sKey, string sDefault = "")
        {
            return ConfigurationManager.AppSettings[sKey] ?? sDefault;
        }

        public static int GetIntValue(string sKey, int nDefault)
        {
            int nValue;
            return int.TryParse(ConfigurationManager.AppSettings[sKey], out nValue) ? nValue : nDefault;
        }
    }

    public static class XmlExtension
    {
        public static string GetNodeValue_String(this XmlDocument doc, string sXPath)
        {
            return doc.SelectSingleNode(sXPath)?.InnerText ?? string.Empty;
        }
    }
}
