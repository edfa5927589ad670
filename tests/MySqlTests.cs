/*
 * Runs the MySQL generator against a live server: the constructor, which xUnit calls once per
 * test, drops and recreates two tables so that every test starts from the same schema, and the
 * tests then check the table list, the entity code and the data-access code built from them.
 */
using MySql.Data.MySqlClient;
using Jalnevia.Db.Code;
using Xunit;

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// The MySql provider against MariaDB on 127.0.0.1, with a schema of the tests' own.
    /// </summary>
    public class MySqlTests
    {
        readonly IObject db;

        public MySqlTests()
        {
            string message = null;
            db = Helper.Connection("mysql", ref message);
            var conn = (MySqlConnection)db.Connection;
            // The connection is opened only to run the setup script and is closed again, so the
            // generator gets it back closed.
            conn.Open();
            // Users has an auto-increment int key, column comments and a second index, while Codes
            // has a string key, so the tests cover both kinds of key.
            new MySqlCommand("drop table if exists Users, Codes;"
                + "create table Users(Id int auto_increment primary key comment 'user id', Name varchar(50) comment 'user name', Created datetime, Price decimal(10,2), index ix_name(Name, Created));"
                + "create table Codes(Code varchar(20) primary key, Title varchar(100));", conn).ExecuteNonQuery();
            conn.Close();
        }

        [Fact]
        public void ListsTheTables()
        {
            Assert.IsType<MySqlObject>(db);
            Assert.Equal(new[] { "Codes", "Users" }, db.GetTables());
        }

        [Fact]
        public void EntityHasTheKeyConstructorAndComments()
        {
            var code = Helper.BuildEntity(db, "Users");
            // MySQL names every primary key index PRIMARY; the secondary ix_name index gives no
            // constructor.
            Assert.Contains("///Initialize From index PRIMARY", code);
            Assert.Contains("public Users(int id)", code);
            Assert.DoesNotContain("ix_name", code);
            // The column comment becomes the property's summary; line breaks are compared in the
            // platform's NewLine.
            Assert.Contains("    /// user name\r\n    /// </summary>\r\n    public string Name {get;set;}".Replace("\r\n", System.Environment.NewLine), code);
            Assert.Contains("public DateTime Created", code);
        }

        [Fact]
        public void LogicTakesMySqlParameters()
        {
            var code = Helper.BuildExecute(db, "Users");
            Assert.Contains("new MySql.Data.MySqlClient.MySqlParameter(\"?Id\", MySql.Data.MySqlClient.MySqlDbType.Int32)", code);
            Assert.Contains("new MySql.Data.MySqlClient.MySqlParameter(\"?Created\", MySql.Data.MySqlClient.MySqlDbType.DateTime)", code);
            Assert.Contains("UPDATE Users SET Name=?Name,Created=?Created,Price=?Price WHERE Id=?Id", code);
            // The int key lists its ids as plain numbers, while the string key of Codes passes
            // each value through InjectReplace.
            Assert.Contains("ArrayToString<int>(ids,\",\")", code);

            code = Helper.BuildExecute(db, "Codes");
            Assert.Contains("new MySql.Data.MySqlClient.MySqlParameter(\"?Code\", MySql.Data.MySqlClient.MySqlDbType.VarChar)", code);
            Assert.Contains("ArrayToString<string>(codes, item => { return db.InjectReplace(Convert.ToString( item ) ); })", code);
        }
    }
}
