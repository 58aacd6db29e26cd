/*
 * Base for data-access classes: the constructor resolves the named connection through
 * DatabaseFactory into _database, which subclasses use to build and run commands.
 */
using System;

using Microsoft.Practices.EnterpriseLibrary.Data;

using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
	public class BaseDataAccess
	{
		public string _connectionName;
		protected Database _database;

		public BaseDataAccess(string connectionName)
		{
			_connectionName = connectionName;
			InitializeDatabase();
		}

		private bool InitializeDatabase()
		{
			try
			{
				// A failure is logged and rethrown, so the derived constructor fails as well.
				_database = DatabaseFactory.CreateDatabase(_connectionName);
				return true;
			}
			catch (Exception ex)
			{
				LogDetail ld = new LogDetail();
				ld.Layer = typeof(BaseDataAccess).FullName;
				ld.Message = ex.Message;
				ld.Exception = ex;
				LoggerHelper.LogError(ld);
				throw;
			}
		}
	}
}
