/*
 * Converts between enum values and the strings held in CommonStringTable's public static
 * properties, matching each property's name to an enum member name. GetString goes from the member
 * name to the property's text, and GetEnum goes from text back to a member of the given enum type.
 */
using System;
using System.Reflection;

namespace BrideVo.Common
{
    /// <summary>
    /// 取出字串類別
    /// </summary>
    public class StringTable
    {
        /// <summary>
        /// 由英文轉爲中文
        /// </summary>
        /// <param name="freq">XSFreq.xxx</param>
        /// <returns>傳回中文字串</returns>
        public static string GetString(XSFreq freq)
        {
            // Any failure returns an empty string, for example when no property is named after the
            // value or when the property holds null.
            try
            {
                return typeof(CommonStringTable).GetProperty(freq.ToString(), BindingFlags.Public
                    | BindingFlags.Static | BindingFlags.GetField).GetValue(null, null).ToString();
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// 轉型類別功能
        /// </summary>
        /// <param name="value">中文值</param>
        /// <param name="type">英文轉型對應類別</param>
        /// <returns>轉換Object物件</returns>
        public static object GetEnum(string value, Type type)
        {
            // The first property whose text matches exactly and case-sensitively wins; its name
            // must also be a member of the given type, or Enum.Parse throws. When nothing matches,
            // the result is null.
            foreach (PropertyInfo property in typeof(CommonStringTable).GetProperties(BindingFlags.Public
                    | BindingFlags.Static | BindingFlags.GetField))
            {
                object propertyValue = property.GetValue(null, null);
                if (propertyValue != null && propertyValue.ToString().Equals(value, StringComparison.Ordinal))
                    return Enum.Parse(type, property.Name);
            }
            return null;
        }
    }
}
