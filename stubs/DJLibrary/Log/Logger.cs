// Stand-in for DJLibrary.Log.Logger (the maker's unpublished logging library), written from its callers:
// it writes each entry through System.Diagnostics.Trace, and to the file named by the appSettings key "LogFile" of the config text given to SetConfig.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace DJLibrary.Log
{
    public static class Logger
    {
        private static readonly object m_lock = new object();
        private static string m_sLogFile;

        public static void SetConfig(string sConfigXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(sConfigXml);
            m_sLogFile = (doc.SelectSingleNode("/configuration/appSettings/add[@key='LogFile']/@value") as XmlAttribute)?.Value;
        }

        public static void LogInfo(string sMessage, params object[] args)
        {
            Write("INFO", args.Length > 0 ? string.Format(sMessage, args) : sMessage);
        }

        public static void LogError(string sMessage, params object[] args)
        {
            Write("ERROR", args.Length > 0 ? string.Format(sMessage, args) : sMessage);
        }

        public static void LogException(Exception ex, NameValueCollection data = null)
        {
            var sText = ex.ToString();
            if (data != null)
                foreach (string key in data)
                    sText += string.Format("{0}{1}={2}", Environment.NewLine, key, data[key]);
            Write("EXCEPTION", sText);
        }

        private static void Write(string sLevel, string sText)
        {
            var sLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, sLevel, sText);
            Trace.WriteLine(sLine);
            if (string.IsNullOrEmpty(m_sLogFile))
                return;
            lock (m_lock)
                File.AppendAllText(m_sLogFile, sLine + Environment.NewLine);
        }
    }
}
