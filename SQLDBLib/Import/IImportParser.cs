namespace SQLDBLib.Import
{
    public interface IImportParser
    {
        /// <summary>
        /// Pre-parse will be called once before ParseLine.
        /// </summary>
        void PreParse(string strScriptID, string strDBName, string strFileName);

        /// <summary>
        /// Post-parse will be called once after all lines are parsed.
        /// </summary>
        void PostParse(int nRecords);

        /// <summary>
        /// Called once per line, between PreParse and PostParse; returns that line's values.
        /// </summary>
        object[] ParseLine(string strLine);
    }
}
