/*
 * Reads and appends a user's stored password history through two stored procedures in the auth
 * schema. Get returns the Password column of every history row for one user id. Save inserts one
 * user id and password pair taken from an AppPasswordHistory model. Both methods are internal, log
 * a failure with the procedure name and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppPasswordHistoryDA : BaseDataAccess
    {
        #region Constructors

        public AppPasswordHistoryDA() : base("PowerCampus.Auth") { }

        #endregion Constructors

        #region Methods

        internal IEnumerable<string> Get(int appUserId)
        {
            var storedProcedure = string.Empty;

            try
            {
                storedProcedure = "auth.spGetAppPasswordHistoryByUser";
                var command = _database.GetStoredProcCommand(storedProcedure);
                _database.AddInParameter(command, "AppUserId", DbType.Int32, appUserId);

                var dataSet = new DataSet();
                _database.LoadDataSet(command, dataSet, "AppPasswordHistory");

                var passwords = new List<string>();
                // Tables[0] is the first table loaded into this new DataSet, here the one named
                // AppPasswordHistory. The list keeps rows in the order the procedure returns them.
                var table = dataSet.Tables[0];
                // A DBNull Password fails the string cast, and that exception is logged and
                // rethrown below.
                foreach (DataRow row in table.Rows)
                    passwords.Add((string)row["Password"]);

                return passwords;
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute " + storedProcedure,
                    Exception = ex,
                    Layer = typeof(AppPasswordHistoryDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        internal void Save(AppPasswordHistory appPasswordHistory)
        {
            var storedProcedure = "auth.spInsAppPasswordHistory";
            try
            {
                var command = _database.GetStoredProcCommand(storedProcedure);
                _database.AddInParameter(command, "@AppUserId", DbType.Int32, appPasswordHistory.AppUserId);
                // The Password value goes to the procedure exactly as the model holds it, with no
                // transformation here.
                _database.AddInParameter(command, "@Password", DbType.String, appPasswordHistory.Password);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute " + storedProcedure,
                    Exception = ex,
                    Layer = typeof(AppPasswordHistoryDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        #endregion Methods
    }
}
