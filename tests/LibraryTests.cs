/*
 * Tests the configuration and connection helpers without a form: DbMap sections are parsed
 * straight from XML strings through MapSectionHandler, Helper.Connection is checked for its null,
 * unknown-name and missing-connection-string cases, and SqliteObject for its mapping of column
 * types to parameter types.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using Jalnevia.Db.Code;
using Xunit;

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: Helper.Connection's messages, the DbMap section and
    /// SQLite's parameter types.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Passing an earlier result as parent makes the new section start from its entries, as an
        /// inherited configuration section does.
        /// </summary>
        static Dictionary<string, MapItem> Section(string xml, object parent = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return (Dictionary<string, MapItem>)new MapSectionHandler().Create(parent, null, doc.DocumentElement);
        }

        /// <summary>
        /// {0} is the map name and {1} the name of the connection string it targets.
        /// </summary>
        const string Add = "<add name='{0}' namespace='N' logicnamespace='L' target='{1}' factory='F' />";

        [Fact]
        public void ConnectionMessages()
        {
            string message = "old";
            Assert.Null(Helper.Connection((MapItem)null, ref message));
            Assert.Equal("no find mapitem", message);

            message = "old";
            // The upper-case name still finds the sqlite entry, so the map's keys ignore case, and
            // a successful call sets the message to empty.
            var obj = Helper.Connection("SQLITE", ref message);
            Assert.IsType<SqliteObject>(obj);
            Assert.Equal("", message);
            Assert.Same(Helper.DBMAP["sqlite"], obj.MapItem);

            // An unknown name throws instead of setting a message, and an entry whose target
            // connection string is not configured throws a configuration error.
            Assert.Throws<KeyNotFoundException>(() => Helper.Connection("none", ref message));
            var missing = Section("<DbMap>" + string.Format(Add, "x", "nowhere") + "</DbMap>")["x"];
            var error = Assert.Throws<ConfigurationErrorsException>(() => Helper.Connection(missing, ref message));
            Assert.Contains("Not Find ConnectionStrings 'nowhere'", error.Message);
        }

        [Fact]
        public void DbMapSectionAddsRemovesAndClears()
        {
            // a and A are one key, so the later add replaces the first (target t3); b is removed
            // again, and the unknown other element is ignored.
            var items = Section("<DbMap>" + string.Format(Add, "a", "t1") + string.Format(Add, "b", "t2")
                + string.Format(Add, "A", "t3") + "<remove name='b' /><other /></DbMap>");
            Assert.Equal(new[] { "a" }, items.Keys);
            Assert.Equal("t3", items["a"].Target);
            Assert.Equal("F", items["A"].Factory);

            // The child holds the parent's entry plus its own, while the parent dictionary keeps
            // its single entry.
            var child = Section("<DbMap>" + string.Format(Add, "c", "t4") + "</DbMap>", items);
            Assert.Equal(2, child.Count);
            Assert.Single(items);
            Assert.True(child.ContainsKey("C"));

            // clear drops the inherited entries, leaving only d.
            Assert.Equal(new[] { "d" }, Section("<DbMap><clear />" + string.Format(Add, "d", "t5") + "</DbMap>", items).Keys);

            var error = Assert.Throws<ConfigurationErrorsException>(() => Section("<DbMap><add name='e' namespace='N' /></DbMap>"));
            Assert.Contains("Not Find Attribute Name 'logicnamespace'", error.Message);
        }

        [Fact]
        public void SqliteParameterTypes()
        {
            // CreateParameter needs no connection here, so null is passed.
            var sqlite = new SqliteObject(null);
            Assert.Equal("new System.Data.SQLite.SQLiteParameter(\"?Id\", System.Data.DbType.Int32)", sqlite.CreateParameter("Id", "INTEGER"));
            Assert.EndsWith("System.Data.DbType.String)", sqlite.CreateParameter("Code", "char"));
            Assert.EndsWith("System.Data.DbType.Int64)", sqlite.CreateParameter("Big", "unsigned big int"));
            Assert.EndsWith("System.Data.DbType.Guid)", sqlite.CreateParameter("Key", "guid"));
            // Types with no mapping, an empty one included, throw ApplicationException.
            Assert.Equal("Not Match Type: geometry", Assert.Throws<ApplicationException>(() => sqlite.CreateParameter("Shape", "geometry")).Message);
            Assert.Throws<ApplicationException>(() => sqlite.CreateParameter("Empty", ""));
        }
    }
}
