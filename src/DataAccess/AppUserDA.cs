/*
 * Reads and writes user records through stored procedures in the auth schema. Each public method
 * builds one stored-procedure command on the inherited _database, binds its parameters and runs
 * it, then returns nothing, a success flag, or rows turned into AppUser objects by the shared
 * private GetUser. Lookups that expect one user load a DataSet table named AppUser, return null
 * when it has no rows and otherwise map only the first row. On failure each method logs the
 * procedure name, the exception and this class as the layer through LoggerHelper. Most then
 * rethrow, while UpdateLoginAttempt, UpdatePassword, UpdUserSuccessfulLogin and the batch Update
 * return false instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Claims;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    /// <summary>
    /// Declares no fields of its own; every call builds, runs and drops its own command on the
    /// inherited _database, so calls do not depend on one another or on call order.
    /// </summary>
    public class AppUserDA : BaseDataAccess
    {
        #region Constructor
        /// <summary>
        /// Every instance passes the same fixed name to the base constructor, so no instance can be
        /// pointed at another store through this class.
        /// </summary>
        public AppUserDA()
            : base("PowerCampus.Auth")
        {

        }
        #endregion

        #region Delete
        /// <summary>
        /// The count of affected rows from ExecuteNonQuery is discarded, so deleting an id that
        /// does not exist is not reported to the caller.
        /// </summary>
        public void Delete(int appUserId)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spDelUserById");

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                // The same log-then-rethrow block recurs in most methods; the bare throw keeps the
                // original stack trace for the caller, while the message here names only the
                // procedure.
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spDelUserById";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get By AppUserId
        /// <summary>
        /// Returns null when the procedure yields no rows; callers must check for null before using
        /// the result.
        /// </summary>
        public AppUser Get(int appUserId)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetUserById");

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);

                DataSet dsAppUser = new DataSet();

                // The table name given here is the name the next line looks up; the two strings
                // must stay in step.
                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                if (dtAppUser.Rows.Count < 1)
                    return null;

                // Any rows after the first are ignored, so the procedure is relied on to return at
                // most one meaningful row.
                return GetUser(dtAppUser.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetUserById";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get By UserSearchParameters
        /// <summary>
        /// A null searchParameters is allowed: every null-conditional read then yields null, so
        /// only the application id is bound with a real value.
        /// </summary>
        public List<AppUser> Get(UserSearchParameters searchParameters, int applicationId)
        {
            try
            {
                List<AppUser> users = new List<AppUser>();

                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetUsers");

                _database.AddInParameter(dbCommand, "@ApplicationId", DbType.Int32, applicationId);
                // A guid filter is passed through as given, with no special handling for
                // Guid.Empty, unlike the integer ids below.
                _database.AddInParameter(dbCommand, "@AuthenticationStoreGuid", DbType.Guid, searchParameters?.AuthenticationAppStoreGuid);

                _database.AddInParameter(dbCommand, "@CreationStoreGuid", DbType.Guid, searchParameters?.CreationAppStoreGuid);
                _database.AddInParameter(dbCommand, "@UserName", DbType.String, searchParameters?.Username);

                // HasValue == true is needed because ?. turns the bool into bool?; once it passes,
                // the > 0 test cannot see null. Ids of zero or less become null, so
                // CreationAppStoreId 0 binds null while 5 binds 5.
                _database.AddInParameter(dbCommand, "@CreationAppStoreId", DbType.Int32, searchParameters?.CreationAppStoreId.HasValue == true &&  searchParameters.CreationAppStoreId > 0 ? searchParameters.CreationAppStoreId : (int?)null);
                _database.AddInParameter(dbCommand, "@AuthenticationAppStoreId", DbType.Int32, searchParameters?.AuthenticationAppStoreId.HasValue == true && searchParameters.AuthenticationAppStoreId > 0 ? searchParameters.AuthenticationAppStoreId : (int?)null);

                // The lock flag is passed through unchanged, so a false value is sent as false
                // rather than treated as an empty filter.
                _database.AddInParameter(dbCommand, "@IsLockedOut", DbType.Boolean, searchParameters?.IsLockedOut);
                // RoleId follows the same rule as the store ids: RoleId 0 or -1 binds null, RoleId
                // 7 binds 7.
                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, searchParameters?.RoleId.HasValue == true && searchParameters.RoleId > 0 ? searchParameters.RoleId : (int?)null);
                _database.AddInParameter(dbCommand, "@RoleGuid", DbType.Guid, searchParameters?.RoleGuid);

                DataSet dsAppUser = new DataSet();

                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                // Every row goes through GetUser; an empty result gives an empty list, never null.
                foreach (DataRow row in dtAppUser.Rows)
                    users.Add(GetUser(row));

                return users;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetUsers";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get By Email
        /// <summary>
        /// The email is sent as given, with no null or empty check, unlike GetUserByApplication's
        /// guard on its user name.
        /// </summary>
        public AppUser GetByEmail(string email)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetUserByEmail");

                _database.AddInParameter(dbCommand, "@Email", DbType.String, email);

                DataSet dsAppUser = new DataSet();

                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                if (dtAppUser.Rows.Count < 1)
                    return null;

                return GetUser(dtAppUser.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetUserByEmail";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get By Guid
        /// <summary>
        /// Looks a user up by guid; no row gives null and extra rows are ignored.
        /// </summary>
        public AppUser GetByGuid(Guid userGuid)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetUserByGuid");

                _database.AddInParameter(dbCommand, "@UserGuid", DbType.Guid, userGuid);

                DataSet dsAppUser = new DataSet();

                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                if (dtAppUser.Rows.Count < 1)
                    return null;

                return GetUser(dtAppUser.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetUserByGuid";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get By UserName
        /// <summary>
        /// The name is bound without trimming or a case change; any matching rule belongs to the
        /// procedure.
        /// </summary>
        public AppUser GetByName(string name)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetUserByName");

                _database.AddInParameter(dbCommand, "@UserName", DbType.String, name);

                DataSet dsAppUser = new DataSet();

                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                if (dtAppUser.Rows.Count < 1)
                    return null;

                return GetUser(dtAppUser.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetUserByName";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get Claims By User
        /// <summary>
        /// Each row with a non-null Name becomes a claim whose type is that name and whose value is
        /// the fixed string "true"; rows with a null Name are skipped, duplicates are kept, and no
        /// rows give an empty list.
        /// </summary>
        public IList<Claim> GetClaimsByUser(int appUserId)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spGetClaimsByUserId");

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);

                DataSet dsClaim = new DataSet();

                _database.LoadDataSet(dbCommand, dsClaim, "Claim");

                DataTable dtClaim = dsClaim.Tables["Claim"];

                List<Claim> claims = new List<Claim>();
                foreach (DataRow row in dtClaim.Rows)
                {
                    // The direct string cast below would throw on DBNull, which is why null names
                    // are filtered first.
                    if (!(row["Name"] is DBNull))
                        claims.Add(new Claim((string)row["Name"], "true"));
                }
                return claims;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spGetClaimsByUserId";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get Lockout Detail
        public AuthResponse GetLockoutDetail(int appUserId)
        {
            // Declared before the try so the catch block can put the procedure name in its log
            // message, which also appends ex.Message.
            string sProcName = string.Empty;

            try
            {
                sProcName = "auth.spGetUserLockoutDetail";

                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "AppUserId", DbType.Int32, appUserId);

                DataSet ds = new DataSet();

                _database.LoadDataSet(dbCommand, ds, "AuthResponse");

                AuthResponse authResponse = new AuthResponse();
                // Attempt is created up front so callers can read it even when the procedure
                // returns no rows.
                authResponse.Attempt = new AuthAttempt();

                DataTable dt = ds.Tables["AuthResponse"];

                // With no table the response goes back with Attempt empty and Status and
                // ChangePasswordAtNextLogon at whatever AuthResponse sets by default.
                if (dt != null)
                {
                    // Each row overwrites the attempt counts and the password flag, so the last
                    // row wins for those. Status is only ever set to LockedOut, never reset, so
                    // any locked row leaves it LockedOut.
                    foreach (DataRow row in dt.Rows)
                    {
                        // Unboxed directly; a DBNull here throws InvalidCastException, which the
                        // catch logs and rethrows.
                        var isLockedOut = (bool)row["IsLockOut"];
                        if (isLockedOut)
                            authResponse.Status = AuthStatus.LockedOut;

                        // Trace: a row with IsLockOut true, RemainingAttempts null and
                        // RemainingTime 15 gives Status LockedOut, RemainingAttempts null and
                        // RemainingLockedOutTime 15.
                        authResponse.Attempt.RemainingAttempts = row["RemainingAttempts"] is DBNull ? (int?)null : (int)row["RemainingAttempts"];
                        authResponse.Attempt.RemainingLockedOutTime = row["RemainingTime"] is DBNull ? (int?)null : (int)row["RemainingTime"];

                        // The column is read as an integer and turned into a flag: 1 or any other
                        // non-zero value gives true, 0 gives false.
                        authResponse.ChangePasswordAtNextLogon = (int)row["ChangePasswordAtNextLogon"] != 0;
                    }
                }

                return authResponse;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName + " - " + ex.Message;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Get
        /// <summary>
        /// A null or empty user name returns null before any command is built, so no database call
        /// is made.
        /// </summary>
        public AppUser GetUserByApplication(int applicationId, string userName)
        {
            string sProcName = "auth.spGetUserNameByApplication";

            try
            {
                if (string.IsNullOrEmpty(userName))
                    return null;

                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@UserName", DbType.String, userName);
                _database.AddInParameter(dbCommand, "@ApplicationId", DbType.Int32, applicationId);

                DataSet dsAppUser = new DataSet();

                _database.LoadDataSet(dbCommand, dsAppUser, "AppUser");

                DataTable dtAppUser = dsAppUser.Tables["AppUser"];

                if (dtAppUser.Rows.Count < 1)
                    return null;

                return GetUser(dtAppUser.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Inserts a user and returns nothing; the passed AppUser is not given a new id or guid, so
        /// callers needing them must read the user back, for example with GetUserByApplication.
        /// </summary>
        public void Save(AppUser user)
        {
            try
            {
                string sProcName = "auth.spInsUserByApplicationId";

                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@ApplicationId", DbType.Int32, user.ApplicationId);
                _database.AddInParameter(dbCommand, "@UserName", DbType.String, user.UserName);
                _database.AddInParameter(dbCommand, "@Email", DbType.String, user.Email);
                // The stored value is PasswordHash, so the caller must have set it already; this
                // method does no hashing of its own.
                _database.AddInParameter(dbCommand, "@Password", DbType.String, user.PasswordHash);

                _database.AddInParameter(dbCommand, "@CreationAppStoreId", DbType.Int32, user.CreationAppStoreId);
                _database.AddInParameter(dbCommand, "@AuthenticationAppStoreId", DbType.Int32, user.AuthenticationAppStoreId);
                _database.AddInParameter(dbCommand, "@ChangePasswordAtNextLogon", DbType.Int16, user.ChangePasswordAtNextLogon);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spInsUserByApplicationId";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Updates email, lock and password-change flags and both store ids for the row with
        /// user.Id. User name and password are not touched here; UpdateUserName and UpdatePassword
        /// handle those.
        /// </summary>
        public void Update(AppUser user)
        {
            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spUpdUserById");

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, user.Id);
                _database.AddInParameter(dbCommand, "@Email", DbType.String, user.Email);
                _database.AddInParameter(dbCommand, "@IsLockedOut", DbType.Boolean, user.LockoutEnabled);
                _database.AddInParameter(dbCommand, "@ChangePasswordAtNextLogon", DbType.Boolean, user.ChangePasswordAtNextLogon);

                _database.AddInParameter(dbCommand, "@CreationAppStoreId", DbType.Int32, user.CreationAppStoreId);
                _database.AddInParameter(dbCommand, "@AuthenticationAppStoreId", DbType.Int32, user.AuthenticationAppStoreId);
                _database.AddParameter(dbCommand, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(dbCommand);

            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spUpdUserById";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
        #endregion

        #region Update AppUsers by AppUserIds
        /// <summary>
        /// Applies one set of lock, password-change and store values to every id in AppUserIds
        /// inside a single transaction. Returns true only when every
        /// per-user call reports success. Returns false when the input is null or holds no ids,
        /// when any call reports failure, or when an exception is thrown; this method logs and
        /// swallows exceptions rather than rethrowing them.
        /// </summary>
        public bool Update(AppUserFields appUserFields)
        {
            // Held outside the using block so the catch block can still reach the transaction.
            DbTransaction tran = null;
            // Overwritten for each id; it only matters for the id just processed.
            bool operationResult = true;
            DbCommand dbCommand = null;

            try
            {
                // The connection is owned by this method and disposed when the using block ends,
                // on every path out of it.
                using (DbConnection cn = _database.CreateConnection())
                {
                    cn.Open();

                    // The transaction is begun before the input check, so for null input or no ids
                    // it is left unused and ends when the connection is disposed.
                    tran = cn.BeginTransaction();

                    // The ?.Count comparison is false when AppUserIds is null, so a null list and
                    // an empty list both fall through to return false.
                    if (appUserFields != null && appUserFields.AppUserIds?.Count > 0)
                    {
                        foreach (var appUserId in appUserFields.AppUserIds)
                        {
                            // A fresh command for each id, so each call carries only its own
                            // parameters and its own return value.
                            dbCommand = _database.GetStoredProcCommand("auth.spUpdAppUser");

                            _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);
                            _database.AddInParameter(dbCommand, "@IsLockedOut", DbType.Boolean, appUserFields.IsLockedOut);
                            _database.AddInParameter(dbCommand, "@ChangePasswordAtNextLogon", DbType.Boolean, appUserFields.ChangePasswordAtNextLogon);

                            // Store ids of zero or less are sent as null, the same rule as the
                            // search method: 0 binds null, 3 binds 3.
                            _database.AddInParameter(dbCommand, "@CreationAppStoreId", DbType.Int32, appUserFields.CreationAppStoreId.HasValue && appUserFields.CreationAppStoreId.Value > 0 ? appUserFields.CreationAppStoreId : (int?) null);
                            _database.AddInParameter(dbCommand, "@AuthenticationAppStoreId", DbType.Int32, appUserFields.AuthenticationAppStoreId.HasValue && appUserFields.AuthenticationAppStoreId.Value > 0 ? appUserFields.AuthenticationAppStoreId : (int?)null);
                            _database.AddParameter(dbCommand, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                            // Passing tran runs the command on the transaction's connection, so
                            // all per-user updates commit or roll back together.
                            _database.ExecuteNonQuery(dbCommand, tran);

                            // Only a return status above zero counts as success. For ids [4, 9,
                            // 12], where 9 returns 0, the update to 4 is rolled back and 12 is
                            // never sent.
                            operationResult = (int)dbCommand.Parameters["@ReturnStatus"].Value > 0;

                            if (!operationResult)
                            {
                                // Rolled back and closed before returning, so no partial change
                                // survives a reported failure.
                                tran.Rollback();
                                cn.Close();

                                return false;
                            }

                        }

                        // Commit happens only after every id has returned a positive status.
                        tran.Commit();
                        cn.Close();

                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spUpdAppUser";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);

                // Closing the connection at the end of the using block has already rolled back the
                // transaction, so only one that still has its connection is rolled back here.
                if (tran?.Connection != null)
                    tran.Rollback();

                return false;
            }
        }
        #endregion

        #region Update AppUser by Guid
        /// <summary>
        /// Finds the user by guid and sets the store guids rather than the store ids. Returns the
        /// procedure's status test; exceptions are rethrown, so false comes only from a status of
        /// zero or less.
        /// </summary>
        public bool UpdateByGuid(AppUser user)
        {
            // Assigned only inside the try; because the catch block always rethrows, the compiler
            // accepts reading it after the block.
            bool operationResult;

            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand("auth.spUpdAppUserByGuid");

                _database.AddInParameter(dbCommand, "@UserGuid", DbType.Guid, user.UserGuid);
                _database.AddInParameter(dbCommand, "@Email", DbType.String, user.Email);
                _database.AddInParameter(dbCommand, "@IsLockedOut", DbType.Boolean, user.LockoutEnabled);
                _database.AddInParameter(dbCommand, "@ChangePasswordAtNextLogon", DbType.Boolean, user.ChangePasswordAtNextLogon);

                // A user mapped by GetUser whose store guid column was null carries Guid.Empty,
                // and that value, not a database null, is what gets sent.
                _database.AddInParameter(dbCommand, "@CreationStoreGuid", DbType.Guid, user.CreationStoreGuid);
                _database.AddInParameter(dbCommand, "@AuthenticationStoreGuid", DbType.Guid, user.AuthenticationStoreGuid);
                _database.AddParameter(dbCommand, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(dbCommand);

                // A status above zero gives true; 0 or a negative status gives false.
                operationResult = (int)dbCommand.Parameters["@ReturnStatus"].Value > 0;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute auth.spUpdAppUserByGuid";
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);
                throw;
            }
            return operationResult;
        }
        #endregion

        #region Update UpdateLoginAttempt
        /// <summary>
        /// Returns true whenever the procedure runs without an exception. False means an exception
        /// was logged and swallowed, not that the procedure reported a problem.
        /// </summary>
        public bool UpdateLoginAttempt(int appUserId)
        {
            string sProcName = "auth.spUpdUserLoginAttempt";

            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);

                _database.ExecuteNonQuery(dbCommand);

                return true;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName + " - " + ex.Message;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);

                return false;
            }
        }
        #endregion

        #region Update Password
        public bool UpdatePassword(int appUserId, string password)
        {
            string sProcName = "auth.spUpdAppUserPassword";

            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);
                _database.AddInParameter(dbCommand, "@Password", DbType.String, password);

                _database.ExecuteNonQuery(dbCommand);

                return true;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName + " - " + ex.Message;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;

                LoggerHelper.LogError(logDetail);

                return false;
            }
        }
        #endregion

        #region UpdateUserName
        /// <summary>
        /// Renames the user with appUser.Id. True only when the procedure's return status is above
        /// zero, and exceptions are rethrown rather than turned into false.
        /// </summary>
        public bool UpdateUserName(AppUser appUser)
        {
            string sProcName = "auth.spUpdUserNameById";

            try
            {
                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUser.Id);
                _database.AddInParameter(dbCommand, "@UserName", DbType.String, appUser.UserName);
                _database.AddParameter(dbCommand, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(dbCommand);

                return (int)dbCommand.Parameters["@ReturnStatus"].Value > 0;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
        #endregion

        #region UpdUserSuccessfulLogin
        /// <summary>
        /// Same contract as UpdateLoginAttempt: true if the call completes, false after a logged
        /// exception.
        /// </summary>
        public bool UpdUserSuccessfulLogin(int appUserId)
        {
            string sProcName = string.Empty;

            try
            {
                // Assigned as the first step in the try; the string assignment cannot throw, so
                // the catch message always carries the name.
                sProcName = "auth.spUpdUserSuccessfulLogin";

                DbCommand dbCommand = _database.GetStoredProcCommand(sProcName);

                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appUserId);

                _database.ExecuteNonQuery(dbCommand);

                return true;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail();
                logDetail.Message = "Unable to execute " + sProcName + " - " + ex.Message;
                logDetail.Exception = ex;
                logDetail.Layer = typeof(AppUserDA).FullName;
                LoggerHelper.LogError(logDetail);

                return false;
            }
        }
        #endregion

        #region Get
        /// <summary>
        /// Turns one row from any of the user procedures into an AppUser. Four columns are read
        /// unconditionally and must be present in every result set; the rest are copied only when
        /// the table has them, so one mapper serves procedures that return different column sets.
        /// </summary>
        private static AppUser GetUser(DataRow row)
        {
            // Callers only pass rows they have already found, so this guard matters only for other
            // uses.
            if (row == null)
                return null;

            var user = new AppUser()
            {
                ApplicationId = (int)row["ApplicationId"],
                Email = row["Email"] is DBNull ? null : (string)row["Email"],
                Id = (int)row["AppUserId"],
                UserName = row["UserName"] is DBNull ? null : (string)row["UserName"]
            };

            if (row.Table.Columns.Contains("Password"))
                user.PasswordHash = row["Password"] is DBNull ? null : (string)row["Password"];

            // UserGuid, CreateDateTime, CreationAppStoreName, IsLockedOut and
            // ChangePasswordAtNextLogon are cast without a DBNull check, so a null in any of them
            // throws InvalidCastException.
            if (row.Table.Columns.Contains("UserGuid"))
                user.UserGuid = (Guid)row["UserGuid"];

            if (row.Table.Columns.Contains("CreateDateTime"))
                user.CreateDate = (DateTime)row["CreateDateTime"];

            if (row.Table.Columns.Contains("CreationAppStoreId"))
                user.CreationAppStoreId = row["CreationAppStoreId"] is DBNull ? (int?)null : (int)row["CreationAppStoreId"];

            if (row.Table.Columns.Contains("CreationAppStoreName"))
                user.CreationAppStoreName = (string)row["CreationAppStoreName"];

            if (row.Table.Columns.Contains("AuthenticationAppStoreId"))
                user.AuthenticationAppStoreId = row["AuthenticationAppStoreId"] is DBNull ? (int?)null : (int)row["AuthenticationAppStoreId"];

            if (row.Table.Columns.Contains("IsLockedOut"))
                user.LockoutEnabled = (bool)row["IsLockedOut"];

            if (row.Table.Columns.Contains("ChangePasswordAtNextLogon"))
                user.ChangePasswordAtNextLogon = (bool)row["ChangePasswordAtNextLogon"];

            // The column must hold a byte; it is unboxed as byte and widened to int?, so a value
            // stored as another integer type would fail the cast.
            if (row.Table.Columns.Contains("Mode"))
                user.Mode = row["Mode"] is DBNull ? (int?)null : (byte)row["Mode"];

            if (row.Table.Columns.Contains("AuthenticationMode"))
                user.AuthenticationMode = row["AuthenticationMode"] is DBNull ? (int?)null : (byte)row["AuthenticationMode"];

            if (row.Table.Columns.Contains("LastPasswordChanged"))
                user.LastPasswordChanged = row["LastPasswordChanged"] is DBNull ? (DateTime?)null : (DateTime)row["LastPasswordChanged"];

            if (row.Table.Columns.Contains("LastLockout"))
                user.LastLockout = row["LastLockout"] is DBNull ? (DateTime?)null : (DateTime)row["LastLockout"];

            if (row.Table.Columns.Contains("LastLogin"))
                user.LastLogin = row["LastLogin"] is DBNull ? (DateTime?)null : (DateTime)row["LastLogin"];

            // DBNull becomes Guid.Empty rather than null, and UpdateByGuid later sends that value
            // back as is.
            if (row.Table.Columns.Contains("CreationStoreGuid"))
                user.CreationStoreGuid = row["CreationStoreGuid"] is DBNull ? Guid.Empty : (Guid)row["CreationStoreGuid"];

            if (row.Table.Columns.Contains("AuthenticationStoreGuid"))
                user.AuthenticationStoreGuid = row["AuthenticationStoreGuid"] is DBNull ? Guid.Empty : (Guid)row["AuthenticationStoreGuid"];

            return user;
        }
        #endregion
    }
}
