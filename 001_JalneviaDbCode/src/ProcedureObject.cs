/*
 * Describes one stored procedure by name, together with its parameter list. The name is fixed at
 * construction, and the list starts empty until the reader that creates the object fills it.
 */
using System.Collections.Generic;

namespace Jalnevia.Db.Code
{
    public class ProcedureObject
    {
        public ProcedureObject(string name) {
            this.Name = name;
            this.Parameters = new List<ParameterObject>();
        }

        /// <summary>
        /// 存储过程名称
        /// </summary>
        public string Name
        {
           get;
           private set;
        }

        /// <summary>
        /// 参数集合
        /// </summary>
        public List<ParameterObject> Parameters
        {
            get;
            private set;
        }
    }
}
