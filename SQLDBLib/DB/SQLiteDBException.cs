/*
 * Wraps an exception raised while running a database command, keeping the database name, the SQL
 * text and the parameter values as one comma-joined string, so a caller can see what failed. The
 * message and the inner exception both come from the wrapped exception.
 */
using System;
using System.Text;

namespace SQLDBLib.DB
{
    public class SQLiteDBException : Exception
    {
        protected string m_strDBName = "";
        protected string m_strCmd = "";
        protected string m_strParam = "";

        public string DBName
        {
            get { return m_strDBName; }
        }

        public string Command
        {
            get { return m_strCmd; }
        }

        public string Param
        {
            get { return m_strParam; }
        }

        /// <summary>
        /// InnerException must not be null, because its Message is read in the base constructor
        /// call.
        /// </summary>
        public SQLiteDBException(Exception InnerException,
            string strDBName,
            string strCmd,
            params object[] cmdParams)
            : base(InnerException.Message, InnerException)
        {
            m_strDBName = strDBName;
            m_strCmd = strCmd;
            if (cmdParams != null && cmdParams.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                int nIndex = 0;
                foreach (object p in cmdParams)
                {
                    sb.Append(p == null ? "" : p.ToString());
                    // The comma goes only between items, so the values (1, null, "a") give "1,,a".
                    // A null or empty array leaves Param as "".
                    if (nIndex < cmdParams.Length - 1)
                    {
                        sb.Append(",");
                    }
                    nIndex++;
                }
                m_strParam = sb.ToString();
            }
        }
    }
}
