namespace SQLDBLib
{
    /// <summary>
    /// Definitions of the store engine's database
    /// </summary>
    public static class SQLDBDefine
    {
        /// <summary>
        /// Constants for the store engine's SQLite database: its type string, engine name, file
        /// name and password.
        /// </summary>
        public const string TYPE__SQLITE = "SQLite";
        public const string STORE_ENGINE_NAME = "StoreSqlite";
        public const string FILE_NAME = "Store.sqlite";
        public const string PASSWORD_DATABASE = "StoreSqlite";
    }
}
