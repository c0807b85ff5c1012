/*
 * Reads string and integer values from Json.NET objects, either by a SelectToken path or by a
 * direct property name. Missing values become an empty string, and the integer readers then turn
 * that into 0 or a caller-given default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CompileServer.Util
{
    public class JsonUtil
     {
        public static JArray GetNodeList(JObject doc, string strPattern)
        {
            // The token is cast to JArray, so a path that selects a non-array token throws
            // InvalidCastException, and a path that selects nothing gives null.
            return (JArray)doc.SelectToken(strPattern);
        }

        public static string GetNodeValue_String(JObject doc, string strPattern)
        {
            // A missing token reads as an empty string rather than null; the Int helpers rely on
            // this to detect an absent value.
            return (string)doc.SelectToken(strPattern) ?? "";
        }

        public static int GetNodeValue_Int(JObject doc, string strPattern)
        {
            
            string strValue = GetNodeValue_String(doc, strPattern);
            if (strValue == "")
            {
                return 0;
            }
            else
            {
                // Non-numeric text such as "abc" makes int.Parse throw here; only the overload
                // that takes a default catches it.
                return int.Parse(strValue);
            }
        }
        public static int GetNodeValue_Int(JObject doc, string strPattern, int nDefault)
        {
            string strValue = GetNodeValue_String(doc, strPattern);
            if (strValue == "")
            {
                return nDefault;
            }
            else
            {
                try
                {
                    return int.Parse(strValue);
                }
                catch
                {
                    return nDefault;
                }
            }
        }

        public static string GetAttr_String(JObject node, string strAttr)
        {
            // Looks up a direct property by name instead of evaluating a path; a missing property
            // reads as an empty string.
            string strValue = (string)node[strAttr];
            if (strValue == null)
            {
                return "";
            }
            else
            {
                return strValue;
            }
        }

        public static int GetAttr_Int(JObject node, string strAttr)
        {
            string strValue = GetAttr_String(node, strAttr);
            if (strValue == "")
            {
                return 0;
            }
            else
            {
                return int.Parse(strValue);
            }
        }

        public static int GetAttr_Int(JObject node, string strAttr, int nDefault)
        {
            string strValue = GetAttr_String(node, strAttr);
            if (strValue == "")
            {
                return nDefault;
            }
            else
            {
                try
                {
                    return int.Parse(strValue);
                }
                catch
                {
                    return nDefault;
                }
            }
        }
    }
}
