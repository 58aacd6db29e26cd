/*
 * Manages links between roles and claims through auth stored procedures on the PowerCampus.Auth
 * connection. Delete and Save take only ids: one passes a role id to the delete procedure, the
 * other inserts a single role and claim pair. The two Get overloads read either the claims for a
 * role id or identity claims filtered by application, name and group. Each method logs a LogDetail
 * with its fixed procedure name and this class before rethrowing any exception.
 */
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppRoleClaimDA : BaseDataAccess
    {
        public AppRoleClaimDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Deletion is keyed by role id alone; no claim id is passed, so the procedure receives
        /// only the role.
        /// </summary>
        public void Delete(int appRoleId)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spDelRoleClaimByRoleId");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spDelRoleClaimByRoleId";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleClaimDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Each row goes through GetClaim; an empty result gives an empty array rather than null.
        /// </summary>
        public AppClaim[] Get(int appRoleId)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetClaimsByRoleId");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppClaim");

                var dataTable = dataSet.Tables["AppClaim"];
                var claims = new List<AppClaim>();

                foreach (DataRow row in dataTable.Rows)
                    claims.Add(GetClaim(row));

                return claims.ToArray();
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetClaimsByRoleId";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleClaimDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Rows become SiteMapIdentityClaim objects. AppRoleClaimId becomes null when its column is
        /// DBNull, while AppClaimId is unboxed directly and must always hold an int.
        /// </summary>
        public SiteMapIdentityClaim[] Get(int applicationId, string name, string group)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetClaimsByRoleAndGroup");

                _database.AddInParameter(dbCommand, "@ApplicationId", DbType.String, applicationId);
                _database.AddInParameter(dbCommand, "@Name", DbType.String, name);
                _database.AddInParameter(dbCommand, "@Group", DbType.String, group);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "SiteMapIdentityClaim");

                var dataTable = dataSet.Tables["SiteMapIdentityClaim"];
                var identityClaims = new List<SiteMapIdentityClaim>();

                foreach (DataRow row in dataTable.Rows)
                {
                    identityClaims.Add(new SiteMapIdentityClaim
                    {
                        Name = row["Name"] is DBNull ? null : (string)row["Name"],
                        AppRoleClaimId = row["AppRoleClaimId"] is DBNull ? (int?)null : (int)row["AppRoleClaimId"],
                        AppClaimId = (int)row["AppClaimId"]
                    });
                }

                return identityClaims.ToArray();
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetClaimsByRoleAndGroup";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleClaimDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Save only inserts and returns nothing, so callers receive no id for the new role and
        /// claim pair.
        /// </summary>
        public void Save(int appRoleId, int appClaimId)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spInsRoleClaim");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);
                _database.AddInParameter(dbCommand, "@AppClaimId", DbType.Int32, appClaimId);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spInsRoleClaim";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleClaimDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Shared mapping for claim rows: AppClaimId and ApplicationId are unboxed as int and throw
        /// on DBNull, while a DBNull Name becomes null. Being protected static, it is also
        /// reachable from derived classes.
        /// </summary>
        protected static AppClaim GetClaim(DataRow row)
        {
            var appClaim = new AppClaim();

            appClaim.AppClaimId = (int)row["AppClaimId"];
            appClaim.Name = row["Name"] is DBNull ? null : (string)row["Name"];
            appClaim.ApplicationId = (int)row["ApplicationId"];

            return appClaim;
        }
    }
}
