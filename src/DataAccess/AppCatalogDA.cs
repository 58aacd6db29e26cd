/*
 * Lists the application catalog rows and reassigns which application a catalog entry points to,
 * both through stored procedures in the auth schema. Get loads all rows into a DataSet table named
 * AppCatalog and maps each row to a model, keeping a null ApplicationId or Name as null. Update
 * sends a catalog id and a new application id. Failures are logged with this class as the layer
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppCatalogDA : BaseDataAccess
    {
        #region Constructors

        public AppCatalogDA() : base("PowerCampus.Auth") { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Takes no filter, so every row the procedure returns becomes one model, in the order
        /// returned. An empty result gives an empty array.
        /// </summary>
        public IEnumerable<Models.AppCatalog> Get()
        {
            try
            {
                var command = _database.GetStoredProcCommand("auth.spGetAppCatalog");

                var dataSet = new DataSet();
                _database.LoadDataSet(command, dataSet, "AppCatalog");

                var appCatalogs = dataSet.Tables["AppCatalog"];
                var models = new List<Models.AppCatalog>();
                foreach (DataRow row in appCatalogs.Rows)
                {
                    // ApplicationId and Name are nullable in the model, so DBNull maps to null.
                    // AppCatalogId is cast directly, and a DBNull there throws
                    // InvalidCastException, which the catch below logs and rethrows.
                    models.Add(new Models.AppCatalog
                    {
                        AppCatalogId = (int)row["AppCatalogId"],
                        ApplicationId = row["ApplicationId"] is DBNull ? null : (int?)row["ApplicationId"],
                        Name = row["Name"] is DBNull ? null : (string)row["Name"],
                    });
                }

                return models.ToArray();
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spGetAppCatalog",
                    Exception = ex,
                    Layer = typeof(AppCatalogDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Updates an existing AppCatalog record in the database.
        /// </summary>
        /// <param name="appCatalogId">The key to the existing record.</param>
        /// <param name="applicationId">The new ApplicationId</param>
        public void Update(int appCatalogId, int applicationId)
        {
            // The new application id is a non-nullable int, so this method cannot clear an
            // ApplicationId that Get may report as null.
            try
            {
                var command = _database.GetStoredProcCommand("auth.spUpdAppCatalogById");
                _database.AddInParameter(command, "@AppCatalogId", DbType.Int32, appCatalogId);
                _database.AddInParameter(command, "@ApplicationId", DbType.Int32, applicationId);
                _database.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                LogDetail logDetail = new LogDetail
                {
                    Message = "Unable to execute auth.spUpdAppCatalogById",
                    Exception = ex,
                    Layer = typeof(AppCatalogDA).FullName
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        #endregion Methods
    }
}
