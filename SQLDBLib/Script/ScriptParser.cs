/*
 * Splits a SQL script into single statements. It first drops blank lines and lines that begin with
 * "--", then splits what remains on every ';', trims each piece and discards empty ones.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SQLDBLib.Script
{
    public class ScriptParser
    {
        public static string[] Parse(string strScript)
        {
            // The split is on '\n' alone, which leaves a '\r' at the end of Windows lines. The
            // Trim below removes it.
            string[] lines = strScript.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // remove comments.
            StringBuilder newScript = new StringBuilder();
            foreach (string line in lines)
            {
                string strLine = line.Trim();
                // Only whole-line comments are dropped, so text after "--" on a line that starts
                // with code is kept.
                if (strLine == "" || strLine.StartsWith("--"))
                {
                    continue;
                }
                // Lines are rejoined with newlines, so a statement that spans several lines keeps
                // its line breaks. For example, "SELECT 1;\r\n-- x\r\nSELECT 2;" yields "SELECT 1"
                // and "SELECT 2".
                newScript.AppendFormat("{0}{1}", strLine, Environment.NewLine);
            }

            // split query.
            string[] queries = newScript.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // remove whitespaces
            List<string> queryList = new List<string>();
            foreach (string q in queries)
            {
                string query = q.Trim();
                if (query != "")
                {
                    queryList.Add(query);
                }
            }

            return queryList.ToArray();
        }
    }
}
