using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using BrideVo.Attributes;
using BrideVo.Util;
using SQLDBLib.DB;

namespace XQScriptStore
{
    /// <summary>
    /// 將函式封裝成 Set of Wrapper for using SQLite
    /// </summary>
    public static class SQLiteHelper
    {
        // 反射 refection attribute
        const BindingFlags s_flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Return sqlitetype by system type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static string SQLiteType(Type type)
        {
            // Maps a CLR type to a declared column type, and the order matters. Any generic type,
            // Nullable<int> and Nullable<DateTime> included, becomes TEXT before the enum and int
            // checks run.
            if (typeof(string) == type)
                return "TEXT";
            if (type.IsGenericType)
                return "TEXT";
            if (type.IsEnum)
                return "INTEGER";
            if (typeof(int) == type)
                return "INTEGER";
            if (typeof(bool) == type)
                return "BOOL";
            if (typeof(DateTime) == type)
                return "DATETIME";

            // Other types such as long, double or byte[] get an empty type, so the column is
            // declared without one.
            return string.Empty;
        }


        /// <summary>
        /// Build the store's database file with its tables if not exist
        /// </summary>
        /// <param name="config">Database settings</param>
        /// <returns>true when the database is ready</returns>
        /// <remarks>config.Password is not applied: the SQLite library here has no encryption codec (sqlite3_key)</remarks>
        public static bool IntelBuildDB(SQLDBLib.SQLDBConfig config)
        {
            // The file's folder is made first. Opening the connection then creates the database
            // file if it is absent.
            Utils.CheckFilePath(config.Path);
            using (var db = new SQLiteConnection(SQLiteDBHelper.GetDSN(config.Path)))
            {
                db.Open();
                StoreSqlite.createDatabase(db);
            }
            // Always true; a failure surfaces as an exception instead.
            return true;
        }

        /// <summary>
        /// Create table if not exsist
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="strKey">Primary key, default is ID</param>
        public static void CreateTable<T>(SQLiteConnection db, string sTable, string strKey) where T : class
        {
            // 傳入參數判斷
            if (db == null ||
                string.Empty == sTable)
                return;

            // 將 class 中欄位依序轉成 SQLite
            var members = from member in typeof(T).GetFields(s_flags)
                          where null == member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault()
                          select string.Format(null == member.GetCustomAttributes(typeof(SQLiteIgnoreCaseAttribute), false).FirstOrDefault() ? "{0} {1}" : "{0} {1} COLLATE NOCASE",
                                                                    member.Name, SQLiteType(member.FieldType));
            // Fields come before properties, and only members declared on T itself get a column.
            // Members marked SQLiteIgnoreCase get COLLATE NOCASE.
            var props = from member in typeof(T).GetProperties(s_flags)
                        where null == member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault()
                        select string.Format(null == member.GetCustomAttributes(typeof(SQLiteIgnoreCaseAttribute), false).FirstOrDefault() ? "{0} {1}" : "{0} {1} COLLATE NOCASE",
                                                                    member.Name, SQLiteType(member.PropertyType));

            string strPrimaryKey = string.Empty;
            // An empty key adds no PRIMARY KEY clause. AlterColumnType relies on this for its temp
            // table.
            if (!string.IsNullOrEmpty(strKey))
                strPrimaryKey = string.Format(", PRIMARY KEY({0})", strKey);

            // create sql statement
            var sql = string.Format(@"CREATE TABLE IF NOT EXISTS {0} ({1}{2})", sTable,
                                                string.Join(",", members.Concat(props).ToArray()), strPrimaryKey);
            // IF NOT EXISTS leaves an existing table unchanged, so members added to T later need
            // AlterAddColumn.
            SQLiteDBHelper.ExecuteNonQuery(db, sql);
        }

