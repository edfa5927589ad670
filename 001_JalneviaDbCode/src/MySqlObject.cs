/*
 * Reads table names, columns and indexes of a MySQL database with SHOW statements and an
 * INFORMATION_SCHEMA query, and builds C# source text for MySqlParameter objects. Each schema
 * method opens the one connection held by the object and reads through a MySqlDataReader. It then
 * closes the connection in finally, so the connection must be closed on entry. SHOW INDEX rows are
 * grouped per key through the private IndexReader, and column rows become FiledObject values.
 * Stored procedures are not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Jalnevia.Db.Code
{
    public class MySqlObject:IObject
    {
        private MySqlConnection connection;
        private static Type DBTYPE = typeof(MySqlDbType);
        public MySqlObject(MySqlConnection connection)
        {
            this.connection = connection;
        }

        public MapItem MapItem
        {
            get;
            set;
        }

        public List<IndexObject> GetIndex(string tablename)
        {
            List<IndexObject> indexObjectList = new List<IndexObject>();
            MySqlCommand select = new MySqlCommand();
            // The table name is placed inside backticks with every backtick doubled, so it stays
            // one quoted identifier. A null name becomes an empty one.
            select.CommandText = String.Format("show index from `{0}`;", (tablename ?? string.Empty).Replace("`", "``"));
            select.Connection = Connection;
 
            MySqlDataReader reader;

            //临时索引存储
            Dictionary<string, IndexReader> dictionary = new Dictionary<string, IndexReader>();
            try
            {
                connection.Open();
                reader = select.ExecuteReader();
                while (reader.Read())
                {
                    IndexReader index;
                    // In SHOW INDEX output, column 2 is Key_name and column 4 is Column_name.
                    // There is one row per key column, so rows that share a key name extend the
                    // same entry.
                    if (!dictionary.TryGetValue(reader.GetString(2), out index))
                    {
                        index = new IndexReader();

                        index.Index.IndexName = reader.GetString(2);
                        // MySQL names a primary key PRIMARY, so the key name alone decides this
                        // flag.
                        index.Index.PrimaryKey = index.Index.IndexName.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase);

                        dictionary.Add(index.Index.IndexName, index);
                    }
                    index.Fields.Add(reader.GetString(4));
                }
                reader.Close();
            }
            finally
            {
                // The connection is closed even if reading throws. The keys are turned into the
                // result list only after that.
                connection.Close();
            }

            foreach (IndexReader item in dictionary.Values)
            {
                item.Index.Columns = item.Fields.ToArray();
                indexObjectList.Add(item.Index);
            }
            return indexObjectList;
        }

        public List<string> GetTables()
        {
            List<string> result = new List<string>();


            MySqlCommand select = new MySqlCommand();
           
            // SHOW TABLES gives the table name in the first column.
            select.CommandText = "show tables;";
            select.Connection = Connection;

            try
            {
                connection.Open();
                MySqlDataReader reader = select.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
                reader.Close();
            }
            finally
            {
                connection.Close();
            }
            return result;
        }

        public List<FiledObject> GetFileds(string tablename)
        {
            List<FiledObject> result = new List<FiledObject>();
            FiledObject item;

            MySqlCommand select = connection.CreateCommand();
           

            try
            {
                connection.Open();

                // Rows are limited to the table in the current database. Connection.Database is
                // read after Open, so it names the database of the open session. A null table name
                // is sent as DBNull, and the comparison with NULL matches no row.
                select.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, COLUMN_COMMENT FROM INFORMATION_SCHEMA.COLUMNS WHERE table_schema=@schema and table_name = @tablename";
                select.Parameters.AddWithValue("@schema", (object)Connection.Database ?? DBNull.Value);
                select.Parameters.AddWithValue("@tablename", (object)tablename ?? DBNull.Value);

                // SequentialAccess requires columns to be read in ascending order, and the loop
                // keeps that order: 0, then 1, then 2.
                MySqlDataReader reader = select.ExecuteReader(CommandBehavior.SequentialAccess);
                while (reader.Read())
                {

                    item = new FiledObject();
                    item.FieldName = reader.IsDBNull(0) ? "" : reader.GetString(0);
                    // DATA_TYPE is a bare type name such as varchar, and the FieldType setter maps
                    // it to DataType through Helper.TYPES. IsIdentity and PrimaryKey are not
                    // filled here and stay false.
                    item.FieldType = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    item.Description = reader.IsDBNull(2) ? "" : reader.GetString(2);
                    result.Add(item);
                }
            }
            finally
            {
                connection.Close();
            }
            return result;
        }

        public MySqlConnection Connection
        {
            get { return connection; }
        }

        DbConnection IObject.Connection
        {
            get { return connection; }
        }

        public void Dispose()
        {
            // Only closes the connection; each schema method reopens it on its next call.
            if (Connection != null)
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// 取存储过程集合
        /// </summary>
        /// <returns></returns>
        public List<ProcedureObject> GetProcedures(string name)
        {
            throw new NotSupportedException();
        }

        public string CreateParameter(string name, string datatype)
        {
            string param = string.Empty;
            // A "char" type is rewritten to "String" first, so it matches the String member.
            if (datatype.Equals("char", StringComparison.OrdinalIgnoreCase)) {
                datatype = "String";
            }

            // Takes the first MySqlDbType member, in Enum.GetValues order, whose Helper.DBTYPE
            // alias equals datatype, ignoring case. When the alias is null or empty, the member's
            // own name is compared instead. If nothing matches, an exception is thrown below.
            foreach (MySqlDbType item in Enum.GetValues(DBTYPE))
            {
                string fullName = item.GetType().FullName + "." + item.ToString();
                string name1 = Helper.DBTYPE[fullName] ;
                if (string.IsNullOrEmpty(name1)) {
                    name1 = item.ToString();
                }

                if (name1.Equals(datatype, StringComparison.OrdinalIgnoreCase))
                {
                    param = fullName;
                    break;
                }
            }
            if (string.IsNullOrEmpty(param))
            {
                throw new ApplicationException("Not Match Type: " + datatype);
            }

            // Produces C# source text such as new MySql.Data.MySqlClient.MySqlParameter("?id",
            // MySql.Data.MySqlClient.MySqlDbType.Int32). It uses the same "?" prefix as
            // ParameterChar.
            return string.Format("new MySql.Data.MySqlClient.MySqlParameter(\"?{0}\", {1})", name, param);
        }

        public string ParameterChar
        {
            get
            {
                return "?";
            }
        }

        #region 私有类

        /// <summary>
        /// Gathers the columns of one key in the order the rows arrive. Index.Columns is set from
        /// Fields only after every row has been read.
        /// </summary>
        private class IndexReader
        {
            public IndexReader()
            {
                Index = new IndexObject();
                Fields = new List<string>();
            }

            /// <summary>
            /// 索引信息
            /// </summary>
            public IndexObject Index
            {
                get;
                set;
            }

            /// <summary>
            /// 列集合
            /// </summary>
            
            public List<string> Fields
            {
                get;
                set;
            }
        }

        #endregion

    }
}
