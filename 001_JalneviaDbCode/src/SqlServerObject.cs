/*
 * Reads SQL Server schema from system catalog views and tables: user tables, columns with identity
 * flags, indexes, and stored procedures with their parameters. It also builds C# source text for
 * SqlParameter objects. Each schema method opens the one held connection, checks ServerVersion
 * where the query depends on it, and closes the connection in finally. On servers with major
 * version 8 or lower, index and procedure reads return null, while column reads switch to an older
 * catalog query. Procedure reading runs one query for the names, then one query per procedure on
 * the same open connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Jalnevia.Db.Code
{
    public class SqlServerObject:IObject
    {
        /// <summary>
        /// Supplied by the caller and must be closed on entry, because every schema method opens it
        /// and closes it again in finally.
        /// </summary>
        private SqlConnection connection;
        private static Type DBTYPE = typeof(SqlDbType);
        public SqlServerObject(SqlConnection connection)
        {
            this.connection = connection;
        }

        #region IObject 成员

        /// <summary>
        /// 取索引
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public List<IndexObject> GetIndex(string tablename)
        {
            // The CTE tx holds one row per index column of the named user table. The outer query
            // keeps one row per distinct index and joins its key columns into a comma list, in
            // index_column_id order, through FOR XML PATH; STUFF removes the leading comma.
            // Included columns are left out, and descending keys get a " DESC" suffix. The result
            // columns are index name, table name, column list and is_primary_key.
            string select = @"
BEGIN
        WITH tx AS
        (
                SELECT a.object_id
                      ,b.name AS schema_name
                      ,a.name AS table_name
                      ,c.name as ix_name
                      ,c.is_unique AS ix_unique
                      ,c.type_desc AS ix_type_desc
                      ,d.index_column_id
                      ,d.is_included_column
                      ,e.name AS column_name
                      ,f.name AS fg_name
                      ,d.is_descending_key AS is_descending_key
                      ,c.is_primary_key
                      ,c.is_unique_constraint
                  FROM sys.tables AS a
                 INNER JOIN sys.schemas AS b            ON a.schema_id = b.schema_id AND a.is_ms_shipped = 0
                 INNER JOIN sys.indexes AS c            ON a.object_id = c.object_id
                 INNER JOIN sys.index_columns AS d      ON d.object_id = c.object_id AND d.index_id = c.index_id
                 INNER JOIN sys.columns AS e            ON e.object_id = d.object_id AND e.column_id = d.column_id
                 INNER JOIN sys.data_spaces AS f        ON f.data_space_id = c.data_space_id
				 where a.name=@tablename
        )
        SELECT
				a.ix_name
              ,a.table_name
              ,indexColumns.columns_name 
			  ,is_primary_key                                  
        FROM
        (
                SELECT DISTINCT
                       ix_unique
                      ,ix_type_desc
                      ,ix_name
                      ,schema_name
                      ,table_name
                      ,fg_name
                      ,is_primary_key
                      ,is_unique_constraint
                  FROM tx
        ) AS a
        OUTER APPLY
        (
                SELECT columns_name
                       = STUFF((
                                SELECT ',' + column_name + CASE WHEN is_descending_key = 1 THEN ' DESC' ELSE '' END
                                  FROM tx AS b
                                 WHERE schema_name = a.schema_name
                                   AND table_name=a.table_name
                                   AND ix_name=a.ix_name
                                   AND ix_type_desc=a.ix_type_desc
                                   AND fg_name=a.fg_name
                                   AND is_included_column=0
                                 ORDER BY index_column_id
                                   FOR XML PATH('')
                                ),1,1,'')
        )IndexColumns
        ORDER BY a.schema_name,a.table_name,a.ix_name;
END";


            SqlCommand query = new SqlCommand(select);
            query.Connection = connection;
            // A null table name is sent as DBNull, so the WHERE test matches no table and the list
            // comes back empty.
            query.Parameters.AddWithValue("@tablename", (object)tablename ?? DBNull.Value);

            List<IndexObject> result = new List<IndexObject>();
            try
            {
                connection.Open();
                // ServerVersion can only be read on an open connection, which is why this check
                // comes after Open. For major version 8 or lower the method returns null rather
                // than a list, and finally still closes the connection.
                if (new Version(connection.ServerVersion).Major<=8)
                {//sql2000不支持
                    return null;
                }
                // SequentialAccess allows columns only in ascending order. The loop reads 0, 2 and
                // then 3, skipping table_name.
                SqlDataReader reader = query.ExecuteReader(CommandBehavior.SequentialAccess);
                IndexObject item;
                while (reader.Read())
                {
                    item = new IndexObject();
                    item.IndexName = reader.GetString(0);
                    // The joined list is split back on commas, so an index on A and descending B
                    // gives ["A", "B DESC"].
                    item.Columns = reader.GetString(2).Split(',');
                    // is_primary_key is a bit column, so it is read as a bool.
                    item.PrimaryKey = reader.GetBoolean(3) ;
                    result.Add(item);
                }
                reader.Close();
                

            }
            finally
            {
                connection.Close();
            }

            return result;
        }

        public MapItem MapItem
        {
            get;
            set;
        }

        /// <summary>
        /// 取得所有表名
        /// </summary>
        /// <returns></returns>
        public List<string> GetTables()
        {
            List<string> result = new List<string>();
            SqlCommand query = new SqlCommand();
            // sysobjects type 'U' selects user tables, sorted by name; only the first column is
            // read.
            query.CommandText = "select name,id from sysobjects where type='U' order by name asc";
            query.Connection = Connection;
            try
            {
                connection.Open();
                SqlDataReader reader = query.ExecuteReader(CommandBehavior.SequentialAccess);
               

                while (reader.Read())
                {
                     result.Add(reader.GetString(0));
                }
                reader.Close();

                // Returning inside try still runs finally, so the connection is closed before the
                // caller gets the list.
                return result;

            }
            finally
            {
                connection.Close();
            }


            

        }

        /// <summary>
        /// 取字段
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public List<FiledObject> GetFileds(string tablename)
        {
            List<FiledObject> result = new List<FiledObject>();
            FiledObject item;

            SqlCommand select = Connection.CreateCommand();
            
            try
            {
                connection.Open();
                // A major version above 8 selects the sys-schema query. Otherwise the older
                // syscolumns query is used, which returns a constant 0 as its fourth column.
                bool isSql2005 = new System.Version(Connection.ServerVersion).Major > 8;

                if (isSql2005)
                {
                    // The LEFT OUTER JOINs keep columns that have no matching type row or
                    // description, leaving those values NULL. The loop below turns those NULLs
                    // into empty strings.
                    select.CommandText = "SELECT coll.name, type.name AS type, prop.value AS helps, coll.colstat ,pk=\r\n"
                    +"(case when exists(SELECT * FROM sys.sysindexkeys \r\n\t"
                    +	"join sys.sysindexes on sysindexes.indid=sysindexkeys .indid\r\n\t"
                    +	"join sys.sysobjects on sysobjects.xtype='PK' and sysobjects.name = sysindexes.name\r\n"
                    +"\tWHERE sysindexkeys.id = coll.id AND sysindexkeys.colid=coll.colid) then 1 else 0 end)\r\n"
                    +"FROM sys.syscolumns AS coll \r\n"
                    +"LEFT OUTER JOIN sys.systypes AS type ON coll.xusertype = type.xusertype \r\n"
                    +"LEFT OUTER JOIN sys.extended_properties AS prop ON coll.id = prop.major_id AND coll.colid = prop.minor_id \r\n"
                    +"WHERE (OBJECT_NAME(coll.id) = @tablename)";
                }
                else
                {
                    // This older query takes descriptions from sysproperties. Its fourth column is
                    // always 0, so IsIdentity stays false on these servers.
                    select.CommandText = "select coll.name,type.name as type,prop.value as helps,0 from syscolumns as coll left join systypes as type on coll.xusertype=type.xusertype left join sysproperties as prop on coll.id=prop.id and coll.colid=prop.smallid where object_name(coll.id) = @tablename";
                }
                select.Parameters.AddWithValue("@tablename", (object)tablename ?? DBNull.Value);

                // Columns are read strictly in order 0 to 3, as SequentialAccess requires.
                SqlDataReader reader = select.ExecuteReader(CommandBehavior.SequentialAccess);
                while (reader.Read())
                {

                    item = new FiledObject();
                    item.FieldName = reader.IsDBNull(0) ? "" : reader.GetString(0);
                    item.FieldType = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    item.Description = reader.IsDBNull(2) ? "" : reader.GetString(2);
                    // The fourth column is smallint colstat, or the int constant 0 before version 9;
                    // any value above zero marks the column as an identity column.
                    item.IsIdentity = (reader.IsDBNull(3) || Convert.ToInt32(reader.GetValue(3)) <= 0) ? false : true;
                    result.Add(item);
                }
            }
            finally
            {
                connection.Close();

            }
            return result;

        }

        #endregion

        #region IDbObject 成员

        public SqlConnection Connection
        {
            get { return connection; }
        }

        System.Data.Common.DbConnection IObject.Connection
        {
            get { return connection; }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Closes the connection but keeps the reference, so later schema calls can reopen it.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }

        #endregion

        #region 存储过程处理部分----------------------

        /// <summary>
        /// 取存储过程集合
        /// </summary>
        /// <returns></returns>
        public List<ProcedureObject> GetProcedures(string name)
        {
            // With a name, only the procedure of that name is listed. With a null or empty name,
            // every procedure is listed, ordered by name.
            string select = string.Empty;
            if (!string.IsNullOrEmpty(name))
            {
                select = "select name from dbo.sysobjects where OBJECTPROPERTY(id, N'IsProcedure') = 1 and name=@name order by name";
            }
            else
            {
                select = "select name from dbo.sysobjects where OBJECTPROPERTY(id, N'IsProcedure') = 1 order by name";
            }
            
            // Template for one procedure's parameters: the syscolumns rows of that procedure's id,
            // joined to systypes by xtype, with sysname-typed rows left out, in colorder order.
            // {0} receives the procedure name inside an N'' literal.
            string sql2 ="select\r\n"
                       + "syscolumns.name as 'name',\r\n"
                       + "syscolumns.length as 'length',\r\n"
                       + "syscolumns.isoutparam as 'output',\r\n"
                       + "systypes.name as 'type'\r\n"
                       + "from syscolumns inner join systypes on syscolumns.xtype = systypes.xtype where ID in\r\n"
                       + "  (SELECT id FROM sysobjects as a  \r\n"
                       + "   WHERE OBJECTPROPERTY(id, N'IsProcedure') = 1 and systypes.name <> 'sysname'\r\n"
                       +"   and id = object_id(N'{0}')) order by syscolumns.colorder asc";

            SqlCommand query = new SqlCommand(select);
            query.Connection = connection;
            query.Parameters.AddWithValue("@name", (object)name ?? DBNull.Value);
                      
            List<ProcedureObject> result = new List<ProcedureObject>();
            try
            {
                connection.Open();
                // Same version guard as in GetIndex: for major version 8 or lower the method
                // returns null, and finally closes the connection.
                if (new Version(connection.ServerVersion).Major <= 8)
                {//sql2000不支持
                    return null;
                }

                // All names are collected and this reader is closed first. Without MARS, the
                // connection can hold only one open reader for the per-procedure queries that
                // follow.
                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(new ProcedureObject(reader.GetString(0)));
                }
                reader.Close();


                // One command is reused for every procedure, and its text is replaced each time.
                query = connection.CreateCommand();
                ParameterObject paramItem;
                foreach (ProcedureObject item in result)
                {
                    //取存储过程明细
                    query.CommandText = string.Format(sql2, item.Name.Replace("'", "''"));
                    reader = query.ExecuteReader();
                    while (reader.Read())
                    {
                        paramItem = new ParameterObject();
                        paramItem.Name = reader.GetString(0);
                        // syscolumns.length is smallint and isoutparam is int, which is why
                        // GetInt16 and GetInt32 are used. Any isoutparam above zero marks an
                        // output parameter.
                        paramItem.Length = reader.GetInt16(1);
                        paramItem.IsOutput = reader.GetInt32(2) > 0;
                        paramItem.FieldType = reader.GetString(3);
                        item.Parameters.Add(paramItem);
                    }
                    // Each reader is closed before the next procedure's ExecuteReader runs on the
                    // same connection.
                    reader.Close();
                }


            }
            finally
            {
                connection.Close();
            }

            return result;
        }

        #endregion

        public string CreateParameter(string name, string datatype)
        {
            string param = string.Empty;
            // Takes the first SqlDbType member, in Enum.GetValues order, whose Helper.DBTYPE alias
            // equals datatype, ignoring case. When the alias is null or empty, the member's own
            // name is compared. With no alias, "int" matches Int and gives
            // System.Data.SqlDbType.Int. If nothing matches, an ApplicationException is thrown.
            foreach (SqlDbType item in Enum.GetValues(DBTYPE))
            {
                string fullName = item.GetType().FullName + "." + item.ToString();
                string name1 = Helper.DBTYPE[fullName];
                if (string.IsNullOrEmpty(name1))
                {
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

            // Produces C# source text such as new System.Data.SqlClient.SqlParameter("@id",
            // System.Data.SqlDbType.Int). It uses the same "@" prefix that ParameterChar returns.
            return string.Format("new System.Data.SqlClient.SqlParameter(\"@{0}\", {1})", name, param);
        }

        public string ParameterChar
        {
            get
            {
                return "@";
            }
        }
    }
}
