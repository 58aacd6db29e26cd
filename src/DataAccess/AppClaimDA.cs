/*
 * Creates, reads, renames and deletes the claims that belong to an application, each through one
 * stored procedure in the auth schema. The two readers load rows into a DataSet table named
 * AppClaim and share the static GetClaim(DataRow) mapper, so both build models the same way.
 * CreateDefaults seeds claims for an application id, SaveClaim inserts by application id and name,
 * UpdateClaim changes the name by claim id, and DeleteClaim removes a claim by its id. Every
 * public method logs a failure under this class's name and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppClaimDA : BaseDataAccess
    {
        #region Constructors

        public AppClaimDA() : base("PowerCampus.Auth") { }

        #endregion Constructors

        #region Methods

        public void CreateDefaults(int applicationId)
        {
            try
            {
                // The seeding happens in the procedure; this method only passes the application id
                // and reads back no count or ids.
                string commandText = "auth.spInsDefaultAppClaimByApplication";
                DbCommand command = _database.GetStoredProcCommand(commandText);
                _database.AddInParameter(command, "@ApplicationId", DbType.Int32, applicationId);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spInsDefaultAppClaimByApplication",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void DeleteClaim(int appClaimId)
        {
            // No affected-row count is read, so deleting an id that does not exist goes unnoticed
            // here.
            try
            {
                var command = _database.GetStoredProcCommand("auth.spDelClaimById");
                _database.AddInParameter(command, "@AppClaimId", DbType.Int32, appClaimId);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spDelClaimById",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public Models.AppClaim GetClaim(int appClaimId)
        {
            try
            {
                var command = _database.GetStoredProcCommand("auth.spGetClaimById");
                _database.AddInParameter(command, "@AppClaimId", DbType.Int32, appClaimId);

                var dataSet = new DataSet();
                _database.LoadDataSet(command, dataSet, "AppClaim");

                var appClaimRecords = dataSet.Tables["AppClaim"];
                // No row yields null rather than an exception. If the procedure returns several
                // rows, only the first is mapped.
                return appClaimRecords.Rows.Count < 1 ? null : GetClaim(appClaimRecords.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spGetClaimById",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public List<Models.AppClaim> GetClaims(int applicationId, string name)
        {
            // Both filters go to the procedure as given, so how a null or empty name matches is
            // decided there. An empty result gives an empty list.
            try
            {
                var appClaims = new List<Models.AppClaim>();

                var command = _database.GetStoredProcCommand("auth.spGetClaims");
                _database.AddInParameter(command, "@Name", DbType.String, name);
                _database.AddInParameter(command, "@ApplicationId", DbType.Int32, applicationId);

                var dataSet = new DataSet();
                _database.LoadDataSet(command, dataSet, "AppClaim");

                var appClaimRecords = dataSet.Tables["AppClaim"];
                foreach (DataRow row in appClaimRecords.Rows)
                    appClaims.Add(GetClaim(row));

                return appClaims;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spGetClaims",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void SaveClaim(Models.AppClaim claim)
        {
            try
            {
                // Only ApplicationId and Name are sent, so any AppClaimId already on the model is
                // ignored. The new id is not read back into the model.
                var commandText = "auth.spInsClaimByApplicationId";
                var command = _database.GetStoredProcCommand(commandText);
                _database.AddInParameter(command, "@ApplicationId", DbType.Int32, claim.ApplicationId);
                _database.AddInParameter(command, "@Name", DbType.String, claim.Name);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spInsClaimByApplicationId",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void UpdateClaim(Models.AppClaim claim)
        {
            try
            {
                // Sends only the claim id and the name. ApplicationId is not passed, so a claim
                // cannot be moved to another application through this method.
                const string commandText = "auth.spUpdClaimById";
                var command = _database.GetStoredProcCommand(commandText);
                _database.AddInParameter(command, "@AppClaimId", DbType.Int32, claim.AppClaimId);
                _database.AddInParameter(command, "@Name", DbType.String, claim.Name);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spUpdClaimById",
                    Exception = ex,
                    Layer = typeof(AppClaimDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Maps one row. A DBNull Name becomes null, while AppClaimId and ApplicationId are cast
        /// directly and throw InvalidCastException on DBNull; the calling method's catch logs that
        /// error and rethrows it.
        /// </summary>
        protected static Models.AppClaim GetClaim(DataRow row)
        {
            var claim = new Models.AppClaim();

            claim.AppClaimId = (int)row["AppClaimId"];
            claim.Name = row["Name"] is DBNull ? null : (string)row["Name"];
            claim.ApplicationId = (int)row["ApplicationId"];

            return claim;
        }

        #endregion Methods
    }
}
