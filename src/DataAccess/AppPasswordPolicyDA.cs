/*
 * Reads and writes application password policy records through stored procedures in the auth
 * schema, using the _database object inherited from BaseDataAccess. Each public method builds a
 * stored-procedure command, binds its parameters and runs it. On any exception it logs a LogDetail
 * naming the procedure and this class, then rethrows. The three readers load results into a
 * DataSet table named AppPasswordPolicy. GetAppPasswordPolicies walks that table and hands each
 * row to GetPasswordPolicy for mapping. Save picks the update or insert procedure from the policy
 * id and returns the id of the saved record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppPasswordPolicyDA : BaseDataAccess
    {
        /// <summary>
        /// Every command in this class runs against the connection named PowerCampus.Auth, which is
        /// handed to the base constructor.
        /// </summary>
        public AppPasswordPolicyDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Deletes an Application's Password Policy record.
        /// </summary>
        /// <param name="appPasswordPolicyId"></param>
        public void Delete(int appPasswordPolicyId)
        {
            // Declared before the try so the catch block can put the procedure name in its log
            // message; it is still empty if the failure happens before the name is assigned.
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spDelAppPasswordPolicy";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "@AppPasswordPolicyId", DbType.Int32, appPasswordPolicyId);

                // The affected-row count from ExecuteNonQuery is discarded, so deleting an id that
                // matches nothing is not reported by this method.
                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordPolicyDA).FullName;

                LoggerHelper.LogError(ld);

                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers still see the failure after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Finds all Password Policy or the Password Policy assigned to the application
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public List<AppPasswordPolicy> Get(int applicationId)
        {
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spGetAppPasswordPolicyByApplicationId";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "ApplicationId", DbType.Int32, applicationId);

                var dataSet = new DataSet();
                // The table name given here must match the one GetAppPasswordPolicies looks up in
                // the DataSet, otherwise that lookup finds no table and the mapping fails.
                _database.LoadDataSet(dbCommand, dataSet, "AppPasswordPolicy");

                // Every returned policy gets ApplicationId set to the applicationId argument,
                // because the row mapping does not read it from the result; no rows gives an empty
                // list, not null.
                return GetAppPasswordPolicies(applicationId, dataSet);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordPolicyDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Finds a specific Password Policy by the password policy guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public AppPasswordPolicy GetByGuid(Guid guid)
        {
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spGetPasswordPolicyByGuid";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "PasswordPolicyGuid", DbType.Guid, guid);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppPasswordPolicy");

                // Mapping passes 0 as the application id, so the returned policy has ApplicationId
                // 0. FirstOrDefault gives null when no row matches the guid, and only the first
                // row when several come back.
                return GetAppPasswordPolicies(0, dataSet).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordPolicyDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Finds a specific Password Policy by the password policy id
        /// </summary>
        /// <param name="appPasswordPolicyId"></param>
        /// <returns></returns>
        public AppPasswordPolicy GetById(int appPasswordPolicyId)
        {
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spGetAppPasswordPolicyById";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "AppPasswordPolicyId", DbType.Int32, appPasswordPolicyId);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppPasswordPolicy");

                // As in GetByGuid, the result carries ApplicationId 0, and an id with no row
                // yields null.
                return GetAppPasswordPolicies(0, dataSet).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordPolicyDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Saves or inserts an Application's Password Policy record.
        /// </summary>
        /// <param name="appPasswordPolicy"></param>
        /// <returns></returns>
        public int Save(AppPasswordPolicy appPasswordPolicy)
        {
            string procedureName = string.Empty;

            try
            {
                // A null policy returns -1 without touching the database; procedureName is still
                // empty at this point.
                if (appPasswordPolicy == null)
                    return -1;

                // A positive id marks an existing record to update; otherwise the insert procedure
                // is chosen.
                if (appPasswordPolicy.AppPasswordPolicyId > 0)
                    procedureName = "auth.spUpdAppPasswordPolicy";
                else
                    procedureName = "auth.spInsAppPasswordPolicy";

                var dbCommand = _database.GetStoredProcCommand(procedureName);


                // On insert the procedure receives the owning application and reports the new
                // identity through an output parameter. On update only the existing id is bound,
                // so ApplicationId is not sent.
                if (appPasswordPolicy.AppPasswordPolicyId == 0)
                {
                    _database.AddInParameter(dbCommand, "@ApplicationId", DbType.Int32, appPasswordPolicy.ApplicationId);
                    // The fourth argument of AddOutParameter is the parameter size, and in this
                    // branch the id passed there is 0.
                    _database.AddOutParameter(dbCommand, "@AppPasswordPolicyId", DbType.Int32, appPasswordPolicy.AppPasswordPolicyId);
                }
                else
                {
                    _database.AddInParameter(dbCommand, "@AppPasswordPolicyId", DbType.Int32, appPasswordPolicy.AppPasswordPolicyId);
                }

                _database.AddInParameter(dbCommand, "@Name", DbType.String, appPasswordPolicy.Name);
                // StoreMode is an enum sent as a byte; GetPasswordPolicy reads it back by unboxing
                // a byte and casting it to the enum.
                _database.AddInParameter(dbCommand, "@StoreMode", DbType.Byte, appPasswordPolicy.StoreMode);
                _database.AddInParameter(dbCommand, "@CanChangePassword", DbType.Boolean, appPasswordPolicy.CanChangePassword);
                _database.AddInParameter(dbCommand, "@ChangePasswordUrl", DbType.String, appPasswordPolicy.ChangePasswordUrl);
                _database.AddInParameter(dbCommand, "@MinimumLength", DbType.Byte, appPasswordPolicy.MinimumLength);
                _database.AddInParameter(dbCommand, "@NumbersRequired", DbType.Boolean, appPasswordPolicy.NumbersRequired);
                _database.AddInParameter(dbCommand, "@LowerCaseRequired", DbType.Boolean, appPasswordPolicy.LowerCaseRequired);
                _database.AddInParameter(dbCommand, "@UpperCaseRequired", DbType.Boolean, appPasswordPolicy.UpperCaseRequired);
                _database.AddInParameter(dbCommand, "@SpecialCharacterRequired", DbType.Boolean, appPasswordPolicy.SpecialCharacterRequired);
                _database.AddInParameter(dbCommand, "@PasswordExpiration", DbType.Boolean, appPasswordPolicy.PasswordExpiration);
                _database.AddInParameter(dbCommand, "@ExpirationDays", DbType.Int32, appPasswordPolicy.ExpirationDays);
                _database.AddInParameter(dbCommand, "@CompareAgainstPreviousPwd", DbType.Boolean, appPasswordPolicy.CompareAgainstPreviousPwd);
                _database.AddInParameter(dbCommand, "@PreviousPwdNumber", DbType.Byte, appPasswordPolicy.PreviousPwdNumber);
                _database.AddInParameter(dbCommand, "@EnforceLockout", DbType.Boolean, appPasswordPolicy.EnforceLockout);
                _database.AddInParameter(dbCommand, "@MaximumLoginAttempts", DbType.Byte, appPasswordPolicy.MaximumLoginAttempts);
                _database.AddInParameter(dbCommand, "@LockoutMinutes", DbType.Int32, appPasswordPolicy.LockoutMinutes);

                _database.ExecuteNonQuery(dbCommand);

                // An update returns the id it was given. An insert returns the value the procedure
                // wrote to the output parameter during ExecuteNonQuery.
                if (appPasswordPolicy.AppPasswordPolicyId > 0)
                    return appPasswordPolicy.AppPasswordPolicyId;

                // The cast unboxes an int, so the procedure must set the output value; a DBNull
                // there makes the cast throw, and that exception is logged and rethrown like any
                // other.
                return (int)dbCommand.Parameters["@AppPasswordPolicyId"].Value;
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordPolicyDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Builds one policy per row of the AppPasswordPolicy table, keeping the result-set order,
        /// and stamps each with the given applicationId; an empty table yields an empty list.
        /// </summary>
        private List<AppPasswordPolicy> GetAppPasswordPolicies(int applicationId, DataSet dataSet)
        {
            List<AppPasswordPolicy> policies = new List<AppPasswordPolicy>();

            DataTable policyTable = dataSet.Tables["AppPasswordPolicy"];

            AppPasswordPolicy appPasswordPolicy = null;

            foreach (DataRow row in policyTable.Rows)
            {
                appPasswordPolicy = GetPasswordPolicy(row);

                appPasswordPolicy.ApplicationId = applicationId;

                policies.Add(appPasswordPolicy);
            }

            return policies;
        }

        /// <summary>
        /// Maps one row onto a policy. Direct casts unbox the column values, so each column's type
        /// must match exactly (int, bool, byte, short or Guid) or an InvalidCastException is
        /// thrown. Columns that may be DBNull are checked first and become null, and StoreMode is
        /// read as a byte and converted to the enum.
        /// </summary>
        private AppPasswordPolicy GetPasswordPolicy(DataRow row)
        {
            var appPasswordPolicy = new AppPasswordPolicy
            {
                AppPasswordPolicyId = (int)row["AppPasswordPolicyId"],
                CanChangePassword = (bool)row["CanChangePassword"],
                ChangePasswordUrl = row["ChangePasswordUrl"] is DBNull ? null : (string)row["ChangePasswordUrl"],
                CompareAgainstPreviousPwd = (bool)row["CompareAgainstPreviousPwd"],
                EnforceLockout = (bool)row["EnforceLockout"],
                ExpirationDays = (row["ExpirationDays"] is DBNull ? (short?)null : (short)row["ExpirationDays"]),
                LockoutMinutes = (row["LockoutMinutes"] is DBNull ? (short?)null : (short)row["LockoutMinutes"]),
                LowerCaseRequired = (bool)row["LowerCaseRequired"],
                MaximumLoginAttempts = (row["MaximumLoginAttempts"] is DBNull ? (byte?)null : (byte)row["MaximumLoginAttempts"]),
                MinimumLength = (byte)row["MinimumLength"],
                Name = row["Name"] is DBNull ? null : (string)row["Name"],
                NumbersRequired = (bool)row["NumbersRequired"],
                PasswordExpiration = (bool)row["PasswordExpiration"],
                PreviousPwdNumber = (row["PreviousPwdNumber"] is DBNull ? (byte?)null : (byte)row["PreviousPwdNumber"]),
                SpecialCharacterRequired = (bool)row["SpecialCharacterRequired"],
                StoreMode = (Tormevo.PowerCampus.Administration.Models.Enum.StoreMode)(byte)row["StoreMode"],
                UpperCaseRequired = (bool)row["UpperCaseRequired"]
            };

            // IsUsed and PasswordPolicyGuid may be missing from a result set, so each is read only
            // when its column exists. IsUsed is true only for the value 1; 0 or 2 both give false.
            if (row.Table.Columns.Contains("IsUsed"))
                appPasswordPolicy.IsUsed = (int)row["IsUsed"] == 1;

            if (row.Table.Columns.Contains("PasswordPolicyGuid"))
                appPasswordPolicy.PasswordPolicyGuid = (Guid)row["PasswordPolicyGuid"];

            return appPasswordPolicy;
        }
    }
}