        /// <summary>
        /// Find single element from table by queries
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="queries">Queries for where { key, value, key, value, ...}</param>
        /// <returns>Found class's instance, else return NULL</returns>
        public static T FindOne<T>(SQLiteConnection db, string sTable, params object[] queries) where T : new()
        {
            return find<T>(true, db, sTable, queries).FirstOrDefault();
        }

        /// <summary>
        /// Find elements from table by queries
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="queries">Queries for where { key, value, key, value, ...}</param>
        /// <returns>Found class's list, else return EMPTY</returns>
        public static List<T> Find<T>(SQLiteConnection db, string sTable, params object[] queries) where T : new()
        {
            return find<T>(false, db, sTable, queries);
        }


        /// <summary>
        /// Find single element from table by queries
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="bGetOne">Flag which indicates getting only one</param>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="queries">Queries for where { key, value, key, value, ...}</param>
        /// <returns>Found class's instance, else return NULL</returns>
        static List<T> find<T>(bool bGetOne, SQLiteConnection db, string sTable, params object[] queries) where T : new()
        {
            // Returns null here, not an empty list, and Find passes that on unchanged.
            if (db == null ||
                string.IsNullOrEmpty(sTable))
                return null;

            // composite sql statement
            string sql = null;
            object[] arrValues = null;
            if (queries == null || queries.Length == 0)
                sql = string.Format("SELECT * FROM {0}", sTable);
            else
            {
                // Even indexes of queries are column names put into the SQL text; odd indexes are
                // bound values. For example, {"Name","a","Type",2} gives "WHERE Name=? and Type=?
                // COLLATE NOCASE" with values {"a",2}. COLLATE binds to the last operand only, so
                // only the last pair compares case-insensitively.
                sql = string.Format("SELECT * FROM {0} WHERE {1} COLLATE NOCASE", sTable,
                    string.Join(" and ",
                        Enumerable.Range(0, queries.Length).Where(i => (i & 1) == 0).Select(i => string.Format("{0}=?", queries[i])).ToArray()));
                arrValues = Enumerable.Range(0, queries.Length).Where(i => (i & 1) != 0).Select(i => queries[i]).ToArray();
            }

            using (var reader = SQLiteDBHelper.ExecuteReader(db, sql, arrValues))
            {
                var scripts = new List<T>();
                while (reader.Read())
                {
                    // Only properties are read back, not fields. Every property not marked
                    // SqliteIgnore must be a column of the result.
                    T script = new T();

                    // Get values
                    foreach (var member in typeof(T).GetProperties(s_flags).Where(prop => prop.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault() == null))
                    {
                        object dbValue = reader[member.Name];
                        // A NULL column leaves the property at its default value.
                        if (!dbValue.Equals(DBNull.Value))
                        {
                            // DateTime text is parsed with the current culture. Every other value
                            // type, enums included, is parsed as int, so a stored 1.5 or
                            // 3000000000 throws on parse.
                            if (typeof(DateTime) == member.PropertyType)
                                member.SetValue(script, DateTime.Parse(dbValue.ToString()), null);
                            else if (typeof(bool) == member.PropertyType)
                                member.SetValue(script, Convert.ToBoolean(dbValue), null);
                            else if (member.PropertyType.IsEnum || member.PropertyType.IsValueType)
                                member.SetValue(script, int.Parse(dbValue.ToString()), null);
                            else
                                member.SetValue(script, reader[member.Name], null);
                        }
                    }

                    scripts.Add(script);
                    // Stops after the first row. The query has no LIMIT; the remaining rows are
                    // simply not read.
                    if (bGetOne)
                        break;
                }

                return scripts;
            }
        }

