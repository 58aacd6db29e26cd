/*
 * Manages app store records for an application in the auth database: creating defaults, inserting,
 * updating, deleting, and looking them up by application, id, name or guid. Each public method
 * builds a stored procedure command on the inherited _database. The lookups load results into a
 * DataTable named "AppStore" and turn each row into an AppStore through the private GetAppStore
 * mapper. The mapper always reads id, mode and name, and fills the other properties only when the
 * result set has that column, so procedures may return different column sets. Each failure is
 * logged with this class's name as the layer and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppStoreDA : BaseDataAccess
    {
        public AppStoreDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Asks the procedure to insert the default stores for the application. Nothing is
        /// returned, so a caller must reload the stores to see them.
        /// </summary>
        public void CreateDefaults(int applicationId)
        {
            try
            {
                var spName = "auth.spInsDefaultAppStoreByApplication";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@ApplicationId", DbType.Int32, applicationId);
                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spInsDefaultAppStoreByApplication";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Deletes the store by id and reads no result back, so this method reports nothing about
        /// how many rows were removed.
        /// </summary>
        public void DeleteAppStore(int appStoreId)
        {
            try
            {
                DbCommand cmd = _database.GetStoredProcCommand("auth.spDelAppStore");
                _database.AddInParameter(cmd, "@AppStoreId", DbType.Int32, appStoreId);
                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spDelAppStore";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Returns one AppStore per row, in the order the procedure returns them. An empty result
        /// gives an empty list, not null.
        /// </summary>
        public List<AppStore> GetAppStores(int applicationId)
        {
            try
            {
                DbCommand cmd = _database.GetStoredProcCommand("auth.spGetAppStore");
                _database.AddInParameter(cmd, "@ApplicationId", DbType.Int32, applicationId);
                DataSet ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppStore");
                DataTable dt = ds.Tables["AppStore"];
                List<AppStore> store = new List<AppStore>();
                foreach (DataRow row in dt.Rows)
                    store.Add(GetAppStore(row));

                return store;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spGetAppStore";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        public AppStore GetByGuid(Guid guid)
        {
            // Declared outside the try so the catch block can put the procedure name in the log
            // message.
            var spName = string.Empty;
            try
            {
                spName = "auth.spGetAppStoreByGuid";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "StoreGuid", DbType.Guid, guid);
                DataSet ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppStore");
                DataTable dt = ds.Tables["AppStore"];
                // No row gives null; otherwise only the first row is mapped, and any further rows
                // are ignored.
                if (dt.Rows.Count == 0) return null;
                return GetAppStore(dt.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute {spName}";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Same pattern as the guid lookup: null when no store has this id, otherwise the first
        /// returned row.
        /// </summary>
        public AppStore GetUserStoreById(int appStoreId)
        {
            try
            {
                DbCommand cmd = _database.GetStoredProcCommand("auth.spGetAppStoreById");
                _database.AddInParameter(cmd, "@AppStoreId", DbType.Int32, appStoreId);
                DataSet ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppStore");
                DataTable dt = ds.Tables["AppStore"];
                if (dt.Rows.Count == 0) return null;
                return GetAppStore(dt.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spGetAppStoreById";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Looks up a store by name within one application, returning null when nothing matches and
        /// the first row otherwise.
        /// </summary>
        public AppStore GetUserStoreByName(int applicationId, string name)
        {
            try
            {
                DbCommand cmd = _database.GetStoredProcCommand("auth.spGetAppStoreByName");
                _database.AddInParameter(cmd, "@Name", DbType.String, name);
                _database.AddInParameter(cmd, "@ApplicationId", DbType.String, applicationId);
                DataSet ds = new DataSet();
                _database.LoadDataSet(cmd, ds, "AppStore");
                DataTable dt = ds.Tables["AppStore"];
                if (dt.Rows.Count == 0) return null;
                return GetAppStore(dt.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spGetAppStoreByName";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        public int SaveAppStore(AppStore store)
        {
            try
            {
                var spName = "auth.spInsAppStore";
                DbCommand cmd = _database.GetStoredProcCommand(spName);
                // Setup to get back new id.
                _database.AddOutParameter(cmd, "@AppStoreId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "@ApplicationId", DbType.Int32, store.ApplicationId);
                _database.AddInParameter(cmd, "@AppPasswordPolicyId", DbType.Int32, store.AppPasswordPolicyId);
                _database.AddInParameter(cmd, "@Name", DbType.String, store.Name);
                _database.AddInParameter(cmd, "@Mode", DbType.Int32, store.Mode);
                // The minute values and the option are sent as Byte parameters, an unsigned 8-bit
                // type, so they must fit in 0 to 255.
                _database.AddInParameter(cmd, "@SessionTimeoutMinute", DbType.Byte, store.SessionTimeoutMinutes);
                _database.AddInParameter(cmd, "@ForgotPasswordOption", DbType.Byte, store.ForgotPasswordOption);
                _database.AddInParameter(cmd, "@ForgotPasswordURL", DbType.String, store.ForgotPasswordURL);
                _database.AddInParameter(cmd, "@TokenExpirationMinutes", DbType.Byte, store.TokenExpirationMinutes);

                // If the procedure leaves the output NULL, the unboxing int cast below throws, and
                // that exception is logged and rethrown.
                _database.ExecuteNonQuery(cmd);
                // The store procedure populated this.
                return (int)cmd.Parameters["@AppStoreId"].Value;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spInsAppStore";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Updates the policy, session timeout, forgot-password and token settings of an existing
        /// store. Name, Mode and ApplicationId are not sent, so they cannot be changed here.
        /// </summary>
        public int UpdateAppStore(AppStore appStore)
        {
            try
            {
                DbCommand cmd = _database.GetStoredProcCommand("auth.spUpdAppStore");
                _database.AddInParameter(cmd, "@AppStoreId", DbType.Int32, appStore.AppStoreId);
                _database.AddInParameter(cmd, "@AppPasswordPolicyId", DbType.Int32, appStore.AppPasswordPolicyId);
                _database.AddInParameter(cmd, "@SessionTimeoutMinute", DbType.Byte, appStore.SessionTimeoutMinutes);
                _database.AddInParameter(cmd, "@ForgotPasswordOption", DbType.Byte, appStore.ForgotPasswordOption);
                _database.AddInParameter(cmd, "@ForgotPasswordURL", DbType.String, appStore.ForgotPasswordURL);
                _database.AddInParameter(cmd, "@TokenExpirationMinutes", DbType.Byte, appStore.TokenExpirationMinutes);
                // The ReturnValue direction captures the procedure's RETURN status, which can only
                // be read after execution. That status becomes this method's result; its meaning
                // is defined by the procedure.
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);
                _database.ExecuteNonQuery(cmd);

                return (int)cmd.Parameters["@ReturnStatus"].Value;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute auth.spUpdAppStore";
                log.Exception = ex;
                log.Layer = typeof(AppStoreDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }

        /// <summary>
        /// Maps one result row to an AppStore. Optional columns that a procedure does not return
        /// leave their properties at the defaults from object creation.
        /// </summary>
        private AppStore GetAppStore(DataRow dataRow)
        {
            // AppStoreId and Mode are read unconditionally, so every procedure feeding this mapper
            // must return them. Mode is unboxed as byte, which needs a tinyint column; a boxed int
            // would throw InvalidCastException. A NULL Name becomes null.
            AppStore store =
            new AppStore
            {
                AppStoreId = (int)dataRow["AppStoreId"],
                Mode = (byte)dataRow["Mode"],
                Name = dataRow["Name"] is DBNull ? null : (string)dataRow["Name"],
            };

            if (dataRow.Table.Columns.Contains("AppPasswordPolicyId"))
                store.AppPasswordPolicyId = dataRow["AppPasswordPolicyId"] is DBNull ? (int?)null : (int)dataRow["AppPasswordPolicyId"];

            if (dataRow.Table.Columns.Contains("AppPasswordPolicyName"))
                store.AppPasswordPolicyName = (string)dataRow["AppPasswordPolicyName"];

            // The column is unboxed as int and then converted: 0 gives false, and any other value,
            // such as 1 or 2, gives true.
            if (dataRow.Table.Columns.Contains("InUse"))
                store.InUse = Convert.ToBoolean((int)dataRow["InUse"]);

            if (dataRow.Table.Columns.Contains("SessionTimeoutMinute"))
                store.SessionTimeoutMinutes = (byte)dataRow["SessionTimeoutMinute"];

            // The option is stored as a tinyint. It is unboxed as byte and then converted to the
            // enum; for example, 1 becomes the enum member with value 1.
            if (dataRow.Table.Columns.Contains("ForgotPasswordOption"))
                store.ForgotPasswordOption = dataRow["ForgotPasswordOption"] is DBNull ? (Models.Enum.ForgotPasswordOption?)null : (Models.Enum.ForgotPasswordOption)(byte)dataRow["ForgotPasswordOption"];

            if (dataRow.Table.Columns.Contains("ForgotPasswordURL"))
                store.ForgotPasswordURL = dataRow["ForgotPasswordURL"].ToString();

            if (dataRow.Table.Columns.Contains("TokenExpirationMinutes"))
                store.TokenExpirationMinutes = dataRow["TokenExpirationMinutes"] is DBNull ? (byte?)null : (byte)dataRow["TokenExpirationMinutes"];

            if (dataRow.Table.Columns.Contains("PasswordPolicyGuid"))
                store.AppPasswordPolicyGuid = dataRow["PasswordPolicyGuid"] is DBNull ? (Guid?)null : (Guid)dataRow["PasswordPolicyGuid"];

            // A returned StoreGuid column must be non-NULL, because the direct Guid cast throws on
            // DBNull, unlike the policy guid above.
            if (dataRow.Table.Columns.Contains("StoreGuid"))
                store.StoreGuid = (Guid)dataRow["StoreGuid"];

            return store;
        }
    }
}
