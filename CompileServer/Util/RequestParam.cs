/*
 * Reads named request parameters as strings, integers or dates. The query string is checked first,
 * then the headers, then a default.
 */
using System;
using Httpd = HttpSvc.Httpd;

namespace CompileServer.Util
{
    public class RequestParam
    {
        public static DateTime GetDate(Httpd.HttpRequest request, string strParam)
        {
            return GetDate(request, strParam, DateTime.MinValue);
        }

        public static DateTime GetDate(Httpd.HttpRequest request, string strParam, DateTime tDefault)
        {
            try
            {
                // The value must match yyyy/MM/dd exactly. A missing parameter becomes an empty
                // string, which fails to parse, so the default is returned; the short overload
                // uses DateTime.MinValue.
                return DateTime.ParseExact(GetString(request, strParam), "yyyy/MM/dd", null);
            }
            catch
            {
                return tDefault;
            }
        }

        public static int GetInt(Httpd.HttpRequest request, string strParam)
        {
            return GetInt(request, strParam, 0);
        }

        public static int GetInt(Httpd.HttpRequest request, string strParam, int nDefault)
        {
            try
            {
                // An absent parameter, or text such as "12a", fails int.Parse and yields the
                // default, which is 0 in the short overload.
                return int.Parse(GetString(request, strParam));
            }
            catch
            {
                return nDefault;
            }
        }

        public static string GetString(Httpd.HttpRequest request, string strParam)
        {
            return GetString(request, strParam, "");
        }

        public static string GetString(Httpd.HttpRequest request, string strParam, string strDefault)
        {
            // A query value takes precedence; the header is consulted only when the query lookup
            // gives null.
            string strValue = request.Query[strParam];
            if (strValue == null)
            {
                strValue = request.Headers[strParam];
                if (strValue == null)
                {
                    strValue = strDefault;
                }
            }
            return strValue;
        }
    }
}
