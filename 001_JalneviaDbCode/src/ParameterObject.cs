/*
 * Describes one procedure parameter, whose DataType is derived from FieldType through the
 * Helper.TYPES lookup.
 */
namespace Jalnevia.Db.Code
{
    public class ParameterObject
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public int Length { get; set; }
        public bool IsOutput { get; set; }
        private string fieldType;
        public string FieldType
        {
            get { return fieldType; }
            set {
                fieldType = value;
                // Setting FieldType overwrites any DataType assigned earlier; a null or empty
                // lookup result falls back to object.
                DataType = Helper.TYPES[fieldType];
                if (string.IsNullOrEmpty(DataType))
                {
                    DataType = "object";
                }
            }
        }
    }
}
