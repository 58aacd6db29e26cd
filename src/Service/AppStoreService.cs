/*
 * Manages application stores through AppStoreDA and reads password policies through
 * AppPasswordPolicyDA, both created in the constructor. Delete and Save check their argument
 * before touching storage. Save first looks the store up by application and name. GetById then
 * joins a store with its password policy into an AppStoreDetail. Every method logs any exception,
 * including its own argument checks, through LoggerHelper and rethrows it.
 */
using System;
using System.Collections.Generic;
using Tormevo.PowerCampus.Logger;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;

namespace Tormevo.PowerCampus.Administration.Service
{
	public class AppStoreService
	{
		private AppPasswordPolicyDA AppPasswordPolicyDA { get; }
		private AppStoreDA AppStoreDA { get; }

		public AppStoreService()
		{
            AppStoreDA = new AppStoreDA();
			AppPasswordPolicyDA = new AppPasswordPolicyDA();
		}

		public void Delete(int storeId)
		{
			try
			{
				// Ids of zero or below are rejected before any delete call; because the check sits
				// inside the try, the exception is logged and rethrown like a storage failure.
				if (storeId <= 0)
					throw new ArgumentOutOfRangeException(nameof(storeId));

				AppStoreDA.DeleteAppStore(storeId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public List<AppStore> Get(int applicationId)
		{
			try
			{
				return AppStoreDA.GetAppStores(applicationId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public AppStore GetByGuid(Guid guid)
		{
			try
			{
				return AppStoreDA.GetByGuid(guid);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

	    /// <summary>
	    /// Uses the same lookup as GetStoreById but returns a reduced detail object and loads the
	    /// linked password policy with a second query.
	    /// </summary>
	    public AppStoreDetail GetById(int creationStoreId)
	    {
	        try
	        {

	            var appStore = AppStoreDA.GetUserStoreById(creationStoreId);
                if (appStore != null)
		        return new AppStoreDetail
		        {
		            Mode = appStore.Mode,
		            Name = appStore.Name,
                    SessionTimeoutMinutes = appStore.SessionTimeoutMinutes,
		            AppPasswordPolicy = appStore.AppPasswordPolicyId == null
		                ? null
		                : AppPasswordPolicyDA.GetById(appStore.AppPasswordPolicyId.Value)
		        };
                    // A missing store gives null rather than an exception, so callers must check
                    // the result.
                    return null;
	        }
	        catch (Exception ex)
	        {
	            var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
	            LoggerHelper.LogError(logDetail);
	            throw;
	        }
	    }

	    public AppStore GetStoreById(int appStoreId)
		{
			try
			{
				return AppStoreDA.GetUserStoreById(appStoreId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public int Save(AppStore appStore)
		{
			try
			{
				if (appStore == null)
					throw new ArgumentNullException(nameof(appStore));

				// Stores are unique by name within an application: if application 3 already has a
				// store with this name and id 7, Save logs an error-level entry without an
				// exception and returns 7 instead of inserting.
				var userStore = AppStoreDA.GetUserStoreByName(appStore.ApplicationId, appStore.Name);
				if (userStore != null)
				{
					var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = "AppStore already exists" };
					LoggerHelper.LogError(logDetail);
					return userStore.AppStoreId;
				}

				// Only a name not yet used in the application reaches the insert; its return value
				// is passed straight back.
				return AppStoreDA.SaveAppStore(appStore);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public int Update(AppStore appStore)
		{
			try
			{
				if (appStore == null)
					throw new ArgumentNullException(nameof(appStore));

				// Unlike Save, there is no lookup first; the result of UpdateAppStore is returned
				// unchanged.
				return AppStoreDA.UpdateAppStore(appStore);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail { Layer = typeof(AppStoreService).FullName, Message = ex.Message, Exception = ex };
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}
	}
}
