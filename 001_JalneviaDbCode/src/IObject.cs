/*
 * Declares a disposable contract for reading database schema through a DbConnection and formatting
 * parameters, plus an enum of procedure return shapes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Jalnevia.Db.Code
{
    public interface IObject : IDisposable
    {
        MapItem MapItem { get; set; }
        List<string> GetTables();
        List<ProcedureObject> GetProcedures(string name);
        List<FiledObject> GetFileds(string tablename);
        List<IndexObject> GetIndex(string tablename);
        DbConnection Connection { get; }
        string CreateParameter(string name, string datatype);
        string ParameterChar { get; }
    }
    public enum ProcedureReturnType
    {
        /// <summary>
        /// Pinned to zero, so a default ProcedureReturnType value means Nothing.
        /// </summary>
        Nothing = 0,
        AffectCount,
        Scalar,
        Row,
        List,
        ListArray
    }
}
