/*
 * Reads the schema of an OLE DB source (table names, columns and indexes) through
 * GetOleDbSchemaTable, and builds C# source text for OLE DB parameters. Each schema method opens
 * the one connection held by the object, reads one schema rowset, and closes the connection in a
 * finally block. Calls must therefore run one at a time, on a closed connection. Index rows are
 * grouped through the private IndexReader before they are returned as IndexObject values. Column
 * rows become FiledObject values, with numeric type codes turned into OleDbType names. Procedure
 * listing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

namespace Jalnevia.Db.Code
{
    public class AccessObject:IObject
    {
        /// <summary>
        /// Supplied by the caller and must be closed when a schema method starts, because each
        /// method calls Open and then closes it again in finally.
        /// </summary>
        private OleDbConnection connection;
        private static Type DBTYPE = typeof(OleDbType);
        public AccessObject(OleDbConnection connection)
        {
            this.connection = connection;
        }

        public MapItem MapItem
        {
            get;
            set;
        }

        #region IObject 成员

        /// <summary>
        /// 索引信息
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public List<IndexObject> GetIndex(string tablename)
        {
            // The provider returns one schema row per indexed column, so rows are grouped by
            // INDEX_NAME. A two-column index gives two rows that add both column names to one
            // entry.
            Dictionary<string, IndexReader> dictionary = new Dictionary<string, IndexReader>();
            try
            {
                connection.Open();
                // The index restrictions are catalog, schema, index name, type and table name.
                // Only the fifth is set, so every index of the table comes back.
                DataTable items = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, new object[] { null, null, null, null, tablename });
                IndexReader index;
                string name, filed;
                bool isPrimary;
                foreach (DataRow row in items.Rows)
                {
                    name = Convert.ToString(row["INDEX_NAME"]);
                    filed = Convert.ToString(row["COLUMN_NAME"]);
                    isPrimary = Convert.ToBoolean(row["PRIMARY_KEY"]);

                    // PRIMARY_KEY is read from the first row of each index only; later rows of
                    // that index just append their column.
                    if (!dictionary.TryGetValue(name, out index))
                    {
                        index = new IndexReader();

                        index.Index.IndexName =name;
                        index.Index.PrimaryKey = isPrimary;

                        dictionary.Add(name, index);
                    }
                    index.Fields.Add(filed);
                }
            }
            finally
            {
                // The connection is closed even when the schema call throws. The grouped entries
                // are turned into the result only after that.
                connection.Close();
               
            }
            {
                List<IndexObject> result = new List<IndexObject>();
                foreach (var item in dictionary.Values)
                {
                    item.Index.Columns = item.Fields.ToArray();
                    result.Add(item.Index);
                }

                return result;
            }
            
        }

        /// <summary>
        /// 取得所有表名
        /// </summary>
        /// <returns></returns>
        public List<string> GetTables()
        {
            List<string> result = new List<string>();
            try
            {
                connection.Open();
                // The table restrictions are catalog, schema, name and table type. Only the fourth
                // is set, so the rows are limited to the type "Table".
                DataTable items = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });

                foreach (DataRow row in items.Rows) {
                    result.Add(Convert.ToString(row["Table_Name"]));
                }
               
            }
            finally
            {
                connection.Close();
            }
            return result;
        }

        /// <summary>
        /// 字段信息
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public List<FiledObject> GetFileds(string tablename)
        {
            List<FiledObject> result = new List<FiledObject>();
            
            try
            {
                connection.Open();

                // The third column restriction is the table name. Setting FieldType also fills
                // DataType through Helper.TYPES, with "object" as the fallback. IsIdentity and
                // PrimaryKey are not set here and stay false.
                DataTable items = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tablename });
                FiledObject item;
                foreach (DataRow row in items.Rows) {
                    item = new FiledObject();
                    item.Description = Convert.ToString(row["Description"]);
                    item.FieldName = Convert.ToString(row["Column_Name"]);
                    item.FieldType = getType(Convert.ToString(row["Data_Type"]));
                    result.Add(item);
                }
            }
            finally
            {
                connection.Close();
                
            }
            return result;

        }

        /// <summary>
        /// If the text parses as an integer that names a defined OleDbType member, it becomes that
        /// member's name; for example, "3" gives "Integer". Any other text, and any undefined
        /// number, is returned unchanged.
        /// </summary>
        private string getType(string s) {
            int id;
            if (!int.TryParse(s, out id)) {
                return s;
            }

            if (Enum.IsDefined(typeof(OleDbType), id))
            {
                return ((OleDbType)id).ToString();
            }
            else {
                return s;
            }
        }

        #endregion

        #region IDbObject 成员

        public OleDbConnection Connection
        {
            get { return connection; }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Only closes the connection. Each schema method reopens it, so the object can still be
        /// used after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }
        System.Data.Common.DbConnection IObject.Connection
        {
            get { return Connection; }
        }
        #endregion

        #region 存储过程处理部分----------------------

        /// <summary>
        /// 取存储过程集合
        /// </summary>
        /// <returns></returns>
        public List<ProcedureObject> GetProcedures(string name)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region 索引---------------

        /// <summary>
        /// 查询索引
        /// </summary>
        private class IndexReader
        {
            /// <summary>
            /// Collects an index's column names in a list while rows are read. IndexObject.Columns
            /// is filled from this list only after every row has been seen.
            /// </summary>
            public IndexReader() {
                this.Index = new IndexObject();
                this.Fields = new List<string>();
            }

            /// <summary>
            /// 索引
            /// </summary>
            public IndexObject Index {
                get;
                set;
            }

            /// <summary>
            /// 字段集合
            /// </summary>
            public List<string> Fields { 
                get;
                set;
            }
        }

        #endregion

        public string CreateParameter(string name, string datatype)
        {
            string param = string.Empty;
            // Takes the first OleDbType member, in the order Enum.GetValues returns them, whose
            // compared name equals datatype, ignoring case. The compared name is the member's
            // Helper.DBTYPE entry, or the member name itself when that entry is null or empty. For
            // example, "varchar" with no entry matches VarChar.
            foreach (OleDbType item in Enum.GetValues(DBTYPE))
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
            // A type that matches no member throws, instead of producing code with an empty type.
            if (string.IsNullOrEmpty(param))
            {
                throw new ApplicationException("Not Match Type: "+ datatype);
            }
            
            // Produces C# source text; for example, name "id" gives new
            // System.Data.OleDb.OleDbParameter("?id", System.Data.OleDb.OleDbType.VarChar).
            return string.Format( "new System.Data.OleDb.OleDbParameter(\"?{0}\", {1})",name,param);
        }

        public string ParameterChar
        {
            get
            {
                return "?";
            }
        }
    }
}
