/*
 * Generates C# source text for entity classes, data-access logic classes and stored-procedure
 * wrappers from database schema metadata. Connection picks one of four provider-specific
 * Code.IObject wrappers from a map item's ProviderName and attaches the map item to it. The Build
 * methods then ask that object for fields, indexes, procedures, parameter syntax and the namespace
 * or factory names, and append generated lines to a StringBuilder. Static fields are read once
 * from application configuration and steer the output: usings, class attributes, the base class,
 * numbered field attributes, whether the db object is a parameter, and whether logic classes are
 * static. None of the generated text is compiled or executed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.OleDb;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.SQLite;
namespace Jalnevia.Db
{
    /// <summary>
    /// DbHelper Bulid Tool
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Connect Connection By  Database Map
        /// </summary>
        /// <param name="mapName">Map Name</param>
        /// <param name="message">message</param>
        /// <returns>IObject</returns>
        public static Code.IObject Connection(string mapName,ref string message)
        {
            // If the DbMap section is missing or is not a Dictionary, the "as" cast leaves DBMAP
            // null and this lookup throws. An unknown name throws KeyNotFoundException and never
            // reaches the null check in the overload.
            return Connection(DBMAP[mapName],ref message);
        }
        /// <summary>
        /// Connect Connection By  Database Map
        /// </summary>
        /// <param name="mapItem">Map Item</param>
        /// <param name="message">message</param>
        /// <returns>IObject</returns>
        public static Code.IObject Connection(Code.MapItem mapItem, ref string message)
        {
            // obj stays null unless a supported provider matches, so callers must test the result
            // for null and read message to learn why.
            Code.IObject obj = null;
            // message is cleared first so that text from an earlier call cannot survive a
            // successful one; an empty message means a wrapper was returned.
            message = string.Empty;
            if (mapItem == null)
            {
                message = "no find mapitem";
                return obj;
            }
            var conn = mapItem.GetConnect();
            // The switch compares strings exactly and case-sensitively, so "mysql" or "SqlServer"
            // fall through to the default branch.
            switch (conn.ProviderName)
            {
                case "MSAccess": 
                    obj = new Code.AccessObject(new OleDbConnection(conn.ConnectionString));
                    break;
                case "SQLServer" :
                    obj = new Code.SqlServerObject(new SqlConnection(conn.ConnectionString));
                    break;
                case "MySql" :
                    obj = new Code.MySqlObject(new MySqlConnection(conn.ConnectionString));
                    break;
                case "Sqlite":
                    obj = new Code.SqliteObject(new SQLiteConnection(conn.ConnectionString));
                    break;
                default:
                    // An unsupported provider such as "Oracle" leaves obj null and sets message to
                    // "No Supported Oracle ProviderName".
                    message = "No Supported " + conn.ProviderName + " ProviderName";
                    break;
            }
            if (obj != null)
            {
                // The map item travels with the wrapper because every Build method reads
                // Namespace, LogicNamespace or Factory from obj.MapItem.
                obj.MapItem = mapItem;
            }
            return obj;
        }
        //mapping types
        public static NameValueCollection TYPES = System.Configuration.ConfigurationManager.GetSection("TypeMap") as NameValueCollection;
        //mapping types
        public static NameValueCollection DBTYPE = System.Configuration.ConfigurationManager.GetSection("DbType") as NameValueCollection??new NameValueCollection();
        //Quick Reader Class
        public static NameValueCollection QUICKREADER = System.Configuration.ConfigurationManager.GetSection("QuickReader") as NameValueCollection??new NameValueCollection();
        //Connection In Paramter
        public static bool ConnectionInParam = System.Configuration.ConfigurationManager.AppSettings["ConnectionInParam"] == "true";
        //Logic Generate Static Object
        public static bool LOGICSTATIC = System.Configuration.ConfigurationManager.AppSettings["LogicStatic"] != "false";
        //Database Map
        public static Dictionary<string, Code.MapItem> DBMAP = System.Configuration.ConfigurationManager.GetSection("DbMap") as Dictionary<string, Code.MapItem>;
        //Entity Base Class
        public static string BASECLASS = System.Configuration.ConfigurationManager.AppSettings["BaseClass"];
        //Usings
        public static string[] USINGS = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["Usings"]) ? new string[] { } : System.Configuration.ConfigurationManager.AppSettings["Usings"].Split(',');
        //Serializables
        public static string[] SERIALIZABLES = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["Serializables"]) ? new string[] { } : System.Configuration.ConfigurationManager.AppSettings["Serializables"].Split(',');
        //Field Attributes
        public static string[] FIELDATTRIBUTES = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["FieldAttributes"]) ? new string[] { } : System.Configuration.ConfigurationManager.AppSettings["FieldAttributes"].Split(',');


        /// <summary>
        /// Bulid Entity By TableName
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tableName">table Name</param>
        /// <returns></returns>
        public static string BuildEntity(Code.IObject obj, string tableName)
        {
            // The order of Fileds sets the order of properties, Initialize assignments, Clone
            // copies and the numbers given to field attributes. Fileds must be a List, because
            // Find is used on it below.
            var Fileds = obj.GetFileds(tableName);
            // indexes may be null; the constructor section tests for null before use.
            var indexes = obj.GetIndex(tableName);
            var sb = new StringBuilder();
            foreach (string ns in USINGS)
            {
                sb.AppendFormat("using {0};",ns);
                sb.AppendLine();
            }
            sb.AppendLine();
            // The class is named with the table name exactly as given, so the table name must also
            // be a valid C# identifier for the output to compile.
            sb.AppendFormat("namespace {0}", obj.MapItem.Namespace);
            sb.AppendLine();
            sb.AppendLine("{");
            sb.AppendLine("/// <summary>");
            sb.AppendLine("/// " + tableName);
            sb.AppendLine("/// </summary>");
            if (SERIALIZABLES.Length > 0)
            {
                // All configured attribute names are joined into one bracket, e.g.
                // "Serializable,DataContract" becomes "[Serializable,DataContract]".
                sb.AppendLine("["+string.Join(",",SERIALIZABLES)+"]");
            }
            // baseClass turns true only when BASECLASS lists the item DbEntity. It suppresses the
            // generated Initialize method and routes each property through the base class's Get
            // and Set.
            bool baseClass = false;
            if (string.IsNullOrEmpty(BASECLASS))
            {
                sb.AppendFormat( "public class {0}:IDbEntity,ICloneable",tableName);
            }
            else { 
                string[] _baseClasss = BASECLASS.Split(',');
                // Items are compared without trimming, so "MyBase,DbEntity" sets the flag but
                // "MyBase, DbEntity" does not.
                baseClass = Array.Exists<string>(_baseClasss, item => item == "DbEntity");
                // The whole BASECLASS text goes before the interfaces, e.g. "DbEntity" yields
                // "public class Orders:DbEntity,IDbEntity,ICloneable".
                sb.AppendFormat("public class {0}:{1},IDbEntity,ICloneable", tableName,BASECLASS);
            }
            sb.AppendLine();
            sb.AppendLine("{");
            sb.AppendLine("    /// <summary>");
            sb.AppendLine("    /// Initialize");
            sb.AppendLine("    /// </summary>");
            // The parameterless constructor is emitted in every case; the generated Clone method
            // depends on it.
            sb.AppendFormat("    public {0}()",tableName);
            sb.AppendLine("{}");
            //index에 따른 initialize 구현 
            if (indexes != null && indexes.Count > 0)
            {
                List<string> paramNames = null;
                List<string> paramDesps = null;
                List<string> valueSets = null;
                Code.FiledObject field = null;
                string paramName = string.Empty;
                foreach (var index in indexes)
                {
                    // Each primary-key index yields one constructor taking its key columns;
                    // indexes that are not primary keys produce nothing.
                    if (index.PrimaryKey)
                    {
                        // The lists are rebuilt for each primary-key index so that parameters of
                        // one constructor do not leak into the next.
                        paramNames = new List<string>();
                        paramDesps = new List<string>();
                        valueSets = new List<string>();
                        foreach (var column in index.Columns)
                        {
                            // An index column with no matching field is skipped, so the
                            // constructor can take fewer parameters than the index has columns.
                            field = Fileds.Find(p => p.FieldName == column);
                            if (field != null)
                            {
                                // The parameter is the field name with its first letter
                                // lowercased, e.g. field OrderId gives "int orderId" and
                                // "this.OrderId = orderId;".
                                paramName = ChangeParameterName(field.FieldName);
                                paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                                valueSets.Add(string.Format("        this.{0} = {1};",field.FieldName, paramName));
                                paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>",paramName, field.Description));
                            }
                        }
                        sb.AppendLine("    ///<summary>");
                        sb.AppendLine("    ///Initialize From index " + index.IndexName);
                        sb.AppendLine("    ///</summary>");
                        sb.Append(string.Join(Environment.NewLine, paramDesps.ToArray()));
                        sb.AppendLine();
                        sb.AppendFormat("    public {0}({1})", tableName, string.Join(",", paramNames.ToArray()));
                        sb.AppendLine();
                        sb.AppendLine("    {");
                        sb.Append(string.Join(Environment.NewLine, valueSets.ToArray()));
                        sb.AppendLine();
                        sb.AppendLine("    }");
                    }
                }
            }
            //IDataReader Initialize 추가
            foreach (string reader in QUICKREADER)
            {
                sb.AppendLine("    /// <summary>");
                sb.AppendLine("    /// Initialize From " + reader);
                sb.AppendLine("    /// </summary>");
                sb.AppendLine(string.Format("    ///<param name=\"reader\">{0}</param>",reader));
                sb.AppendFormat("    public {0}({1} reader) : this(new {2}(reader))", tableName, reader, QUICKREADER[reader]);
                sb.AppendLine("{}");
            }
            //IDbReader Initialize 추가
            sb.AppendLine("    /// <summary>");
            sb.AppendLine("    /// Initialize From IDbReader");
            sb.AppendLine("    /// </summary>");
            sb.AppendLine("    ///<param name=\"reader\">IDbReader</param>");
            // This constructor calls Initialize. That method is emitted just below only when
            // baseClass is false; otherwise the call must resolve on the DbEntity base.
            sb.AppendFormat("    public {0}(IDbReader reader)", tableName);
            sb.AppendLine();
            sb.AppendLine("    {");
            sb.AppendLine("        this.Initialize(reader);");
            sb.AppendLine("    }");
            if (!baseClass)
            {
                sb.AppendLine("    /// <summary>");
                sb.AppendLine("    /// Initialize From IDbReader");
                sb.AppendLine("    /// </summary>");
                sb.AppendLine("    ///<param name=\"reader\">IDbReader</param>");
                sb.AppendFormat("    public void Initialize(IDbReader reader)", tableName);
                sb.AppendLine();
                sb.AppendLine("    {");
                foreach (var field in Fileds)
                {
                    // Each field is read by column name as its C# type, e.g. "this.Price =
                    // reader.Get<decimal>("Price");".
                    sb.AppendFormat("        this.{0} = reader.Get<{1}>(\"{0}\");", field.FieldName, field.DataType);
                    sb.AppendLine();
                } 
                sb.AppendLine("    }");
            }
            sb.AppendLine("    /// <summary>");
            sb.AppendLine("    /// clone a new object");
            sb.AppendLine("    /// </summary>");
            sb.AppendLine("    public object Clone()");
            sb.AppendLine("    {");
            // Clone builds a new instance through the parameterless constructor and copies every
            // property value by assignment.
            sb.AppendFormat("        var obj = new {0}();", tableName);
            sb.AppendLine();
            foreach (var field in Fileds)
            {
                sb.AppendFormat("        obj.{0} = this.{0};", field.FieldName);
                sb.AppendLine();
            }
            sb.AppendLine("        return obj;");
            sb.AppendLine("    }");
            string desp = string.Empty;
            // start numbers the properties from 1 and fills placeholder {0} in each
            // FIELDATTRIBUTES template.
            int start = 1;
            foreach (var field in Fileds)
            {
                // An empty description falls back to "get or set" plus the field name for the
                // property's summary.
                desp = string.IsNullOrEmpty(field.Description) ? string.Format("get or set {0}",field.FieldName) : field.Description;
                sb.AppendLine("    /// <summary>");
                sb.AppendLine("    /// " + desp);
                sb.AppendLine("    /// </summary>");
                foreach (string fa in FIELDATTRIBUTES)
                {
                    // A template such as "DataMember(Order={0})" gives [DataMember(Order=1)] on
                    // the first property and Order=2 on the second. Templates come from a
                    // comma-split setting, so a single template cannot itself contain a comma.
                    sb.AppendLine("    [" + string.Format(fa, start)+"]");
                }
                sb.AppendFormat("    public {0} {1} ", field.DataType, field.FieldName);
                // With the DbEntity base, each property stores its value through the base class
                // keyed by column name; otherwise the property is a plain auto-property.
                if (baseClass)
                {
                    sb.AppendLine();
                    sb.AppendLine("    {");
                    // The braces are passed as format arguments because literal braces in a format
                    // string would need escaping. The output reads like "get{ return
                    // this.Get<int>("Id"); }".
                    sb.AppendFormat("       get{2} return this.Get<{0}>(\"{1}\"); {3}", field.DataType, field.FieldName, '{', '}');
                    sb.AppendLine();
                    sb.AppendFormat("       set{1} this.Set(\"{0}\",value); {2}", field.FieldName,'{', '}');
                    sb.AppendLine();
                    sb.AppendLine("    }");
                }
                else
                {
                    sb.AppendLine("{get;set;}");
                }
                start++;
            }
            // The first brace closes the class and the second the namespace opened earlier.
            sb.AppendLine("}");
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// Bulid Logic Class By Table or View
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="tableName">table Name</param>
        /// <returns></returns>
        public static string BuildExecute(Code.IObject obj, string tableName)
        {
            var Fileds = obj.GetFileds(tableName); 
            var indexes = obj.GetIndex(tableName);
            // Factory is the type name of the database object used in generated code. It is either
            // constructed in a using block or received as the db parameter.
            string factory = obj.MapItem.Factory;
            var sb = new StringBuilder();
            string paramName = string.Empty;
            // These lists are filled in parallel, one entry per column, so that position i in the
            // parameter list, param[i] and the i-th column or placeholder all describe the same
            // field.
            List<string> paramNames = new List<string>();
            List<string> paramDesps = new List<string>();
            List<string> paramSets = new List<string>();
            List<string> valueSets = new List<string>();
            List<string> columns = new List<string>();
            List<string> parms = new List<string>();
            List<string> where = new List<string>();
            // sets is the running index into the generated param array. It must advance exactly
            // once per parameter added, or the Value assignments would target the wrong entries.
            int sets = 0;
            // The text is inserted right after "public", giving for example "public static int
            // Insert(...)".
            string staticValue = LOGICSTATIC ? " static" : "";
            // Without a LogicNamespace, only the bare methods are emitted, with no usings,
            // namespace or class wrapper. The matching closing braces at the end are guarded by
            // the same test.
            if (!string.IsNullOrEmpty(obj.MapItem.LogicNamespace))
            {
                foreach (string ns in USINGS)
                {
                    sb.AppendFormat("using {0};", ns);
                    sb.AppendLine();
                }
                sb.AppendLine();
                sb.AppendFormat("namespace {0}", obj.MapItem.LogicNamespace);
                sb.AppendLine();
                sb.AppendLine("{");
                sb.AppendLine("/// <summary>");
                sb.AppendLine("/// " + tableName);
                sb.AppendLine("/// </summary>");
                if (LOGICSTATIC)
                {
                    sb.AppendFormat("public static class {0}", tableName);
                }
                else
                {
                    sb.AppendFormat("public class {0}", tableName);
                }
                sb.AppendLine();
                sb.AppendLine("{");
            }
            //insert function
            if (ConnectionInParam)
            {
                // With ConnectionInParam, the db object becomes the first parameter and no using
                // block is emitted, so the caller controls the connection's lifetime.
                paramNames.Add(string.Format("{0} db", factory));
                paramDesps.Add(string.Format("    ///<param name=\"db\">db connection</param>"));
            }
            foreach (var field in Fileds)
            {
                // The database gives identity columns their value, so Insert leaves them out.
                if (field.IsIdentity) continue;
                paramName = ChangeParameterName(field.FieldName);
                paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, field.Description));
                // CreateParameter returns source text that is placed into the generated array
                // initializer, one element per non-identity column.
                paramSets.Add(string.Format("           {0}", obj.CreateParameter(field.FieldName , field.FieldType)));
                // For example, the third non-identity field Name produces "param[2].Value=name;".
                valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                columns.Add(field.FieldName);
                // The provider's ParameterChar prefixes the column name to form the placeholder;
                // if it were "@", column Name would give "@Name".
                parms.Add(obj.ParameterChar + field.FieldName);
                sets++;
            }
            sb.AppendLine("    ///<summary>");
            sb.AppendLine("    ///Insert New Record ");
            sb.AppendLine("    ///</summary>");
            sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
            sb.AppendLine("    ///<returns>return affect row count</returns>");
            sb.AppendFormat("    public{1} int Insert({0})",string.Join(",", paramNames.ToArray()), staticValue);
            sb.AppendLine();
            sb.AppendLine("    {");
            sb.AppendLine("        var result = 0;");
            sb.AppendLine("        var param = new []{");
            sb.Append(string.Join("," + Environment.NewLine, paramSets.ToArray()));
            sb.AppendLine();
            sb.AppendLine("        };");
            sb.AppendLine(string.Join(Environment.NewLine, valueSets.ToArray()));
            if (!ConnectionInParam)
            {
                sb.AppendFormat("        using (var db = new {0}())",factory);
                sb.AppendLine();
                sb.AppendLine("        {");
            }
            // For table Orders with columns Name and Qty and "@" as the character, this emits
            // INSERT INTO Orders (Name,Qty) VALUES (@Name,@Qty). Insert is generated even when the
            // table has no indexes.
            sb.AppendLine(string.Format("            var sql = \"INSERT INTO {0} ({1}) VALUES ({2})\";", tableName, string.Join(",", columns.ToArray()), string.Join(",", parms.ToArray())));
            // Generated SQL calls pass false with SQL text, whereas procedure wrappers pass true
            // with a procedure name.
            sb.AppendLine("            result = db.Execute(sql,false,param);");
            if (!ConnectionInParam)
            {
                // This closes the using block opened above; the trailing semicolon is an empty
                // statement.
                sb.AppendLine("        };");
            }
            sb.AppendLine("        return result;");
            sb.AppendLine("    }");
            //primarykey operator function
            if (indexes != null)
            {
                //delete primarykey function
                foreach (var index in indexes)
                {
                    // One Delete method is emitted for each primary-key index.
                    if (index.PrimaryKey)
                    {
                        // All per-method lists and the counter are reset so that pieces built for
                        // Insert do not appear in Delete.
                        paramName = string.Empty;
                        paramNames = new List<string>();
                        paramDesps = new List<string>();
                        paramSets = new List<string>();
                        valueSets = new List<string>();
                        where = new List<string>();
                        sets = 0;
                        /**
                         * 判断是否delete by primarykey 
                         * 
                         * */
                        if (ConnectionInParam)
                        {
                            paramNames.Add(string.Format("{0} db", factory));
                            paramDesps.Add(string.Format("    ///<param name=\"db\">db connection</param>"));
                        }
                        foreach (var column in index.Columns)
                        {
                            var field = Fileds.Find(p => p.FieldName == column);
                            // The loop stops at the first key column with no matching field, so
                            // the WHERE clause covers only the columns before it.
                            if (field == null) break;
                            paramName = ChangeParameterName(field.FieldName);
                            paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                            paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, field.Description));
                            paramSets.Add(string.Format("           {0}", obj.CreateParameter(field.FieldName, field.FieldType)));
                            // Each key column adds a condition such as "Id=@Id"; the conditions
                            // are joined with AND below.
                            valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                            where.Add(string.Format("{0}={1}{0}", field.FieldName, obj.ParameterChar));
                            sets++;
                        }
                        // If no key column matched, no Delete is emitted, so the output never
                        // contains a WHERE with nothing after it.
                        if (where.Count > 0)
                        {
                            sb.AppendLine();
                            sb.AppendLine();
                            sb.AppendLine("    ///<summary>");
                            sb.AppendLine("    ///Delete By Primary Key");
                            sb.AppendLine("    ///</summary>");
                            sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
                            sb.AppendLine("    ///<returns>return affect row count</returns>");
                            sb.AppendFormat("    public{1} int Delete({0})", string.Join(",", paramNames.ToArray()), staticValue);
                            sb.AppendLine();
                            sb.AppendLine("    {");
                            sb.AppendLine("        var result = 0;");
                            sb.AppendLine("        var param = new []{");
                            sb.Append(string.Join("," + Environment.NewLine, paramSets.ToArray()));
                            sb.AppendLine();
                            sb.AppendLine("        };");
                            sb.AppendLine(string.Join(Environment.NewLine, valueSets.ToArray()));
                            if (!ConnectionInParam)
                            {
                                sb.AppendFormat("        using (var db = new {0}())", factory);
                                sb.AppendLine();
                                sb.AppendLine("        {");
                            }
                            // A composite key (OrderId, LineNo) on table Lines gives DELETE FROM
                            // Lines WHERE OrderId=@OrderId AND LineNo=@LineNo.
                            sb.AppendLine(string.Format("            var sql = \"DELETE FROM {0} WHERE {1}\";", tableName, string.Join(" AND ", where.ToArray())));
                            sb.AppendLine("            result = db.Execute(sql,false,param);");
                            if (!ConnectionInParam)
                            {
                                sb.AppendLine("        };");
                            }
                            sb.AppendLine("        return result;");
                            sb.AppendLine("    }");
                        }
                    }
                }
                //update primarykey function
                foreach (var index in indexes)
                {
                    // One Update method is emitted for each primary-key index, rebuilding all
                    // lists from scratch.
                    if (index.PrimaryKey)
                    {
                        paramName = string.Empty;
                        paramNames = new List<string>();
                        paramDesps = new List<string>();
                        paramSets = new List<string>();
                        valueSets = new List<string>();
                        columns = new List<string>();
                        where = new List<string>();
                        sets = 0;
                        /**
                         * 판단 update primarykey 
                         * 
                         * */
                        if (ConnectionInParam)
                        {
                            paramNames.Add(string.Format("{0} db", factory));
                            paramDesps.Add(string.Format("    ///<param name=\"db\">db connection</param>"));
                        }
                        foreach (var field in Fileds)
                        {
                            // The SET list leaves out identity columns, fields flagged as primary
                            // key, and any column of the current index.
                            if (!field.IsIdentity && !field.PrimaryKey)
                            {
                                // Array.Find returns null when the field is not one of this
                                // index's columns, so only non-key fields continue into the SET
                                // list.
                                string column = Array.Find<string>(index.Columns, p => p == field.FieldName);
                                if (column != null) continue;
                                paramName = ChangeParameterName(field.FieldName);
                                paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                                paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, field.Description));
                                paramSets.Add(string.Format("           {0}", obj.CreateParameter(field.FieldName, field.FieldType)));
                                valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                                // SET fields are added before the key fields. As a result, the
                                // parameters and param entries run with SET values first and WHERE
                                // values last, matching the numbering in sets.
                                columns.Add(string.Format("{0}={1}{0}", field.FieldName, obj.ParameterChar));
                                sets++;
                            }
                        }
                        // Key columns are appended after the SET columns and continue the same
                        // sets counter.
                        foreach (var column in index.Columns)
                        {
                            var field = Fileds.Find(p => p.FieldName == column);
                            if (field == null) break;
                            paramName = ChangeParameterName(field.FieldName);
                            paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                            paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, field.Description));
                            paramSets.Add(string.Format("           {0}", obj.CreateParameter(field.FieldName, field.FieldType)));
                            valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                            where.Add(string.Format("{0}={1}{0}", field.FieldName, obj.ParameterChar));
                            sets++;
                        }
                        if (where.Count > 0)
                        {
                            sb.AppendLine();
                            sb.AppendLine();
                            sb.AppendLine("    ///<summary>");
                            sb.AppendLine("    ///Update By Primary Key");
                            sb.AppendLine("    ///</summary>");
                            sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
                            sb.AppendLine("    ///<returns>return affect row count</returns>");
                            sb.AppendFormat("    public{1} int Update({0})", string.Join(",", paramNames.ToArray()),staticValue);
                            sb.AppendLine();
                            sb.AppendLine("    {");
                            sb.AppendLine("        var result = 0;");
                            sb.AppendLine("        var param = new []{");
                            sb.Append(string.Join("," + Environment.NewLine, paramSets.ToArray()));
                            sb.AppendLine();
                            sb.AppendLine("        };");
                            sb.AppendLine(string.Join(Environment.NewLine, valueSets.ToArray()));
                            if (!ConnectionInParam)
                            {
                                sb.AppendFormat("        using (var db = new {0}())",factory);
                                sb.AppendLine();
                                sb.AppendLine("        {");
                            }
                            // For Orders with Name and Qty and key Id, this emits UPDATE Orders
                            // SET Name=@Name,Qty=@Qty WHERE Id=@Id. The signature takes name, qty
                            // and id in that order.
                            sb.AppendLine(string.Format("            var sql = \"UPDATE {0} SET {1} WHERE {2}\";", tableName, string.Join(",", columns.ToArray()), string.Join(" AND ", where.ToArray())));
                            sb.AppendLine("            result = db.Execute(sql,false,param);");
                            if (!ConnectionInParam)
                            {
                                sb.AppendLine("        };");
                            }
                            sb.AppendLine("        return result;");
                            sb.AppendLine("    }");
                        }
                    }
                }
                //primarykey select functions
                foreach (var index in indexes)
                {
                    if (index.PrimaryKey)
                    {
                        // key, keyType, keyParm and keyinteger are filled only when the index has
                        // a single column. They drive the SelectList variant.
                        string key = string.Empty;
                        bool keyinteger=false;
                        string keyType = string.Empty;
                        string keyParm=string.Empty;
                        paramName = string.Empty;
                        paramNames = new List<string>();
                        paramDesps = new List<string>();
                        paramSets = new List<string>();
                        valueSets = new List<string>();
                        columns = new List<string>();
                        where = new List<string>();
                        sets = 0;
                        /**
                         * 判断 select primarykey 
                         * 
                         * */
                        if (ConnectionInParam)
                        {
                            paramNames.Add(string.Format("{0} db", factory));
                            paramDesps.Add(string.Format("    ///<param name=\"db\">db connection</param>"));
                        }
                        foreach (var column in index.Columns)
                        {
                            var field = Fileds.Find(p => p.FieldName == column);
                            if (field == null) break;
                            paramName = ChangeParameterName(field.FieldName);
                            paramNames.Add(string.Format("{0} {1}", field.DataType, paramName));
                            paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, field.Description));
                            paramSets.Add(string.Format("           {0}", obj.CreateParameter(field.FieldName, field.FieldType)));
                            valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                            where.Add(string.Format("{0}={1}{0}", field.FieldName, obj.ParameterChar));
                            // The key details are captured only for the first column of a
                            // one-column key, so composite keys leave them empty.
                            if (sets == 0 && index.Columns.Length==1)
                            {
                                // Field Id of type int gives "int[] ids", because the parameter
                                // name is lowercased and suffixed with "s".
                                keyParm = string.Format("{0}[] {1}s", field.DataType, paramName);
                                key = field.FieldName;
                                keyType = field.DataType;
                                // The database type name is lowercased and checked for numeric
                                // substrings. For example, "bigint" and "decimal(10,2)" count as
                                // numeric, but "varchar" does not.
                                keyinteger = field.FieldType.ToLower().Contains("int") || field.FieldType.ToLower().Contains("long") || field.FieldType.ToLower().Contains("float") || field.FieldType.ToLower().Contains("numeric") || field.FieldType.ToLower().Contains("decimal") || field.FieldType.ToLower().Contains("double");
                            }
                            sets++;
                        }
                        if (where.Count > 0)
                        {
                            
                            sb.AppendLine();
                            sb.AppendLine();
                            sb.AppendLine("    ///<summary>");
                            sb.AppendLine("    ///Select By Primary Key");
                            sb.AppendLine("    ///</summary>");
                            sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
                            // Both the entity and the logic class are named after the table, so
                            // the return type is qualified with the entity namespace to refer to
                            // the entity rather than this class.
                            sb.AppendFormat("    public{3} {0}.{1} Select({2})", obj.MapItem.Namespace, tableName, string.Join(",", paramNames.ToArray()),staticValue);
                            sb.AppendLine();
                            sb.AppendLine("    {");
                            sb.AppendLine(string.Format("        {0}.{1} result = null;",obj.MapItem.Namespace, tableName));
                            sb.AppendLine("        var param = new []{");
                            sb.Append(string.Join("," + Environment.NewLine, paramSets.ToArray()));
                            sb.AppendLine();
                            sb.AppendLine("        };");
                            sb.AppendLine(string.Join(Environment.NewLine, valueSets.ToArray()));
                            if (!ConnectionInParam)
                            {
                                sb.AppendFormat("        using (var db = new {0}())",factory);
                                sb.AppendLine();
                                sb.AppendLine("        {");
                            }
                            sb.AppendLine(string.Format("            var sql = \"SELECT * FROM {0} WHERE {1}\";", tableName, string.Join(" AND ", where.ToArray())));
                            // GetRow is given the entity type and the same parameter array; the
                            // method returns whatever it yields, starting from null.
                            sb.AppendLine(string.Format("            result = db.GetRow<{0}.{1}>(sql, false,param);",obj.MapItem.Namespace, tableName));
                            if (!ConnectionInParam)
                            {
                                sb.AppendLine("        };");
                            }
                            sb.AppendLine("        return result;");
                            sb.AppendLine("    }");
                            // Exactly one key parameter, plus db when the connection is passed in,
                            // means the key has a single column. Only then is a SelectList taking
                            // an array of keys emitted.
                            if (paramNames.Count == (ConnectionInParam ? 2 : 1))
                            {
                                // The two SelectList variants differ only in where db comes from:
                                // a parameter in this one, a using block in the other.
                                if (ConnectionInParam)
                                {
                                    sb.AppendLine();
                                    sb.AppendLine();
                                    sb.AppendLine("    ///<summary>");
                                    sb.AppendLine("    ///Select List By Primary Key");
                                    sb.AppendLine("    ///</summary>");
                                    sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
                                    sb.AppendFormat("    public{3} List<{0}.{1}> SelectList({4} db,{2})", obj.MapItem.Namespace, tableName, keyParm, staticValue, factory);
                                    sb.AppendLine();
                                    sb.AppendLine("    {");
                                    sb.AppendLine(string.Format("        List<{0}.{1}> result = null;", obj.MapItem.Namespace, tableName));
                                    sb.AppendLine("        ");
                                    if (keyinteger)
                                    {
                                        // For numeric keys, the generated code passes the key
                                        // array with "," to ArrayToString and splices its result
                                        // between "in (" and ")".
                                        sb.AppendLine(string.Format("            var keys = Jalnevia.ConvertHelper.ArrayToString<{0}>({1}s,\",\");", keyType, paramName));
                                    }
                                    else
                                    {
                                        // For non-numeric keys, each item is converted with
                                        // Convert.ToString and passed through db.InjectReplace
                                        // inside a generated lambda; the braces are supplied as
                                        // format arguments.
                                        sb.AppendLine(string.Format("            var keys = Jalnevia.ConvertHelper.ArrayToString<{0}>({1}s, item => {2} return db.InjectReplace(Convert.ToString( item ) ); {3});", keyType, paramName, '{', '}'));
                                    }
                                    // This SQL is built by concatenation at run time, so GetList
                                    // below is called with no parameter array.
                                    sb.AppendLine(string.Format("            var sql = string.Concat(\"SELECT * FROM {0} WHERE {1} in (\",keys,\")\");", tableName, key));
                                    sb.AppendLine(string.Format("            result = db.GetList<{0}.{1}>(sql, false);", obj.MapItem.Namespace, tableName));
                                    sb.AppendLine("        return result;");
                                    sb.AppendLine("    }");
                                    
                                }
                                else
                                {
                                    sb.AppendLine();
                                    sb.AppendLine();
                                    sb.AppendLine("    ///<summary>");
                                    sb.AppendLine("    ///Select List By Primary Key");
                                    sb.AppendLine("    ///</summary>");
                                    sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
                                    sb.AppendFormat("    public{3} List<{0}.{1}> SelectList({2})", obj.MapItem.Namespace, tableName, keyParm,staticValue);
                                    sb.AppendLine();
                                    sb.AppendLine("    {");
                                    sb.AppendLine(string.Format("        List<{0}.{1}> result = null;", obj.MapItem.Namespace, tableName));
                                    sb.AppendLine("        ");
                                    sb.AppendFormat("        using (var db = new {0}())", factory);
                                    sb.AppendLine();
                                    sb.AppendLine("        {");
                                    if (keyinteger)
                                    {
                                        sb.AppendLine(string.Format("            var keys = Jalnevia.ConvertHelper.ArrayToString<{0}>({1}s,\",\");", keyType,paramName));
                                    }
                                    else
                                    {
                                        sb.AppendLine(string.Format("            var keys = Jalnevia.ConvertHelper.ArrayToString<{0}>({1}s, item => {2} return db.InjectReplace(Convert.ToString( item ) ); {3});", keyType, paramName, '{', '}'));
                                    }
                                    sb.AppendLine(string.Format("            var sql = string.Concat(\"SELECT * FROM {0} WHERE {1} in (\",keys,\")\");", tableName, key));
                                    sb.AppendLine(string.Format("            result = db.GetList<{0}.{1}>(sql, false);", obj.MapItem.Namespace, tableName));
                                    sb.AppendLine("        };");
                                    sb.AppendLine("        return result;");
                                    sb.AppendLine("    }");
                                }
                            }
                        }
                    }
                }
            }
            // These close the logic class and its namespace, opened only under the same
            // LogicNamespace test.
            if (!string.IsNullOrEmpty(obj.MapItem.LogicNamespace))
            {
                sb.AppendLine("}");
                sb.AppendLine("}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Change Paramater Name Case
        /// </summary>
        /// <param name="parameterName">ParameterName</param>
        /// <returns></returns>
        public static string ChangeParameterName(string parameterName)
        {
            // Null or empty input is returned unchanged rather than throwing.
            if (string.IsNullOrEmpty(parameterName)) return parameterName;
            // A one-character name is lowercased entirely, e.g. "X" becomes "x".
            if (parameterName.Length == 1) return parameterName.ToLower();
            // Only the first character is lowercased, using the current culture: "OrderId" becomes
            // "orderId" and "ID" becomes "iD".
            return parameterName[0].ToString().ToLower() + parameterName.Substring(1);
        }
        /// <summary>
        /// build procedure function
        /// </summary>
        /// <param name="obj">IObject</param>
        /// <param name="procedureName">function name or procedure name</param>
        /// <param name="tableName">return Type Name</param>
        /// <param name="returnType">return Type</param>
        /// <returns>function source code</returns>
        public static string BuildProcedure(Code.IObject obj, string procedureName, string tableName,Code.ProcedureReturnType returnType)
        {
            var sb = new StringBuilder();
            string paramName = string.Empty;
            List<string> paramNames = new List<string>();
            List<string> paramDesps = new List<string>();
            List<string> paramSets = new List<string>();
            List<string> valueSets = new List<string>();
            List<string> initDirection = new List<string>();
            List<string> outValue = new List<string>();
            int sets = 0;
            string paramValue = string.Empty;
            string paramKey = string.Empty;
            string factory = obj.MapItem.Factory;
            // Single quotes are doubled before the lookup, as in SQL literal escaping, so "a'b" is
            // passed as "a''b".
            var procedures = obj.GetProcedures(procedureName.Replace("'", "''"));
            // When no procedure matches, the method returns the text "Not Find" instead of source
            // code; callers see a string either way.
            if (procedures == null || procedures.Count == 0)
            {
                return "Not Find";
            }
            // Only the first procedure returned is used; any further matches are ignored.
            var proc = procedures[0];
            if (ConnectionInParam)
            {
                paramNames.Add(string.Format("{0} db", factory));
                paramDesps.Add(string.Format("    ///<param name=\"db\">db connection</param>"));
            }
            foreach (var param in proc.Parameters)
            {
                // Every "@" and "?" in the name is removed, not just a leading one. "@CustomerId"
                // becomes "CustomerId", and then "customerId" as the C# parameter.
                paramKey = param.Name.Replace("@", "").Replace("?","");
                paramName = ChangeParameterName(paramKey);
                paramDesps.Add(string.Format("    ///<param name=\"{0}\">{1}</param>", paramName, paramKey));
                // The provider parameter is created with the stripped name and the parameter's
                // database type.
                paramSets.Add(string.Format("           {0}", obj.CreateParameter(paramKey,param.FieldType)));
                // Output parameters become out arguments in the signature and get their Direction
                // set. Their values are cast back after the call, e.g. "total =
                // (int)param[2].Value;".
                if (param.IsOutput)
                {
                    paramNames.Add(string.Format("out {0} {1}", param.DataType, paramName));
                    // Output parameters are only read back after the call.
                    initDirection.Add(string.Format("        param[{0}].Direction=System.Data.ParameterDirection.Output;", sets));
                    outValue.Add(string.Format("            {0} = ({1})param[{2}].Value;", paramName, param.DataType, sets));
                }
                else
                {
                    paramNames.Add(string.Format("{0} {1}", param.DataType, paramName));
                    // Only input parameters get a value before the call.
                    valueSets.Add(string.Format("        param[{0}].Value={1};", sets, paramName));
                }
                sets++;
            }
            sb.AppendLine("    ///<summary>");
            sb.AppendLine("    ///Execute Procedure  " + proc.Name);
            sb.AppendLine("    ///</summary>");
            sb.AppendLine(string.Join(Environment.NewLine, paramDesps.ToArray()));
            // The signature's return type follows returnType. Any value not listed falls to the
            // default and returns int, from Execute's result.
            switch (returnType)
            {
                case Code.ProcedureReturnType.Row:
                    sb.AppendFormat("    public {2} {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()),tableName);
                    break;
                case Code.ProcedureReturnType.List:
                    sb.AppendFormat("    public List<{2}> {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()), tableName);
                    break;
                case Code.ProcedureReturnType.ListArray:
                    sb.AppendFormat("    public Lists<{2}>[] {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()), tableName);
                    break;
                case Code.ProcedureReturnType.Scalar:
                    sb.AppendFormat("    public object {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()));
                    break;
                case Code.ProcedureReturnType.Nothing:
                    sb.AppendFormat("    public void {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()));
                    break;
                default:
                    sb.AppendFormat("    public int {0}({1})", proc.Name, string.Join(",", paramNames.ToArray()));
                    break;
            }

            sb.AppendLine();
            sb.AppendLine("    {");
            // The param array is declared only when the procedure has parameters. With none, the
            // generated calls pass no param.
            string paramArg = paramSets.Count > 0 ? ",param" : "";
            // Only a non-empty parameter list produces the array; paramArg keeps the generated
            // calls consistent with whether it exists.
            if (paramSets.Count > 0)
            {
                sb.AppendLine("        var param = new []{");
                sb.Append(string.Join("," + Environment.NewLine, paramSets.ToArray()));
                sb.AppendLine();
                sb.AppendLine("        };");
            }
            sb.AppendLine();
            // valueSets can be empty when all parameters are output parameters, which leaves only
            // a blank line here.
            sb.AppendLine(string.Join(Environment.NewLine, valueSets.ToArray()));
            if (initDirection.Count > 0)
            {
                sb.AppendLine(string.Join(Environment.NewLine, initDirection.ToArray()));
            }
            if (!ConnectionInParam)
            {
                sb.AppendFormat("        using (var db = new {0}())", factory);
                sb.AppendLine();
                sb.AppendLine("        {");
            }
            // The call mirrors the signature: GetRow, GetList, GetLists, GetScalar or Execute,
            // each given the procedure name with true and, when present, the param array.
            switch (returnType)
            {
                case Code.ProcedureReturnType.Row:
                    sb.AppendLine(string.Format("            var result = db.GetRow<{1}>(\"{0}\",true{2});", proc.Name, tableName, paramArg));
                    break;
                case Code.ProcedureReturnType.List:
                    sb.AppendLine(string.Format("            var result = db.GetList<{1}>(\"{0}\",true{2});", proc.Name, tableName, paramArg));
                    break;
                case Code.ProcedureReturnType.ListArray:
                    sb.AppendLine(string.Format("            var result = db.GetLists<{1}>(\"{0}\",true{2});", proc.Name, tableName, paramArg));
                    break;
                case Code.ProcedureReturnType.Scalar:
                    sb.AppendLine(string.Format("            var result = db.GetScalar(\"{0}\",true{1});", proc.Name, paramArg));
                    break;
                case Code.ProcedureReturnType.Nothing:
                    sb.AppendLine(string.Format("            db.Execute(\"{0}\",true{1});", proc.Name, paramArg));
                    break;
                default:
                    sb.AppendLine(string.Format("            var result = db.Execute(\"{0}\",true{1});", proc.Name, paramArg));
                    break;
            }
            // Out values are copied inside the using block, after the call and before db is
            // disposed.
            if (outValue.Count > 0)
            {
                sb.AppendLine(string.Join(Environment.NewLine, outValue.ToArray()));
            }
            // Only the Nothing case is void, so every other return type gets "return result;".
            if (returnType != Code.ProcedureReturnType.Nothing)
            {
                sb.AppendLine("            return result;");
            }
            if (!ConnectionInParam)
            {
                sb.AppendLine("        };");
            }
            sb.AppendLine("    }");
            return sb.ToString();
        }

        /// <summary>
        /// The instance constructor does nothing; every member of Helper is static.
        /// </summary>
        public Helper()
        {
        }
    }
}
