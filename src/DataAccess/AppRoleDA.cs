/*
 * Reads and maintains application roles through auth stored procedures and one SQL scalar function
 * on the PowerCampus.Auth connection. Lookups by id and by name, and the full list, all map rows
 * through GetRole. GetByGuid builds a smaller AppRole with only Name and RoleGuid set. Save
 * inserts a role for an application and Update renames a role by id, and neither returns a value.
 * Every method logs a LogDetail naming the failed command and this class, then rethrows the
 * original exception.
 */
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppRoleDA : BaseDataAccess
    {
        public AppRoleDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Delete is keyed only by the role id and checks nothing first; for instance it does not
        /// consult IsCreationModeDefault.
        /// </summary>
        public void Delete(int appRoleId)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spDelRoleById");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spDelRoleById";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        public AppRole Get(int appRoleId)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetRoleById");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppRole");

                var dataTable = dataSet.Tables["AppRole"];

                // An id with no row returns null; rows after the first are ignored.
                if (dataTable.Rows.Count < 1)
                    return null;

                return GetRole(dataTable.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetRoleById";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Returns every row of auth.spGetRoles in result order, each mapped by GetRole; an empty
        /// result gives an empty list.
        /// </summary>
        public List<AppRole> Get()
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetRoles");

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppRole");

                var dataTable = dataSet.Tables["AppRole"];
                var appRoles = new List<AppRole>();

                foreach (DataRow row in dataTable.Rows)
                    appRoles.Add(GetRole(row));

                return appRoles;
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetRoles";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        public AppRole GetByGuid(Guid guid)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetAppRoleByGuid");

                _database.AddInParameter(dbCommand, "@RoleGuid", DbType.Guid, guid);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppRole");

                var dataTable = dataSet.Tables["AppRole"];

                // An unknown guid returns null. Only Name and RoleGuid are set here, so Id and
                // ApplicationId are not filled on this role, unlike the roles GetRole builds.
                if (dataTable.Rows.Count < 1)
                    return null;

                return new AppRole
                {
                    Name = dataTable.Rows[0]["Name"] is DBNull ? null : (string)dataTable.Rows[0]["Name"],
                    RoleGuid = (Guid)dataTable.Rows[0]["RoleGuid"]
                };
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetAppRoleByGuid";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Behaves like the lookup by id: a name with no match returns null, and only the first
        /// matching row is mapped.
        /// </summary>
        public AppRole GetByName(string name)
        {
            try
            {
                var dbCommand = _database.GetStoredProcCommand("auth.spGetRoleByName");

                _database.AddInParameter(dbCommand, "@Name", DbType.String, name);

                var dataSet = new DataSet();
                _database.LoadDataSet(dbCommand, dataSet, "AppRole");

                var dataTable = dataSet.Tables["AppRole"];

                if (dataTable.Rows.Count < 1)
                    return null;

                return GetRole(dataTable.Rows[0]);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spGetRoleByName";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        public bool IsCreationModeDefault(int appRoleId)
        {
            try
            {
                // Unlike the other methods, this runs a SQL text command that selects a scalar
                // function result, with @AppRoleId bound as a parameter rather than written into
                // the text.
                var dbCommand = _database.GetSqlStringCommand("select auth.fnIsRoleAssignedToCreationModes(@AppRoleId)");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, appRoleId);

                // The scalar is unboxed straight to bool, so the function must return a bit. A SQL
                // NULL comes back as DBNull, and the cast then throws; that exception is logged
                // and rethrown.
                return (bool)_database.ExecuteScalar(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute select auth.fnIsRoleAssignedToCreationModes(@AppRoleId)";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        public void Save(AppRole role)
        {
            try
            {
                // Only ApplicationId and Name are sent, and nothing comes back. To get the new
                // role's id and guid, callers can look it up again, for example with GetByName.
                var procedureName = "auth.spInsRoleByApplicationId";

                var dbCommand = _database.GetStoredProcCommand(procedureName);

                _database.AddInParameter(dbCommand, "@ApplicationId", DbType.Int32, role.ApplicationId);
                _database.AddInParameter(dbCommand, "@Name", DbType.String, role.Name);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spInsRoleByApplicationId";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        public void Update(AppRole role)
        {
            try
            {
                // Only the name is changed: role.Id selects the row, and ApplicationId is not
                // passed.
                var dbCommand = _database.GetStoredProcCommand("auth.spUpdRoleById");

                _database.AddInParameter(dbCommand, "@AppRoleId", DbType.Int32, role.Id);
                _database.AddInParameter(dbCommand, "@Name", DbType.String, role.Name);

                _database.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                LogDetail ld = new LogDetail();
                ld.Message = "Unable to execute auth.spUpdRoleById";
                ld.Exception = ex;
                ld.Layer = typeof(AppRoleDA).FullName;

                LoggerHelper.LogError(ld);

                throw;
            }
        }

        /// <summary>
        /// Converts a <see cref="DataRow"/> into <see cref="AppRole"/>
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static AppRole GetRole(DataRow row)
        {
            // The direct casts require AppRoleId and ApplicationId to be int and RoleGuid to be a
            // non-null Guid; only Name tolerates DBNull.
            AppRole role = new AppRole
            {
                ApplicationId = (int)row["ApplicationId"],
                Id = (int)row["AppRoleId"],
                Name = row["Name"] is DBNull ? null : (string)row["Name"],
                RoleGuid = (Guid)row["RoleGuid"]
            };

            return role;
        }
    }
}
