/*
 * Creates test.db once per process, with a Users table whose key autoincrements and an OrderLine
 * table with a two-column primary key. Test parallelization is turned off for the whole assembly,
 * so callers reach the shared flag one at a time.
 */
using System.Data.SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// Makes the SQLite database that the test configuration's "sqlite" entry names.
    /// </summary>
    static class TestDb
    {
        /// <summary>
        /// Shared by every test class in the process.
        /// </summary>
        static bool made;

        public static void Sqlite()
        {
            if (made) return;
            // Removes any earlier file so the schema starts fresh. File.Delete does not throw when
            // the file is missing.
            System.IO.File.Delete("test.db");
            using (var conn = new SQLiteConnection("Data Source=test.db"))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = "create table Users(Id integer primary key autoincrement, Name varchar(50), Age int);"
                    + "create table OrderLine(OrderId int, LineNo int, Qty int, primary key(OrderId, LineNo));";
                command.ExecuteNonQuery();
            }
            // Set only after the tables exist, so a failed run is attempted again by the next
            // caller.
            made = true;
        }
    }
}
