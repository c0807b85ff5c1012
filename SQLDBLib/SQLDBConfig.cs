namespace SQLDBLib
{
    /// <summary>
    /// Settings of one database: its type, name, file path and password
    /// </summary>
    public class SQLDBConfig
    {
        /// <summary>
        /// Type is fixed once constructed; name, path and password can be changed afterwards.
        /// </summary>
        public SQLDBConfig(string strType, string strName)
        {
            Type = strType;
            Name = strName;
        }

        public string Type { get; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Password { get; set; }
    }
}