        /// <summary>
        /// Insert record into table
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="script">An instance with inserting values</param>
        /// <returns>n > 0 success, n < 0 fail</returns>
        public static int Insert<T>(SQLiteConnection db, string sTable, T script) where T : class
        {
            if (null == script)
                return 0;

            // 依序將插入項目和值放入 list
            List<string> arrColumns = new List<string>();
            List<object> arrValues = new List<object>();
            // Uses the runtime type of script, while Update uses T. Only properties declared on
            // that exact type are written.
            foreach (var member in script.GetType().GetProperties(s_flags).Where(member => member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault() == null))
            {
                var value = member.GetValue(script, null);
                // Null properties are left out so the column takes its default. Value-type
                // properties are never null and so are always written.
                if (null != value)
                {
                    arrColumns.Add(member.Name);
                    arrValues.Add(value);
                }
            }

            // build sql
            var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})"
                    , sTable, string.Join(",", arrColumns.ToArray()), string.Join(",", Enumerable.Repeat("?", arrValues.Count).ToArray()));

            return SQLiteDBHelper.ExecuteNonQuery(db, sql, arrValues.ToArray());
        }

        /// <summary>
        /// Update record into table by queries
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="updateObject">An instance with updating values</param>
        /// <param name="queries">Queries for where { key, value, key, value, ...}</param>
        /// <returns>Count of updated</returns>
        public static int Update<T>(SQLiteConnection db, string sTable, T updateObject, params object[] queries) where T : class
        {
            // 傳入參數判斷
            if (db == null ||
                string.Empty == sTable)
                return 0;

            // 依序將插入項目和值放入 list
            List<string> arrUpdateKV = new List<string>();
            // SET values are collected before the WHERE values because the ? placeholders are
            // bound in that order.
            List<object> arrUpdateValues = new List<object>();
            foreach (var member in typeof(T).GetProperties(s_flags).Where(member => member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault() == null))
            {
                // 略過非特定
                var value = member.GetValue(updateObject, null);
                if (null != value)
                {
                    arrUpdateKV.Add(string.Format("{0}=?", member.Name));
                    arrUpdateValues.Add(value);
                }
            }
            // 傳給 sqlite 的值
            var arrValues = arrUpdateValues.ToList();

            // 萃取出條件
            var strWhere = string.Empty;
            // With no queries there is no WHERE clause, and every row is updated. queries must not
            // be null; an omitted params argument arrives as an empty array.
            if (queries.Length != 0)
            {
                // There is no COLLATE NOCASE here, unlike find, so matching is case-sensitive
                // unless the column was declared NOCASE.
                strWhere = string.Format("WHERE {0}",
                    string.Join(" and ", Enumerable.Range(0, queries.Length).Where(i => (i & 1) == 0).Select(i => string.Format("{0}=?", queries[i])).ToArray()));
            }
            // 連同 where 的值一起傳遞
            arrValues.AddRange(Enumerable.Range(0, queries.Length)
                .Where(i => (i & 1) != 0)
                .Select(i => queries[i])
                .ToArray());

            // 萃取出 sql
            var sql = string.Format("UPDATE {0} SET {1} {2}", sTable, string.Join(",", arrUpdateKV.ToArray()), strWhere);

            return SQLiteDBHelper.ExecuteNonQuery(db, sql, arrValues.ToArray());
        }

        /// <summary>
        /// Delete from table by queries
        /// </summary>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        /// <param name="queries">Queries for where { key, value, key, value, ...}</param>
        /// <returns>n > 0 success, n < 0 fail</returns>
        public static int Delete(SQLiteConnection db, string sTable, params object[] queries)
        {
            // Invalid arguments return -1 here, whereas Update returns 0.
            if (db == null ||
                string.Empty == sTable)
                return -1;

            // With no conditions the table itself is dropped, not emptied. Truncate removes the
            // rows and keeps the table.
            if (queries == null || queries.Length == 0)
            {
                return SQLiteDBHelper.ExecuteNonQuery(db, string.Format("DROP TABLE IF EXISTS {0}", sTable));
            }

            // Composite sql
            var sql = string.Format("DELETE FROM {0} WHERE {1}", sTable,
                string.Join(" and ",
                    Enumerable.Range(0, queries.Length).Where(i => (i & 1) == 0).Select(i => string.Format("{0}=?", queries[i])).ToArray()));

            return SQLiteDBHelper.ExecuteNonQuery(db, sql,
                Enumerable.Range(0, queries.Length).Where(i => (i & 1) != 0).Select(i => queries[i]).ToArray());
        }

        /// <summary>
        /// Truncate the table
        /// </summary>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Table name</param>
        public static void Truncate(SQLiteConnection db, string sTable)
        {
            // 傳入參數判斷
            if (db == null ||
                string.Empty == sTable)
                return;

            // Without a WHERE clause every row goes, but the table definition stays.
            string sDeleteSQL = string.Format("DELETE FROM {0}", sTable);

            SQLiteDBHelper.ExecuteNonQuery(db, sDeleteSQL);
        }


        /// <summary>
        /// Add new column
        /// </summary>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Origin table name</param>
        /// <param name="sColumn">New column name</param>
        /// <param name="type">Type of new column</param>
        public static void AlterAddColumn(SQLiteConnection db, string sTable, string sColumn, Type type)
        {
            // 傳入參數判斷
            if (db == null ||
                string.Empty == sTable)
                return;

            // create sql statement
            var sql = string.Format(@"ALTER TABLE {0} ADD COLUMN {1} {2}", sTable,
                                                sColumn, SQLiteType(type));
            // Existing rows get NULL in the new column. An unmapped type adds the column with no
            // declared type.
            SQLiteDBHelper.ExecuteNonQuery(db, sql);
        }

        /// <summary>
        /// Alter column's type
        /// </summary>
        /// <typeparam name="T">Class</typeparam>
        /// <param name="db">DB connection</param>
        /// <param name="sTable">Origin table name</param>
        public static void AlterColumnType<T>(SQLiteConnection db, string sTable) where T : class
        {
            // 傳入參數判斷
            if (db == null ||
                string.Empty == sTable)
                return;

            // 將 class 中欄位依序轉成 SQLite
            var members = from member in typeof(T).GetFields(s_flags)
                          where null == member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault()
                          select string.Format(null == member.GetCustomAttributes(typeof(SQLiteIgnoreCaseAttribute), false).FirstOrDefault() ? "{0}" : "{0} COLLATE NOCASE",
                                                                    member.Name);
            var props = from member in typeof(T).GetProperties(s_flags)
                        where null == member.GetCustomAttributes(typeof(SqliteIgnoreAttribute), false).FirstOrDefault()
                        select string.Format(null == member.GetCustomAttributes(typeof(SQLiteIgnoreCaseAttribute), false).FirstOrDefault() ? "{0}" : "{0} COLLATE NOCASE",
                                                                    member.Name);
            // Built from T in the same field-then-property order as CreateTable, so it lines up
            // with the temp table's columns. Every member of T must already exist in the old
            // table.
            var values = string.Join(",", members.Concat(props).ToArray());

            // create temp table
            CreateTable<T>(db, "temp_" + sTable, "");

            // insert to temp table
            var sql = string.Format(@"INSERT INTO temp_{0} SELECT {1} FROM {0}",
                sTable, values);
            // SQLite's ALTER TABLE cannot change a column type, so the table is rebuilt by
            // copying, dropping and renaming. If temp_{table} remains from an earlier run, IF NOT
            // EXISTS reuses it and the rows are appended to what it holds.
            SQLiteDBHelper.ExecuteNonQuery(db, sql);

            // drop table
            sql = string.Format(@"DROP TABLE {0}", sTable);
            SQLiteDBHelper.ExecuteNonQuery(db, sql);

            // rename temp table
            sql = string.Format(@"ALTER TABLE temp_{0} RENAME TO {0}", sTable);
            // The three statements run without a transaction, so if this rename throws, the rows
            // remain only in temp_{table}. The rebuilt table has no primary key, since the temp
            // table was created with an empty key.
            SQLiteDBHelper.ExecuteNonQuery(db, sql);
        }

    }
}
