/*
 * Returns an enum value's Description attribute text when it has one, and otherwise its name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BrideVo.Util
{
    public static class EnumHelper
    {
        /// <summary>
        /// 列舉值的 [Description]；沒有時爲其名稱
        /// </summary>
        public static string GetDescriptionValue(Enum value)
        {
            // The field lookup uses the value's name; a combined flags value or an undefined
            // number has no single field, so the null check leads to the fallback.
            var attr = value.GetType().GetField(value.ToString())?
                .GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attr == null ? value.ToString() : attr.Description;
        }
    }
}
