/*
 * Reads and writes application-area creation modes by calling stored procedures through the
 * `_database` object inherited from `BaseDataAccess`, whose constructor receives
 * "PowerCampus.Auth". The write methods (create, create defaults, update, delete) turn an output
 * or return-value parameter into a bool that is true only when the value is greater than zero. The
 * read methods load a DataSet and pass it to two private mappers. The table-level mapper walks
 * every row, and the row-level mapper fills an AppAreaCreationMode from whichever columns the
 * procedure returned. Every public method logs any exception as a LogDetail that names the
 * procedure, then rethrows it, so a failure reaches the caller as an exception rather than as
 * false.
 */
namespace Tormevo.PowerCampus.Administration.DataAccess
{
    using Tormevo.PowerCampus.Administration.Models;
    using Tormevo.PowerCampus.Logger;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Class AppAreaCreationModeDA
    /// </summary>
    /// <seealso cref="BaseDataAccess" />
    public class AppAreaCreationModeDA : BaseDataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppAreaCreationModeDA"/> class.
        /// </summary>
        public AppAreaCreationModeDA()
            : base("PowerCampus.Auth")
        {
        }

        /// <summary>
        /// Create AppAreaCreationMode.
        /// </summary>
        /// <param name="appAreaCreationMode">The application area creation mode.</param>
        /// <returns></returns>
        public bool Create(AppAreaCreationMode appAreaCreationMode)
        {
            // The procedure name is declared outside the try so the catch block can put it in the
            // log message. It is assigned as the first step inside the try, so any later failure
            // names the procedure.
            var spName = string.Empty;
            try
            {
                spName = "auth.spInsAppAreaCreationMode";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                // The procedure fills this output parameter with the new row's id, and the return
                // line reads it only after ExecuteNonQuery. If the value comes back as DBNull, the
                // int cast throws InvalidCastException, which the catch logs and rethrows.
                _database.AddOutParameter(cmd, "@AppAreaCreationModeId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "@AppAreaId", DbType.Int32, appAreaCreationMode.AppAreaId);
                _database.AddInParameter(cmd, "@Name", DbType.String, appAreaCreationMode.Name);
                _database.AddInParameter(cmd, "@CreationAppStoreId", DbType.Int32, appAreaCreationMode.CreationAppStoreId);
                _database.AddInParameter(cmd, "@AuthenticationAppStoreId", DbType.Int32, appAreaCreationMode.AuthenticationAppStoreId);
                // A null UserNameFormat is sent as an empty string, so the parameter never carries
                // a null value.
                _database.AddInParameter(cmd, "@UserNameFormat", DbType.String, appAreaCreationMode.UserNameFormat ?? String.Empty);
                _database.AddInParameter(cmd, "@DefaultRoleId", DbType.Int32, appAreaCreationMode.DefaultRoleId);
                _database.ExecuteNonQuery(cmd);
                // True for any positive id, for example 12. A result of 0 or less gives false
                // without any exception.
                return (int) cmd.Parameters["@AppAreaCreationModeId"].Value > 0;
            }
            catch (Exception ex)
            {
                // The message combines the procedure name with the exception text, and Layer
                // records this class's full type name so log entries can be traced back to it.
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers never get a bool result from a failed call.
                throw;
            }
        }

        /// <summary>
        /// Create AppAreaCreationMode's Default configurations.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <returns></returns>
        public bool CreateDefaults(int applicationId)
        {
            var spName = string.Empty;
            try
            {
                // Inserts the default creation-mode rows for a whole application, taking only its
                // id. No AppAreaCreationMode object is involved.
                spName = "auth.spInsDefaultAppAreaCreationModeByApplication";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@ApplicationId", DbType.Int32, applicationId);
                // A ReturnValue parameter captures the integer the procedure returns, not a result
                // set. The method treats any value above zero as success.
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue,
                    null, DataRowVersion.Default, null);
                _database.ExecuteNonQuery(cmd);
                return (int) cmd.Parameters["@ReturnStatus"].Value > 0;
            }
            catch (Exception ex)
            {
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Delete AppAreaCreationMode.
        /// </summary>
        /// <param name="appAreaCreationModeId">The application area creation mode identifier.</param>
        /// <returns></returns>
        public bool Delete(int appAreaCreationModeId)
        {
            var spName = string.Empty;
            try
            {
                // Deletion is by id alone. Whether the procedure returns a positive status for an
                // id that does not exist is decided in the database, not here.
                spName = "auth.spDelAppAreaCreationMode";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@AppAreaCreationModeId", DbType.Int32, appAreaCreationModeId);
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue,
                    null, DataRowVersion.Default, null);
                _database.ExecuteNonQuery(cmd);
                // Same rule as the other writes: for example, a return of 1 gives true, and a
                // return of 0 or -1 gives false.
                return (int) cmd.Parameters["@ReturnStatus"].Value > 0;
            }
            catch (Exception ex)
            {

                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Gets the application area creation mode by application area identifier.
        /// </summary>
        /// <param name="appAreaId">The application area identifier.</param>
        /// <returns></returns>
        public List<AppAreaCreationMode> GetByAppAreaId(int appAreaId)
        {
            var spName = string.Empty;
            try
            {
                // The result table is named "AppAreaCreationMode", the exact name the table-level
                // mapper looks up. A different name here would make the mapper find no table and
                // return an empty list.
                spName = "auth.spGetAppAreaCreationModeByArea";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "AppAreaId", DbType.Int32, appAreaId);
                var ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppAreaCreationMode");
                // The area id is passed on so that rows without an AppAreaId column still receive
                // it. For example, calling GetByAppAreaId(7) fills AppAreaId = 7 on each such row.
                return GetAppAreaCreationMode(appAreaId, ds);
            }
            catch (Exception ex)
            {
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Gets the application area creation modes by Guid.
        /// </summary>
        /// <param name="guid">The Guid.</param>
        /// <returns></returns>
        public AppAreaCreationMode GetByGuid(Guid guid)
        {
            var spName = string.Empty;
            try
            {
                spName = "auth.spGetAppAreaCreationModeByGuid";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                // Looks up a single mode by its guid. The parameter name must match the
                // procedure's own parameter name.
                _database.AddInParameter(cmd, "@AreaCreationModeGuid", DbType.Guid, guid);
                var ds = new DataSet();
                // This table name is read back directly on the next line instead of through the
                // table-level mapper, so the two names must stay equal.
                _database.LoadDataSet(cmd, ds, "AppStore");
                var dataTable = ds.Tables["AppStore"];
                // With no rows the method returns null instead of throwing. When several rows come
                // back, only the first is mapped.
                if (dataTable.Rows.Count==0)
                    return null;
                // Passing 0 means the mode's AppAreaId comes only from an AppAreaId column. If the
                // result lacks that column, AppAreaId stays 0.
                return GetAppAreaCreationMode(0, dataTable.Rows[0]);
            }
            catch (Exception ex)
            {
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        /// <summary>
        /// Gets the application area creation mode by identifier.
        /// </summary>
        /// <param name="appAreaCreationModeId">The application area creation mode identifier.</param>
        /// <returns></returns>
        public List<AppAreaCreationMode> GetById(int appAreaCreationModeId)
        {
            var spName = string.Empty;
            try
            {
                spName = "auth.spGetAppAreaCreationModeById";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@AppAreaCreationModeId", DbType.Int32, appAreaCreationModeId);
                var ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppAreaCreationMode");
                // Returns a list even though it looks up one id. It is empty when nothing matches,
                // and rows without an AppAreaId column get AppAreaId 0.
                return GetAppAreaCreationMode(0, ds);
            }
            catch (Exception ex)
            {
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Update AppAreaCreationMode.
        /// </summary>
        /// <param name="appAreaCreationMode">The application area creation mode.</param>
        /// <returns></returns>
        public bool Update(AppAreaCreationMode appAreaCreationMode)
        {
            var spName = string.Empty;
            try
            {
                spName = "auth.spUpdAppAreaCreationMode";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                // Unlike Create, no AppAreaId parameter is sent, so Update cannot move a mode to
                // another area. The row is identified by AppAreaCreationModeId.
                _database.AddInParameter(cmd, "@AppAreaCreationModeId", DbType.Int32, appAreaCreationMode.AppAreaCreationModeId);
                _database.AddInParameter(cmd, "@Name", DbType.String, appAreaCreationMode.Name);
                _database.AddInParameter(cmd, "@CreationAppStoreId", DbType.Int32, appAreaCreationMode.CreationAppStoreId);
                _database.AddInParameter(cmd, "@AuthenticationAppStoreId", DbType.Int32, appAreaCreationMode.AuthenticationAppStoreId);
                // Null UserNameFormat is sent as an empty string, matching Create.
                _database.AddInParameter(cmd, "@UserNameFormat", DbType.String, appAreaCreationMode.UserNameFormat ?? String.Empty);
                _database.AddInParameter(cmd, "@DefaultRoleId", DbType.Int32, appAreaCreationMode.DefaultRoleId);
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue,
                    null, DataRowVersion.Default, null);
                _database.ExecuteNonQuery(cmd);
                // Success requires the procedure to return a positive status, for example the
                // number of rows changed or a fixed code. Zero gives false.
                return (int) cmd.Parameters["@ReturnStatus"].Value > 0;
            }
            catch (Exception ex)
            {
                var logDetail = new  LogDetail
                {
                    Message = "Unable to execute " + spName + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaCreationModeDA).FullName,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Gets the application area creation mode.
        /// </summary>
        /// <param name="appAreaId">The application area identifier.</param>
        /// <param name="dataSet">The <see cref="DataSet" /> instance that contains the data.</param>
        /// <returns></returns>
        private List<AppAreaCreationMode> GetAppAreaCreationMode(int appAreaId, DataSet dataSet)
        {
            var appAreaCreationModes = new List<AppAreaCreationMode>();
            // The table name must match the name given to LoadDataSet. When that table is absent,
            // the method returns an empty list, never null.
            var dataTable = dataSet.Tables["AppAreaCreationMode"];
            if (dataTable != null)
            {
                appAreaCreationModes = new List<AppAreaCreationMode>();
                // Rows are mapped in the order the procedure returned them, and each row receives
                // the same fallback area id.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    appAreaCreationModes.Add(GetAppAreaCreationMode(appAreaId, dataRow));
                }
            }
            return appAreaCreationModes;
        }

        /// <summary>
        /// Gets the application area creation mode.
        /// </summary>
        /// <param name="appAreaId">The application area identifier.</param>
        /// <param name="dataRow">The <see cref="DataRow" /> instance that contains the data.</param>
        /// <returns></returns>
        private AppAreaCreationMode GetAppAreaCreationMode(int appAreaId, DataRow dataRow)
        {
            // PasswordPolicy is created up front so the policy columns below can set its fields
            // without a null check. Callers therefore always receive a non-null PasswordPolicy,
            // holding default values when the result has no policy columns.
            var appAreaCreationMode = new AppAreaCreationMode()
            {
                PasswordPolicy = new AppPasswordPolicy()
            };

            // Every column is optional because this mapper serves procedures that return different
            // column sets. A field whose column is missing keeps its default value. Apart from the
            // two password-policy columns, a DBNull value in any present column makes its cast
            // throw InvalidCastException.
            if (dataRow.Table.Columns.Contains("DefaultRoleName"))
                appAreaCreationMode.DefaultRoleName = (string)dataRow["DefaultRoleName"];
            if (dataRow.Table.Columns.Contains("UserNameFormat"))
                appAreaCreationMode.UserNameFormat = (string) dataRow["UserNameFormat"];
            if (dataRow.Table.Columns.Contains("DefaultRoleId"))
                appAreaCreationMode.DefaultRoleId = (int) dataRow["DefaultRoleId"];
            if (dataRow.Table.Columns.Contains("AuthenticationAppStoreId"))
                appAreaCreationMode.AuthenticationAppStoreId = (int) dataRow["AuthenticationAppStoreId"];
            if (dataRow.Table.Columns.Contains("CreationAppStoreId"))
                appAreaCreationMode.CreationAppStoreId = (int) dataRow["CreationAppStoreId"];
            if (dataRow.Table.Columns.Contains("AppAreaCreationModeId"))
                appAreaCreationMode.AppAreaCreationModeId = (int) dataRow["AppAreaCreationModeId"];
            // If the row also carries AppAreaCreationModeGuid, the later check further down
            // overwrites this value. That later name therefore wins when both names are present.
            if (dataRow.Table.Columns.Contains("AreaCreationModeGuid"))
                appAreaCreationMode.AreaCreationModeGuid = (Guid) dataRow["AreaCreationModeGuid"];
            if (dataRow.Table.Columns.Contains("Name"))
                appAreaCreationMode.Name = (string) dataRow["Name"];
            // When both column names are present, CreationStoreName wins and CreationAppStoreName
            // is ignored. The authentication store name below follows the same precedence.
            if (dataRow.Table.Columns.Contains("CreationStoreName"))
                appAreaCreationMode.CreationStoreName = (string) dataRow["CreationStoreName"];
            else if(dataRow.Table.Columns.Contains("CreationAppStoreName"))
                appAreaCreationMode.CreationStoreName = (string)dataRow["CreationAppStoreName"];
            if (dataRow.Table.Columns.Contains("AuthenticationStoreName"))
                appAreaCreationMode.AuthenticationStoreName = (string) dataRow["AuthenticationStoreName"];
            else if (dataRow.Table.Columns.Contains("AuthenticationAppStoreName"))
                appAreaCreationMode.AuthenticationStoreName = (string)dataRow["AuthenticationAppStoreName"];
            // A real AppAreaId column takes precedence over the argument. The argument is used
            // only when the column is absent, for example 7 from GetByAppAreaId(7) or 0 from
            // GetById.
            if (dataRow.Table.Columns.Contains("AppAreaId"))
                appAreaCreationMode.AppAreaId = (int) dataRow["AppAreaId"];
            else
                appAreaCreationMode.AppAreaId = appAreaId;
            // A DBNull value means the mode has no password policy. In that case the policy keeps
            // id 0 and the name on the next check becomes an empty string, so callers can test for
            // 0 instead of null.
            if (dataRow.Table.Columns.Contains("AppPasswordPolicyId"))
                appAreaCreationMode.PasswordPolicy.AppPasswordPolicyId = dataRow["AppPasswordPolicyId"] is DBNull ? 0 : (int)dataRow["AppPasswordPolicyId"];
            if (dataRow.Table.Columns.Contains("AppPasswordPolicyName"))
                appAreaCreationMode.PasswordPolicy.Name = dataRow["AppPasswordPolicyName"] is DBNull ? string.Empty : (string)dataRow["AppPasswordPolicyName"];
            // The value is unboxed as a byte, so the column must arrive as a single-byte type
            // holding 0–255 minutes. An int or a DBNull value makes the cast throw.
            if (dataRow.Table.Columns.Contains("SessionTimeoutMinute"))
                appAreaCreationMode.SessionTimeoutMinutes = (byte) dataRow["SessionTimeoutMinute"];
            // The mode's guid also comes under the name AppAreaCreationModeGuid.
            if (dataRow.Table.Columns.Contains("AppAreaCreationModeGuid"))
                appAreaCreationMode.AreaCreationModeGuid = (Guid) dataRow["AppAreaCreationModeGuid"];
            // The store and role guids are copied only when the procedure returns them. Otherwise
            // they stay Guid.Empty.
            if (dataRow.Table.Columns.Contains("CreationStoreGuid"))
                appAreaCreationMode.CreationStoreGuid = (Guid) dataRow["CreationStoreGuid"];
            if (dataRow.Table.Columns.Contains("AuthenticationStoreGuid"))
                appAreaCreationMode.AuthenticationStoreGuid = (Guid) dataRow["AuthenticationStoreGuid"];
            if (dataRow.Table.Columns.Contains("RoleGuid"))
                appAreaCreationMode.RoleGuid = (Guid) dataRow["RoleGuid"];

            // Returns a fully built object even when the row had none of the known columns. In
            // that case every field holds its default value.
            return appAreaCreationMode;
        }
    }
}
