/*
 * Holds one index as the schema readers report it: its name, whether it is the primary key, and
 * its column names. The SQL Server reader may add a " DESC" suffix to a column name for a
 * descending key.
 */
namespace Jalnevia.Db.Code
{
    /// <summary>
    /// 索引信息
    /// </summary>
    public class IndexObject
    {
        private string _IndexName;
        private string[] _Columns;
        private bool _PrimaryKey;
        /// <summary>
        /// 索引名
        /// </summary>
        public string IndexName
        {
            get { return _IndexName; }
            set { _IndexName = value; }
        }
        /// <summary>
        /// 索引列集合
        /// </summary>
        public string[] Columns
        {
            get { return _Columns; }
            set { _Columns = value; }
        }
        /// <summary>
        /// 是否是主键
        /// </summary>
        public bool PrimaryKey
        {
            get { return _PrimaryKey; }
            set { _PrimaryKey = value; }
        }
    }
}
