using System.Data.SqlClient;

namespace SqlSetupSample
{
    // The sample database's connection settings, shared by setup.exe and the CheckDBBuild task.
    internal static class SampleDatabase
    {
        internal const string Name = "FSharpSample";

        // SQL authentication, as Integrated Security needs Kerberos off Windows; no pooling, so that
        // a failed open is not remembered once the database has been created, nor retried.
        internal static string ConnectionString(string database)
        {
            return "Data Source=localhost;Initial Catalog=" + database + ";User ID=sa;Password=FSharpSample1;Pooling=false;ConnectRetryCount=0";
        }

        internal static bool CanOpen()
        {
            try
            {
                using (var connection = new SqlConnection(ConnectionString(Name)))
                {
                    connection.Open();
                }
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
        }
    }
}
