/*
 * Runs Dapper queries and commands for IDapper, each on its own connection made from the Nornero
 * connection string and disposed when the call returns. The connection is created closed, and
 * Dapper opens it for the call.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SelveVik.Context
{
    public class DapperServices : IDapper
    {
        private readonly ConnectionStringSettings _connection = ConfigurationManager.ConnectionStrings["Nornero"];

        // Under Web API 2 nothing fills the controllers' IConfiguration: the connection comes from Web.config,
        // opened through the ADO.NET provider that its providerName names.
        public DapperServices(IConfiguration config)
        {
        }

        private DbConnection GetDbconnection()
        {
            // The providerName must be a registered ADO.NET invariant name, or GetFactory throws.
            DbConnection db = DbProviderFactories.GetFactory(_connection.ProviderName).CreateConnection();
            db.ConnectionString = _connection.ConnectionString;
            return db;
        }

        public T Get<T>(string sql, DynamicParameters parms, CommandType commandType)
        {
            using (DbConnection db = GetDbconnection())
            {
                // No rows gives default(T), e.g. 0 for int or null for a class; any further rows
                // are ignored.
                return db.QueryFirstOrDefault<T>(sql, parms, commandType: commandType);
            }
        }

        public List<T> GetAll<T>(string sql, DynamicParameters parms, CommandType commandType)
        {
            using (DbConnection db = GetDbconnection())
            {
                // ToList finishes reading before the connection is disposed.
                return db.Query<T>(sql, parms, commandType: commandType).ToList();
            }
        }

        public int Execute(string sql, DynamicParameters parms, CommandType commandType)
        {
            using (DbConnection db = GetDbconnection())
            {
                return db.Execute(sql, parms, commandType: commandType);
            }
        }

        public int ExecuteQuery(string sql, DynamicParameters parms, CommandType commandType)
        {
            // Identical to Execute; both return the affected-row count the provider reports.
            return Execute(sql, parms, commandType);
        }
    }
}
