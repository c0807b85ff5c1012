using System.Collections.Generic;
using BrideVo.Xml;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace CompileServer
{
    class XmlHelperExt
    {
        public static XmlDocument SerializeToXML(XmlHelper.XmlSerializable obj, string lang = null)
        {
            System.Xml.XmlDocument xmlResult = XmlHelper.Serialize(obj);
            XmlHelper.CreateXMLDecl(ref xmlResult, lang);
            return xmlResult;
        }

        public static JObject SerializeToJSON(XmlHelper.XmlSerializable obj)
        {
            if (obj == null)
                return null;

            JObject newRoot = new JObject();
            SerializeToJSONInner(obj, newRoot);

            return newRoot;
        }

        protected static JToken SerializeToJSONInner(XmlHelper.XmlSerializable obj, JObject target)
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
            target.Add(newProp);
            return newProp;
        }

        protected static void MappingFieldToJProperty(XmlHelper.XmlSerializable obj, JObject jobj)
        {
            IEnumerable<System.Reflection.PropertyInfo> fields = obj.GetType().GetProperties(
                System.Reflection.BindingFlags.DeclaredOnly
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.PropertyInfo field in fields)
            {
                object value = field.GetValue(obj, null);
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    jobj.Add(new JProperty(field.Name, value.ToString()));
                }
            }
        }
    }
}
