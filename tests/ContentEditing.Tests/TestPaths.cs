using System;
using System.Configuration;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

// Provider tests point the one connection string at their own database, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentEditing.Tests
{
    internal static class TestPaths
    {
        public static string Top()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "ContentEditing.slnx")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }

        /// <summary>
        /// A new SQLite file made from one of the schemas shipped in src/ContentEditing.
        /// </summary>
        public static string NewDatabase(string schema)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(Top(), "src/ContentEditing", schema)), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            return file;
        }

        /// <summary>
        /// Points the providers at a test's database; under Mono the loaded connection string can be replaced.
        /// </summary>
        public static void UseConnectionString(string connectionString)
        {
            ConfigurationManager.ConnectionStrings["ContentEditor.WebContentDatabase"].ConnectionString = connectionString;
        }
    }
}
