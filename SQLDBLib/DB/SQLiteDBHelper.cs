/*
 * Static helpers run SQL text against SQLite, either on a connection they open from a database
 * file name or on a connection the caller supplies. Each name-based overload checks the name,
 * builds a connection string with GetDSN, opens the connection and hands off to the matching
 * connection overload. It then wraps any failure in SQLiteDBException along with the name, command
 * and parameters. The connection overloads let exceptions through unwrapped, and they build their
 * command with GetCommand. GetCommand binds the arguments in order as unnamed parameters.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;

namespace SQLDBLib.DB
{
    public class SQLiteDBHelper
    {
        /// <summary>
        /// Execute db command and return datatable in dataset
        /// </summary>
        public static DataSet ExecuteDataSet(string strDBName, string strCmd, params object[] cmdParams)
        {
            // An empty name is rejected the same way as null. This check sits outside the try, so
            // the ArgumentNullException reaches the caller unwrapped.
            if (strDBName == null || strDBName.Length == 0)
            {
                throw new ArgumentNullException("DBName");
            }

            try
            {
                // The using block closes the connection once the DataSet is filled. The DataSet
                // keeps its rows in memory, so it stays usable after the close.
                using (SQLiteConnection conn = new SQLiteConnection(GetDSN(strDBName)))
                {
                    conn.Open();
                    return ExecuteDataSet(conn, strCmd, cmdParams);
                }
            }
            catch (Exception e)
            {
                throw new SQLiteDBException(e, strDBName, strCmd, cmdParams);
            }
        }

        /// <summary>
        /// Execute db command and return datatable in dataset
        /// </summary>
        public static DataSet ExecuteDataSet(SQLiteConnection conn, string strCmd, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = GetCommand(conn, strCmd, cmdParams))
            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                // Fill adds one DataTable for each result set the command returns.
                sda.Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
        }

        public static DbDataReader ExecuteReader(string strDBName, string strCmd, params object[] cmdParams)
        {
            if (strDBName == null || strDBName.Length == 0)
            {
                throw new ArgumentNullException("DBName");
            }

            // The connection is declared outside the try so the catch block can close it if
            // anything fails after the connection is created.
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(GetDSN(strDBName));
                conn.Open();
                // CloseConnection ties the connection's lifetime to the returned reader. The
                // caller must close or dispose the reader, because that is the only thing that
                // closes this connection on success.
                return ExecuteReader(conn, CommandBehavior.CloseConnection, strCmd, cmdParams);
            }
            catch (Exception e)
            {
                // The state check skips Close when Open itself failed and the connection never
                // reached the Open state.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }

                throw new SQLiteDBException(e, strDBName, strCmd, cmdParams);
            }
        }

        /// <summary>
        /// The caller owns conn. Exceptions from building or executing the command propagate
        /// without being wrapped in SQLiteDBException.
        /// </summary>
        public static DbDataReader ExecuteReader(SQLiteConnection conn, CommandBehavior behavior, string strCmd, params object[] cmdParams)
        {
            SQLiteCommand cmd = GetCommand(conn, strCmd, cmdParams);
            DbDataReader reader = cmd.ExecuteReader(behavior);
            cmd.Parameters.Clear();
            cmd.Dispose();  // the open reader keeps the command until it is closed
            return reader;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="conn">!!!!!! Important: This conn will not be closed after execution.</param>
        public static DbDataReader ExecuteReader(SQLiteConnection conn, string strCmd, params object[] cmdParams)
        {
            // CommandBehavior.Default means closing the returned reader leaves conn open.
            return ExecuteReader(conn, CommandBehavior.Default, strCmd, cmdParams);
        }

        public static int ExecuteNonQuery(string strDBName, string strCmd, params object[] cmdParams)
        {
            if (strDBName == null || strDBName.Length == 0)
            {
                throw new ArgumentNullException("DBName");
            }

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(GetDSN(strDBName)))
                {
                    conn.Open();
                    return ExecuteNonQuery(conn, strCmd, cmdParams);
                }
            }
            catch (Exception e)
            {
                throw new SQLiteDBException(e, strDBName, strCmd, cmdParams);
            }
        }

        public static int ExecuteNonQuery(SQLiteConnection conn, string strCmd, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = GetCommand(conn, strCmd, cmdParams))
            {
                // The returned count is the number of rows the statement affected, as reported by
                // the provider.
                int nRet = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return nRet;
            }
        }

        public static object ExecuteScalar(string strDBName, string strCmd, params object[] cmdParams)
        {
            if (strDBName == null || strDBName.Length == 0)
            {
                throw new ArgumentNullException("DBName");
            }

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(GetDSN(strDBName)))
                {
                    conn.Open();
                    return ExecuteScalar(conn, strCmd, cmdParams);
                }
            }
            catch (Exception e)
            {
                throw new SQLiteDBException(e, strDBName, strCmd, cmdParams);
            }
        }

        public static object ExecuteScalar(SQLiteConnection conn, string strCmd, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = GetCommand(conn, strCmd, cmdParams))
            {
                // By ADO.NET convention, this returns the first column of the first row, or null
                // when the query yields no rows.
                object objRet = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return objRet;
            }
        }

        /// <summary>
        /// Only Data Source is set, so every connection made from this string uses the builder's
        /// defaults for all other settings.
        /// </summary>
        public static string GetDSN(string strDBName)
        {
            SQLiteConnectionStringBuilder connStrBuilder = new SQLiteConnectionStringBuilder()
            {
                DataSource = strDBName
            };
            return connStrBuilder.ConnectionString;
        }

        /// <summary>
        /// Each argument becomes a parameter with a value and no name, added in argument order. It
        /// therefore binds by position to the unnamed placeholders in strCmd. A null or empty array
        /// produces a command with no parameters.
        /// </summary>
        private static SQLiteCommand GetCommand(SQLiteConnection conn, string strCmd, object[] cmdParams)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = strCmd;
            if (cmdParams != null && cmdParams.Length > 0)
            {
                foreach (object param in cmdParams)
                {
                    SQLiteParameter p = new SQLiteParameter();
                    p.Value = param;
                    cmd.Parameters.Add(p);
                }
            }

            return cmd;
        }
    }
}
