/*
 * Prints a title, runs Program.checkSqlSetup, then waits for a key so the console stays open.
 */
using System;
using System.Data.SqlClient;

namespace SqlSetupSample
{
    internal static class SqlSetupRunner
    {
        public static void RunSetup()
        {
            Console.WriteLine("F# sample setup");

            Program.checkSqlSetup();

            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }
    }
}
