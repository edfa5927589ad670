using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;

namespace Jalnevia.Db.Code
{
    public class SqliteObject : IObject, IDisposable
    {
        /// <summary>
        /// Supplied by the caller; Dispose only closes it and never disposes it, so ownership stays
        /// outside this class.
        /// </summary>
        private SQLiteConnection connection;
        public SqliteObject(SQLiteConnection connection)
        { this.connection = connection; }

        public MapItem MapItem { get; set; }

        /// <summary>
        /// Greedy match from the first "(" to the last ")", so "VARCHAR(50)" becomes "VARCHAR" and
        /// "DECIMAL(10,2)" becomes "DECIMAL".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex FILE_REPLACE_LEN = new System.Text.RegularExpressions.Regex(@"\(.+\)", System.Text.RegularExpressions.RegexOptions.Compiled);

        static string EscapeName(string name)
        {
            return name == null ? null : name.Replace("'", "''");
        }

        /// <summary>
        /// 取得索引信息
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <returns></returns>
        public List<IndexObject> GetIndex(string tablename)
        {
            List<IndexObject> list = new List<IndexObject>();
            SQLiteCommand command = new SQLiteCommand();
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            DataTable table = new DataTable();
            // table_info returns one row per column, and its pk value is 0 for non-key columns, so
            // only the primary key is gathered and the result holds at most one entry.
            command.CommandText = $"PRAGMA table_info('{EscapeName(tablename)}')";
            command.Connection = Connection;

            Dictionary<string, IndexReader> readerList = new Dictionary<string, IndexReader>();
            try
            {
                connection.Open();
                adapter.Fill(table);
                IndexReader registry;
                foreach (DataRow reader in table.Rows)
                {
                    // Key columns are appended in the order table_info lists the rows, all under
                    // the single "PK" entry.
                    if (Convert.ToInt32(reader["pk"]) > 0)
                    {
                        if (!readerList.TryGetValue("PK", out registry))
                        {
                            registry = new IndexReader();
                            registry.Index.IndexName = "PK";
                            registry.Index.PrimaryKey = true;
                            readerList.Add("PK", registry);
                        }
                        registry.Fields.Add((string)reader["name"]);
                    }
                }
            }
            finally
            {
                connection.Close();
            }
            // Runs after the connection is closed; a table without a primary key yields an empty
            // list.
            foreach (IndexReader o in readerList.Values)
            {
                o.Index.Columns = o.Fields.ToArray();
                list.Add(o.Index);
            }
            return list;
        }
        /// <summary>
        /// 取表资料表名
        /// </summary>
        /// <returns></returns>
        public List<String> GetTables()
        {
            List<String> o = new List<String>();
            SQLiteCommand command = new SQLiteCommand();
            // Filters on type='table', so views and indexes are excluded.
            command.CommandText = "select name from sqlite_master where type='table'";
            command.Connection = Connection;
            try
            {
                connection.Open();
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    o.Add(reader.GetString(0));
                }
                reader.Close();
            }
            finally
            {
                connection.Close();
            }
            return o;
        }
        /// <summary>
        /// 取表栏位表信息
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public List<FiledObject> GetFileds(string tablename)
        {
            List<FiledObject> list = new List<FiledObject>();
            FiledObject item;
            var command = connection.CreateCommand();
            try
            {
                connection.Open();
                // Column 1 of each row is the column name and column 2 the declared type; SQLite
                // allows an empty or NULL type, which becomes "".
                command.CommandText = $"PRAGMA table_info('{EscapeName(tablename)}')";
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    item = new FiledObject();
                    item.FieldName = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    item.FieldType = reader.IsDBNull(2) ? "" : FILE_REPLACE_LEN.Replace(reader.GetString(2), "");
                    // No separate description is read, so the column name is reused.
                    item.Description = item.FieldName;
                    list.Add(item);
                }
                reader.Close();
            }
            finally
            {
                connection.Close();
            }
            return list;
        }

        public SQLiteConnection Connection { get { return connection; } }
        System.Data.Common.DbConnection IObject.Connection { get { return connection; } }

        /// <summary>
        /// Closes without disposing, so the same connection can still be reopened by later calls.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
                Connection.Close();
        }
        /// <summary>
        /// 取预存储程序
        /// </summary>
        /// <returns></returns>
        public List<ProcedureObject> GetProcedures(string name) { throw new NotSupportedException(); }

        /// <summary>
        /// Cached Type of DbType, enumerated in CreateParameter to build its fully qualified member
        /// names.
        /// </summary>
        static Type DBTYPE = typeof(System.Data.DbType);
        /// <summary>
        /// 建立 SQLiteParameter 写法
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="datatype">数据型态</param>
        /// <returns></returns>
        public string CreateParameter(string name, string datatype)
        {
            string mapvalue = string.Empty;
            if (datatype.Equals("char", StringComparison.OrdinalIgnoreCase))
                datatype = "String";
            // For each DbType member, builds a name such as "System.Data.DbType.String", takes its
            // alias from Helper.DBTYPE or falls back to the bare member name, and keeps the first
            // case-insensitive match; "char" was first rewritten so it matches String.
            foreach (var item in Enum.GetValues(DBTYPE))
            {
                string value = item.GetType().FullName + "." + item.ToString();
                var key = Helper.DBTYPE[value];
                if (string.IsNullOrEmpty(key))
                    key = item.ToString();
                if (key.Equals(datatype, StringComparison.OrdinalIgnoreCase))
                {
                    mapvalue = value;
                    break;
                }
            }

            // https://sqlite.org/datatype3.html
            switch (datatype.ToLower())
            {
                case "int":
                case "integer":
                case "int2":
                case "int8":
                case "mediumint":
                case "numeric":
                    mapvalue = "System.Data.DbType.Int32";
                    break;
                case "bigint":
                case "unsigned big int":
                    mapvalue = "System.Data.DbType.Int64";
                    break;
                case "smallint":
                case "tinyint":
                    mapvalue = "System.Data.DbType.Int16";
                    break;
                case "real":
                case "double":
                case "double precision":
                case "float":
                    mapvalue = "System.Data.DbType.Double";
                    break;
                case "character":
                case "varchar":
                case "varying character":
                case "nchar":
                case "native character":
                case "nvarchar":
                case "clob":
                case "text":
                    mapvalue = "System.Data.DbType.String";
                    break;
                case "blob":
                    mapvalue = "System.Data.DbType.Binary";
                    break;
                case "date":
                    mapvalue = "System.Data.DbType.Date";
                    break;
                case "datetime":
                    mapvalue = "System.Data.DbType.DateTime";
                    break;
                case "boolean":
                    mapvalue = "System.Data.DbType.Boolean";
                    break;
                case "decimal":
                    mapvalue = "System.Data.DbType.Decimal";
                    break;
            }

            // Reached when neither stage matched, for example an empty declared type.
            if (string.IsNullOrEmpty(mapvalue))
                throw new ApplicationException("Not Match Type: " + datatype);

            // Example: name "Id" with datatype "integer" gives new
            // System.Data.SQLite.SQLiteParameter("?Id", System.Data.DbType.Int32).
            return string.Format("new System.Data.SQLite.SQLiteParameter(\"?{0}\", {1})", name, mapvalue);
        }

        /// <summary>
        /// Same "?" prefix that CreateParameter writes before each parameter name.
        /// </summary>
        public string ParameterChar { get { return "?"; } }


        /// <summary>
        /// Collects the column names of one index in a list and is converted to IndexObject.Columns
        /// once reading finishes.
        /// </summary>
        class IndexReader
        {
            public IndexReader()
            {
                Index = new IndexObject();
                Fields = new List<string>();
            }
            public IndexObject Index { get; set; }
            public List<string> Fields { get; set; }
        }
    }
}
