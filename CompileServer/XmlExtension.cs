/*
 * Extension methods that render XmlHelper serializable objects either as an XML document with a
 * declaration or as a Json.NET tree. The JSON form walks an object and its children recursively,
 * names each node after its runtime type, and turns the public properties declared on that type
 * into string values.
 */
using System.Collections.Generic;
using BrideVo.Xml;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace CompileServer
{
    static class XmlHelperExt
    {
        public static XmlDocument SerializeToXML(this XmlHelper.XmlSerializable obj, string lang = null)
        {
            System.Xml.XmlDocument xmlResult = XmlHelper.Serialize(obj);
            XmlHelper.CreateXMLDecl(ref xmlResult, lang);
            return xmlResult;
        }

        public static JObject SerializeToJSON(this XmlHelper.XmlSerializable obj)
        {
            if (obj == null)
                return null;

            JObject newRoot = new JObject();
            SerializeToJSONInner(obj, newRoot);

            return newRoot;
        }

        /// <summary>
        /// Returns the property it built, though the callers here ignore it. A null child is
        /// skipped without adding anything to target.
        /// </summary>
        private static JToken SerializeToJSONInner(XmlHelper.XmlSerializable obj, JObject target)
        {
            if (obj == null)
                return null;

            JObject newObj = new JObject();
            MappingFieldToJProperty(obj, newObj);
            JProperty newProp = new JProperty(obj.GetType().Name, newObj);

            if (obj.Count > 0) //嵌套資料要先append好 再放進target
            {
                foreach (XmlHelper.XmlSerializable child in obj)
                {
                    SerializeToJSONInner(child, newObj);
                }
            }
            // Repeated names collapse into an array. The first Item child is added as a property,
            // the second replaces its value with [first, second], and later ones are appended to
            // that array.
            JToken sameName = target[newProp.Name]; //同名的子物件或欄位 放進同一個陣列
            if (sameName == null)
                target.Add(newProp);
            else if (sameName.Type == JTokenType.Array)
                ((JArray)sameName).Add(newObj);
            else
                sameName.Replace(new JArray(sameName, newObj));
            return newProp;
        }

        private static void MappingFieldToJProperty(XmlHelper.XmlSerializable obj, JObject jobj)
        {
            // DeclaredOnly limits this to public instance properties declared on the runtime type
            // itself, so inherited properties are not written.
            IEnumerable<System.Reflection.PropertyInfo> fields = obj.GetType().GetProperties(
                System.Reflection.BindingFlags.DeclaredOnly
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.PropertyInfo field in fields)
            {
                object value = field.GetValue(obj, null);
                // Every value is stored as its ToString text, so numbers and booleans become JSON
                // strings. Values whose text is empty are left out, just like nulls.
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    jobj.Add(new JProperty(field.Name, value.ToString()));
                }
            }
        }
    }
}
