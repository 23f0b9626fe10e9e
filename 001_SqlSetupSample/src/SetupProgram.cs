using System;
using System.Data.SqlClient;
using System.IO;

namespace SqlSetupSample
{
    public static class Program
    {
        public static void Main()
        {
            SqlSetupRunner.RunSetup();
        }

        // Runs CreateSqlDatabase.sql, which ships beside setup.exe, unless the database opens already.
        public static void checkSqlSetup()
        {
            if (SampleDatabase.CanOpen())
            {
                Console.WriteLine("The database " + SampleDatabase.Name + " is ready.");
                return;
            }
            try
            {
                using (var connection = new SqlConnection(SampleDatabase.ConnectionString("master")))
                {
                    connection.Open();
                    string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreateSqlDatabase.sql"));
                    new SqlCommand(script, connection).ExecuteNonQuery();
                }
                Console.WriteLine("Created the database " + SampleDatabase.Name + " with CreateSqlDatabase.sql.");
            }
            catch (SqlException e)
            {
                Console.WriteLine("Could not check the database " + SampleDatabase.Name + ": " + e.Message);
            }
        }
    }
}
