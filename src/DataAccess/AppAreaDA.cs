/*
 * Reads and seeds the application areas of one application through stored procedures in the auth
 * schema. CreateDefaults runs an insert procedure for an application id. GetByApplicationId loads
 * the area rows into a DataSet table named AppArea and hands it to GetAppAreas, which turns each
 * row into a model with its Name parsed into the AppAreaName enum. Each public method logs a
 * failure and then rethrows the same exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppAreaDA : BaseDataAccess
    {
        #region Constructors

        /// <summary>
        /// Passes the name "PowerCampus.Auth" to BaseDataAccess; every command here goes through
        /// the inherited _database member.
        /// </summary>
        public AppAreaDA() : base("PowerCampus.Auth") { }

        #endregion Constructors

        #region Methods

        public void CreateDefaults(int applicationId)
        {
            try
            {
                const string commandText = "auth.spInsDefaultAppAreaByApplication";
                DbCommand command = _database.GetStoredProcCommand(commandText);
                _database.AddInParameter(command, "@ApplicationId", DbType.Int32, applicationId);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spInsDefaultAppAreaByApplication",
                    Exception = ex,
                    Layer = typeof(AppAreaDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                // A bare throw keeps the original stack trace, so callers still see the database
                // error after it has been logged.
                throw;
            }
        }

        public List<Models.AppArea> GetByApplicationId(int applicationId)
        {
            var storedProcedure = string.Empty;

            try
            {
                storedProcedure = "auth.spGetAppAreaByApplication";
                var command = _database.GetStoredProcCommand(storedProcedure);
                _database.AddInParameter(command, "ApplicationId", DbType.Int32, applicationId);

                var dataSet = new DataSet();
                _database.LoadDataSet(command, dataSet, "AppArea");

                return GetAppAreas(dataSet);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute " + storedProcedure + " - " + ex.Message,
                    Exception = ex,
                    Layer = typeof(AppAreaDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        private List<Models.AppArea> GetAppAreas(DataSet dataSet)
        {
            var appAreas = new List<Models.AppArea>();
            // The table name must match the one given to LoadDataSet; an unknown name returns null
            // and the loop would then throw.
            var table = dataSet.Tables["AppArea"];
            foreach (DataRow row in table.Rows)
            {
                // A DBNull Name fails the string cast. Text that is not exactly a member name of
                // AppAreaName makes the case-sensitive Enum.Parse throw. Either error reaches the
                // catch in GetByApplicationId, which logs it and rethrows.
                appAreas.Add(new Models.AppArea
                {
                    AppAreaId = (int)row["AppAreaId"],
                    Name = (AppAreaName)Enum.Parse(typeof(AppAreaName), (string)row["Name"])
                });
            }

            return appAreas;
        }

        #endregion Methods
    }
}
