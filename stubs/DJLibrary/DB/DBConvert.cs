// Stand-in for DJLibrary.DB.DBConvert (the maker's unpublished DB library), written from its callers:
// reads a column value, giving "", 0 or default(DateTime) for NULL.
using System;

namespace DJLibrary.DB
{
    public static class DBConvert
    {
        public static string ToString(object value)
        {
            return Convert.IsDBNull(value) || value == null ? string.Empty : value.ToString();
        }

        public static int ToInt(object value)
        {
            return Convert.IsDBNull(value) || value == null ? 0 : Convert.ToInt32(value);
        }

        public static DateTime ToDateTime(object value)
        {
            return Convert.IsDBNull(value) || value == null ? default(DateTime) : Convert.ToDateTime(value);
        }
    }
}
