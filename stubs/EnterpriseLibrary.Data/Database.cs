// Stand-in for Enterprise Library's data block (not served by NuGet): own code, handing on to
// MySqlConnector. Only the members this project calls are here, with what the project relies on
// from SQL Server's provider: '@' on parameter names, ReturnValue bound to the procedure's last
// OUT parameter, NULL for a procedure parameter left out, and DbType.String values sent as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private static readonly ConcurrentDictionary<string, List<(string Name, ParameterDirection Direction)>> RoutineParameters = new();

        private readonly string _connectionString;

        /// <summary>
        /// Unlike Enterprise Library, where Database is abstract and its constructor also takes a
        /// DbProviderFactory, this class is concrete, takes only a connection string and always
        /// builds MySqlConnector objects.
        /// </summary>
        public Database(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbConnection CreateConnection() => new MySqlConnection(_connectionString);

        public DbCommand GetStoredProcCommand(string storedProcedureName) =>
            new MySqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };

        public DbCommand GetSqlStringCommand(string query) =>
            new MySqlCommand(query) { CommandType = CommandType.Text };

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value) =>
            AddParameter(command, name, dbType, ParameterDirection.Input, null, DataRowVersion.Default, value);

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, ParameterDirection.Output, null, DataRowVersion.Default, DBNull.Value);
            command.Parameters[command.Parameters.Count - 1].Size = size;
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            // As SqlClient does, a value added as a string is sent as its text.
            if (dbType == DbType.String && value != null && value is not DBNull && value is not string)
                value = Convert.ToString(value, CultureInfo.InvariantCulture);

            var parameter = command.CreateParameter();
            parameter.ParameterName = name.StartsWith("@") ? name : "@" + name;
            parameter.DbType = dbType;
            // MariaDB has no procedure return status: the procedure's OUT parameter takes its place.
            parameter.Direction = direction == ParameterDirection.ReturnValue ? ParameterDirection.Output : direction;
            parameter.SourceColumn = sourceColumn ?? string.Empty;
            parameter.SourceVersion = sourceVersion;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using var connection = Open(command);
            return command.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            AddMissingParameters(command);
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar(DbCommand command)
        {
            using var connection = Open(command);
            return command.ExecuteScalar();
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName)
        {
            using var connection = Open(command);
            using var adapter = new MySqlDataAdapter((MySqlCommand)command);
            adapter.Fill(dataSet, tableName);
        }

        private DbConnection Open(DbCommand command)
        {
            var connection = CreateConnection();
            connection.Open();
            command.Connection = connection;
            AddMissingParameters(command);
            return connection;
        }

        /// <summary>
        /// Passes NULL for each procedure parameter the caller left out, as SQL Server's defaults do.
        /// </summary>
        private void AddMissingParameters(DbCommand command)
        {
            if (command.CommandType != CommandType.StoredProcedure)
                return;

            var routine = command.CommandText;
            // Parameter lists are cached per connection string and procedure for the life of the
            // process, so parameters a procedure gains later are not seen until a restart.
            var parameters = RoutineParameters.GetOrAdd(_connectionString + "|" + routine, _ => ReadParameters(routine));
            foreach (var (name, direction) in parameters)
            {
                if (command.Parameters.Contains("@" + name))
                    continue;
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + name;
                parameter.Direction = direction;
                parameter.Value = DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        private List<(string, ParameterDirection)> ReadParameters(string routine)
        {
            var parts = routine.Split('.');
            var result = new List<(string, ParameterDirection)>();
            using var connection = (MySqlConnection)CreateConnection();
            connection.Open();
            using var command = new MySqlCommand(
                "SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
                "WHERE SPECIFIC_SCHEMA = COALESCE(@schema, DATABASE()) AND SPECIFIC_NAME = @name " +
                "AND ROUTINE_TYPE = 'PROCEDURE' AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION", connection);
            command.Parameters.AddWithValue("@schema", parts.Length > 1 ? parts[0] : null);
            command.Parameters.AddWithValue("@name", parts[parts.Length - 1]);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var mode = reader.GetString(1);
                result.Add((reader.GetString(0), mode == "OUT" ? ParameterDirection.Output : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Input));
            }
            return result;
        }
    }
}
