/*
 * Checks that the SQL Server connection from the test helper gives the expected table list and
 * index columns, and that it drives the generated entity, data-access and stored-procedure wrapper
 * code. The constructor opens the connection into db, and every test reads through that field.
 * xUnit builds a new instance for each test, so each test opens its own connection.
 */
using System.Collections.Generic;
using Jalnevia.Db.Code;
using Xunit;

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// The SQL Server provider against the TDS stand-in that the test command starts with
    /// tests/sqlserver.schema.
    /// </summary>
    public class SqlServerTests
    {
        readonly IObject db;

        public SqlServerTests()
        {
            string message = null;
            // The message written back through ref is never read here, so the tests depend only on
            // db.
            db = Helper.Connection("sqlserver", ref message);
        }

        [Fact]
        public void ListsTheTablesByName()
        {
            Assert.IsType<SqlServerObject>(db);
            // Expects exactly these two tables, in this order.
            Assert.Equal(new[] { "Account", "Zeta" }, db.GetTables());
        }

        [Fact]
        public void EntityAndLogicFromThePrimaryKey()
        {
            // Takes the first Account index that is not the primary key. A descending column
            // carries a " DESC" suffix in its name.
            var index = db.GetIndex("Account").Find(i => !i.PrimaryKey);
            Assert.Equal(new[] { "Name", "Created DESC" }, index.Columns);

            var code = Helper.BuildEntity(db, "Account");
            // The entity constructor is built from the primary key PK_Account. The other index
            // never shows up in the entity code.
            Assert.Contains("///Initialize From index PK_Account", code);
            Assert.Contains("public Account(int id)", code);
            Assert.Contains("/// account name", code);
            Assert.DoesNotContain("IX_Account_Name", code);

            code = Helper.BuildExecute(db, "Account");
            // Each column becomes a typed SqlParameter, with int mapped to Int and the name column
            // to NVarChar.
            Assert.Contains("new System.Data.SqlClient.SqlParameter(\"@Id\", System.Data.SqlDbType.Int)", code);
            Assert.Contains("new System.Data.SqlClient.SqlParameter(\"@Name\", System.Data.SqlDbType.NVarChar)", code);
            Assert.Contains("UPDATE Account SET Name=@Name,Created=@Created WHERE Id=@Id", code);
            // the identity column is left to the database
            Assert.Contains("public static int Insert(string name,DateTime created)", code);
            // Leaves out Id, which matches the two-argument Insert above.
            Assert.Contains("INSERT INTO Account (Name,Created) VALUES (@Name,@Created)", code);
        }

        [Fact]
        public void ProcedureWrapperForEachReturnType()
        {
            // Nothing and AffectCount are checked with their full parameter lists. The row and
            // list types are checked only up to the opening parenthesis.
            var signatures = new Dictionary<ProcedureReturnType, string>
            {
                { ProcedureReturnType.Nothing, "public void CountAccounts(string name,out int total)" },
                { ProcedureReturnType.AffectCount, "public int CountAccounts(string name,out int total)" },
                { ProcedureReturnType.Scalar, "public object CountAccounts(" },
                { ProcedureReturnType.Row, "public Account CountAccounts(" },
                { ProcedureReturnType.List, "public List<Account> CountAccounts(" },
                { ProcedureReturnType.ListArray, "public Lists<Account>[] CountAccounts(" },
            };
            foreach (var signature in signatures)
            {
                // The lower-case name still gives a method named CountAccounts, so the lookup
                // matches whatever the case.
                var code = Helper.BuildProcedure(db, "countaccounts", "Account", signature.Key);
                Assert.Contains(signature.Value, code);
                Assert.Contains("param[0].Value=name;", code);
                // The output parameter is never given a value before the call. It is marked Output
                // and copied back into total afterwards.
                Assert.DoesNotContain("param[1].Value=total;", code);
                Assert.Contains("param[1].Direction=System.Data.ParameterDirection.Output;", code);
                Assert.Contains("total = (int)param[1].Value;", code);
            }
            var none = Helper.BuildProcedure(db, "PurgeAccounts", "Account", ProcedureReturnType.Row);
            // PurgeAccounts has no parameters, so the wrapper takes none and builds no parameter
            // array.
            Assert.Contains("public Account PurgeAccounts()", none);
            Assert.Contains("var result = db.GetRow<Account>(\"PurgeAccounts\",true);", none);
            Assert.DoesNotContain("param", none);
            // An unknown procedure returns the literal text "Not Find" instead of code.
            Assert.Equal("Not Find", Helper.BuildProcedure(db, "NoSuchProcedure", "Account", ProcedureReturnType.Row));
        }
    }
}
