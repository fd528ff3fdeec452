/*
 * Contract of DapperServices: one row, all rows or an affected-row count, for SQL text or a
 * procedure name per commandType.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;

namespace SelveVik.Context
{
    public interface IDapper
    {
        T Get<T>(string sql, DynamicParameters parms, CommandType commandType);
        List<T> GetAll<T>(string sql, DynamicParameters parms, CommandType commandType);
        int Execute(string sql, DynamicParameters parms, CommandType commandType);
        int ExecuteQuery(string sql, DynamicParameters parms, CommandType commandType);
    }
}
