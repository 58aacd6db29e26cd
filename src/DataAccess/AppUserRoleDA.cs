/*
 * Reads and changes the links between application users and roles on the "PowerCampus.Auth"
 * connection, which the base class opens during construction. Adds and removes work either by user
 * id and role name or by user and role GUIDs. The read methods run one stored procedure and map
 * each row to an AppRole through GetRole, and GetRoles keeps only the names. RoleHasUsers runs an
 * inline parameterized count query instead. Every public method logs a failure with this class as
 * the layer and then rethrows it, so callers still receive the original exception.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
	public class AppUserRoleDA:BaseDataAccess
	{
		public AppUserRoleDA():base("PowerCampus.Auth")
		{
		}

		/// <summary>
		/// A null or empty name makes this a no-op with no database call. A null user fails at
		/// user.Id inside the try, so it is logged and rethrown like a database error.
		/// </summary>
		public void AddToRole(AppUser user, string name)
		{
			try
			{
				if (String.IsNullOrEmpty(name))
					return;

				var cmd=_database.GetStoredProcCommand("auth.spInsUserRole");
				_database.AddInParameter(cmd, "@AppUserId", DbType.Int32, user.Id);
				_database.AddInParameter(cmd, "@Name", DbType.String, name);
				_database.ExecuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spInsUserRole";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				// A bare throw rethrows the same exception with its stack trace intact after
				// logging; the other methods follow the same pattern.
				throw;
			}
		}

		public void AddToRoleByGuid(Guid userGuid, Guid roleGuid)
		{
			try
			{
				// An empty GUID on either side makes the call a silent no-op rather than an error.
				if (userGuid == Guid.Empty || roleGuid == Guid.Empty)
					return;

				var cmd = _database.GetStoredProcCommand("auth.spInsUserRolebyGuid");
				_database.AddInParameter(cmd, "@UserGuid", DbType.Guid, userGuid);
				_database.AddInParameter(cmd, "@RoleGuid", DbType.Guid, roleGuid);
				_database.ExecuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spInsUserRolebyGuid";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		/// <summary>
		/// Runs the same procedure as GetRolesById but returns only role names, in row order. A
		/// role whose Name is DBNull adds a null entry, and no rows give an empty list.
		/// </summary>
		public IList<string> GetRoles(int appUserId)
		{
			try
			{
				var cmd = _database.GetStoredProcCommand("auth.spGetRolesByUserId");
				_database.AddInParameter(cmd, "@AppUserId", DbType.Int32, appUserId);

				var ds = new DataSet();
				// The result is loaded into a table named AppRole and then read back by that same
				// name.
				_database.LoadDataSet(cmd, ds, "AppRole");
				var tbl = ds.Tables["AppRole"];

				var list = new List<string>();
				foreach (DataRow row in tbl.Rows)
				{
					AppRole role=GetRole(row);
					list.Add(role.Name);
				}

				return list;
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spGetRolesByUserId";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		public List<AppRole> GetRolesById(int appUserId)
		{
			try
			{
				var cmd = _database.GetStoredProcCommand("auth.spGetRolesByUserId");
				_database.AddInParameter(cmd, "@AppUserId", DbType.Int32, appUserId);

				var ds = new DataSet();
				_database.LoadDataSet(cmd, ds, "AppRole");
				var tbl = ds.Tables["AppRole"];

				var list = new List<AppRole>();
				foreach (DataRow row in tbl.Rows)
				{
					list.Add(GetRole(row));
				}

				return list;
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spGetRolesByUserId";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		/// <summary>
		/// Unlike AddToRole, roleName is not checked here, so a null or empty name is passed on to
		/// the procedure.
		/// </summary>
		public void RemoveFromRole(AppUser user, string roleName)
		{
			try
			{
				var cmd = _database.GetStoredProcCommand("auth.spDelUserRole");
				_database.AddInParameter(cmd, "@AppUserId", DbType.Int32, user.Id);
				_database.AddInParameter(cmd, "@Name", DbType.String, roleName);
				_database.ExecuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spDelUserRole";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		public void RemoveFromRoleByGuid(Guid userGuid, Guid roleGuid)
		{
			try
			{
				if (userGuid == Guid.Empty || roleGuid == Guid.Empty)
					return;

				var cmd = _database.GetStoredProcCommand("auth.spDelUserRoleByGuid");
				_database.AddInParameter(cmd, "@UserGuid", DbType.Guid, userGuid);
				_database.AddInParameter(cmd, "@RoleGuid", DbType.Guid, roleGuid);
				_database.ExecuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute auth.spDelUserRoleByGuid";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		/// <summary>
		/// True when at least one auth.AppUserRole row references this role id. Because of the
		/// inner join, a link whose id has no auth.AppRole row is not counted.
		/// </summary>
		public bool RoleHasUsers(int appRoleId)
		{
			try
			{
				string usersCountSql = @"Select count(*) UsersCount From auth.AppUserRole aur
                                Inner join auth.AppRole ar on aur.AppRoleId = ar.AppRoleId
                                Where ar.AppRoleId = @AppRoleId";

				var cmd = _database.GetSqlStringCommand(usersCountSql);
				_database.AddInParameter(cmd, "@AppRoleId", DbType.Int32, appRoleId);
				var ds = new DataSet();
				_database.LoadDataSet(cmd, ds, "RoleHasUsers");
				var tbl = ds.Tables["RoleHasUsers"];
				// A table with no row is treated as a role with no users rather than as an error.
				if (tbl.Rows.Count < 1)
					return false;

				// count(*) yields one row, whose integer type depends on the provider; a role with
				// no members returns 0, not an empty table.
				int count = Convert.ToInt32(tbl.Rows[0]["UsersCount"]);
				return count > 0;
			}
			catch (Exception ex)
			{ 
				LogDetail ld = new LogDetail();
				ld.Message = "Unable to execute query on RoleHasUsers method.";
				ld.Exception = ex;
				ld.Layer = typeof(AppUserRoleDA).FullName;
				LoggerHelper.LogError(ld);
				throw;
			}
		}

		/// <summary>
		/// ApplicationId, AppRoleId and RoleGuid are cast directly, so a DBNull or another column
		/// type there throws InvalidCastException through the caller's log-and-rethrow. Only Name
		/// maps DBNull to null.
		/// </summary>
		private static AppRole GetRole(DataRow row)
		{
			AppRole role = new AppRole()
			{
				ApplicationId = (Int32)row["ApplicationId"],
				Id = (Int32)row["AppRoleId"],
				Name = (row["Name"] is DBNull ? null : (String)row["Name"]),
				RoleGuid= (Guid)row["RoleGuid"],
            };
			return role;
		}
	}
}
