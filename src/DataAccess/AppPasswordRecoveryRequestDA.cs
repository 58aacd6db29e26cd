/*
 * Stores, looks up and removes password recovery requests through auth stored procedures on the
 * PowerCampus.Auth connection. Create inserts a request carrying a user id, a token and expiry
 * minutes, and returns the identity the procedure assigns. Get finds a request by its token and
 * Delete removes one by id. Every method logs a LogDetail naming the failed procedure and this
 * class, then rethrows the original exception.
 */
using System;
using System.Data;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppPasswordRecoveryRequestDA : BaseDataAccess
    {
        public AppPasswordRecoveryRequestDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Creates an Application's Password Recovery Request record
        /// </summary>
        /// <param name="appPasswordRecoveryRequest"></param>
        /// <returns>An int representing the identity value (i.e. AppPasswordRecoveryRequestId) of the record</returns>
        public int Create(AppPasswordRecoveryRequest appPasswordRecoveryRequest)
        {
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spInsAppPasswordRecoveryRequest";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                // The output parameter is read back after execution to obtain the new identity;
                // the 0 here is the parameter size argument, not an id.
                _database.AddOutParameter(dbCommand, "@AppPasswordRecoveryRequestId", DbType.Int32, 0);
                // There is no null check on the request, so a null argument throws here inside the
                // try and is logged like any other failure.
                _database.AddInParameter(dbCommand, "@AppUserId", DbType.Int32, appPasswordRecoveryRequest.AppUserId);
                _database.AddInParameter(dbCommand, "@RequestToken", DbType.Guid, appPasswordRecoveryRequest.RequestToken);
                _database.AddInParameter(dbCommand, "@ExpirationMinutes", DbType.Int32, appPasswordRecoveryRequest.ExpirationMinutes);

                _database.ExecuteNonQuery(dbCommand);

                // The cast unboxes an int, so the procedure must set the output value; a DBNull
                // would make the cast throw.
                return (int)dbCommand.Parameters["@AppPasswordRecoveryRequestId"].Value;
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordRecoveryRequestDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Deletes an Application's Password Recovery Request record
        /// </summary>
        /// <param name="appPasswordRecoveryRequestId"></param>
        public void Delete(int appPasswordRecoveryRequestId)
        {
            // Delete returns nothing and discards the affected-row count, so removing an id that
            // does not exist is not reported by this method.
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spDelAppPasswordRecoveryRequest";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "@AppPasswordRecoveryRequestId", DbType.Int32, appPasswordRecoveryRequestId);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordRecoveryRequestDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Gets an Application's Password Recovery Request record
        /// </summary>
        /// <param name="requestToken"></param>
        /// <returns></returns>
        public AppPasswordRecoveryRequest Get(Guid requestToken)
        {
            string procedureName = string.Empty;

            try
            {
                procedureName = "auth.spGetAppPasswordRecoveryRequest";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "@RequestToken", DbType.Guid, requestToken);

                var dataset = new DataSet();

                _database.LoadDataSet(dbCommand, dataset, "AppPasswordRecoveryRequest");

                var dataTable = dataset.Tables["AppPasswordRecoveryRequest"];

                AppPasswordRecoveryRequest appPasswordRecoveryRequest = null;

                // A token with no match returns null rather than throwing. When several rows come
                // back only the first is used, and only its request id and user id are copied, so
                // the token and expiry minutes are not set on the result.
                if (dataTable.Rows.Count > 0)
                {
                    appPasswordRecoveryRequest = new AppPasswordRecoveryRequest
                    {
                        AppPasswordRecoveryRequestId = (int)dataTable.Rows[0]["AppPasswordRecoveryRequestId"],
                        AppUserId = (int)dataTable.Rows[0]["AppUserId"]
                    };
                }

                return appPasswordRecoveryRequest;
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute " + procedureName;
                ld.Exception = ex;
                ld.Layer = typeof(AppPasswordRecoveryRequestDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }
    }
}
