using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using MitaNix.PeoplePassword.DataImportConsole;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeopleEnroll.Tests
{
    /// <summary>
    /// Runs the built program as a user does, in a folder of its own, against the database and
    /// directory that stubs/start.sh brings up.
    /// </summary>
    internal static class Harness
    {
        private static readonly string ProgramPath = typeof(Utility).Assembly.Location;

        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

        /// <summary>
        /// A new empty folder with the given files (name, then text) in it.
        /// </summary>
        public static string NewFolder(params string[] namesAndTexts)
        {
            string folder = Directory.CreateTempSubdirectory("PeopleEnroll").FullName;
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(folder, namesAndTexts[i]), namesAndTexts[i + 1]);
            }
            return folder;
        }

        /// <summary>
        /// A folder holding an import of the given CSV text, logged verbosely to PeopleEnroll.log.
        /// </summary>
        public static string ImportFolder(string csv)
        {
            return NewFolder("PeopleEnroll.config", "<ConfigurationSet LogFileName=\"PeopleEnroll.log\" LoggingLevel=\"Verbose\" LoggingMode=\"Append\" ImportFile=\"import.csv\" />", "import.csv", csv);
        }

        /// <summary>
        /// Runs the program in the folder; returns what it printed. It must exit with 0.
        /// </summary>
        public static string Run(string folder, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(ProgramPath);
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public static string Log(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, "PeopleEnroll.log"));
        }

        /// <summary>
        /// Empties the database and loads the example's rows into it.
        /// </summary>
        public static void ResetDatabase()
        {
            Execute("TRUNCATE \"Enrollment\", \"User\", \"LdapConfigurationResource\", \"LdapConfiguration\", \"Challenge\", \"ChallengeCustom\", \"localizableAttributeValue\", \"LocalizableAttribute\" RESTART IDENTITY");
            Execute(File.ReadAllText(Path.Combine(RepositoryRoot, "example", "example.sql")));
        }

        public static void Execute(string sql, params object[] values)
        {
            Query(sql, values);
        }

        /// <summary>
        /// The rows of a query whose values are @p0, @p1, ...; each row an array of its values (null
        /// for SQL NULL).
        /// </summary>
        public static List<object[]> Query(string sql, params object[] values)
        {
            string connectionString = ConfigurationManager.OpenExeConfiguration(ProgramPath).ConnectionStrings.ConnectionStrings["Elbert"].ConnectionString;
            List<object[]> rows = new List<object[]>();
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                NpgsqlCommand command = new NpgsqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, value => value == DBNull.Value ? null : value));
                        }
                    }
                    while (reader.NextResult());
                }
            }
            return rows;
        }
    }
}
