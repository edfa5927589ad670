namespace Jalnevia.Db.Code
{
    /// <summary>
    /// 字段架构类
    /// </summary>
    public class FiledObject {
        /// <summary>
        /// 字段名称
        /// </summary>
         public string FieldName{get;set;}
        /// <summary>
        /// 是否自动增长
        /// </summary>
        public bool IsIdentity { get; set; }
        private string fieldType;
        /// <summary>
        /// 字段数据类型
        /// </summary>
        public string FieldType {
            get {
                return fieldType;
            }
            set {
                fieldType = value;
                // Helper.TYPES maps the raw database type name to a C# type name; when the lookup
                // yields null or empty, DataType falls back to "object", so DataType is never
                // empty after FieldType is set.
                this.DataType = Helper.TYPES[fieldType];

                if (string.IsNullOrEmpty(this.DataType)) {
                    DataType = "object";
                }
            }
        }
        /// <summary>
        /// 描述信息
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 是否是主键
        /// </summary>
        public bool PrimaryKey { get; set; }
        /// <summary>
        /// 变量数据类型
        /// </summary>
        public string DataType { get; set; }

    }
}
