// Stand-in for DJLibrary.DB.SqlHelper (the maker's unpublished DB library), written from its callers:
// runs a stored procedure through MySqlConnector, its parameters read from the server and given the values in order, and fills a DataSet.
using System.Data;
using MySqlConnector;

namespace DJLibrary.DB
{
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(string sConnectionString, int nTimeout, string sProcedure, params object[] values)
        {
            using (var conn = new MySqlConnection(sConnectionString))
            using (var cmd = new MySqlCommand(sProcedure, conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = nTimeout })
            {
                conn.Open();
                MySqlCommandBuilder.DeriveParameters(cmd);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters[i].Value = values[i];
                var ds = new DataSet();
                new MySqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }
    }
}
