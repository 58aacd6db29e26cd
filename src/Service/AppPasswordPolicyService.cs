/*
 * Finds, deletes and saves password policies for an application. A policy is fetched by id or
 * GUID, or found by following a chain of links: for an area, the area id leads to its creation
 * mode, then to the creation store, then to that store's policy id, which is matched in the
 * application's policy list. For a user, the chain runs from the user's creation store to the
 * store's policy. A missing link in either chain returns null rather than throwing, and most such
 * cases are logged. Every method logs any exception under this class's name and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppPasswordPolicyService : IDisposable
    {
        private AppPasswordPolicyDA AppPasswordPolicyDA { get; }

        public AppPasswordPolicyService() => this.AppPasswordPolicyDA = new AppPasswordPolicyDA();

        public void Delete(int appPasswordPolicyId)
        {
            try
            {
                // Ids of zero or below are skipped with no error, so deleting an unsaved policy
                // with id 0 does nothing.
                if (appPasswordPolicyId > 0)
                    this.AppPasswordPolicyDA.Delete(appPasswordPolicyId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public void Dispose() => GC.SuppressFinalize(this);

        public AppPasswordPolicy Get(int applicationId, AppAreaName appAreaName)
        {
            try
            {
                // These three services are created on each call rather than held as fields.
                var appAreaCreationModeService = new AppAreaCreationModeService();
                var appAreaService = new AppAreaService();
                var appStoreService = new AppStoreService();

                AppPasswordPolicy appPasswordPolicy = null;

                var appAreaId = appAreaService.GetAppAreaId(applicationId, appAreaName);
                // Only the first creation mode returned for the area is used, and any others are
                // ignored.
                var appAreaCreationMode = appAreaCreationModeService.GetByAppAreaId(appAreaId).FirstOrDefault();

                // A missing creation mode is logged as an error and returns null instead of
                // throwing.
                if (appAreaCreationMode == null)
                {
                    var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = "The app area creation mode does not exist." };
                    LoggerHelper.LogError(logDetail);

                    return appPasswordPolicy;
                }

                // A creation store id that matches no store of the application is logged like a
                // store without a policy.
                var appStore = appStoreService.Get(applicationId).Where(x => x.AppStoreId == appAreaCreationMode.CreationAppStoreId).FirstOrDefault();
                // The policy is picked by id from this application's own list. A store whose
                // policy id is not in that list therefore yields null with no log entry.
                if (appStore?.AppPasswordPolicyId != null)
                    appPasswordPolicy = Get(applicationId).Where(x => x.AppPasswordPolicyId == appStore.AppPasswordPolicyId).FirstOrDefault();
                else
                {
                    var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = "The app store does not have password policy." };
                    LoggerHelper.LogError(logDetail);
                }

                return appPasswordPolicy;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        /// <summary>
        /// This is the same list that the area-based Get filters and that Save searches for
        /// duplicate names.
        /// </summary>
        public List<AppPasswordPolicy> Get(int applicationId)
        {
            try
            {
                return this.AppPasswordPolicyDA.Get(applicationId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public AppPasswordPolicy GetByGuid(Guid guid)
        {
            try
            {
                return this.AppPasswordPolicyDA.GetByGuid(guid);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public AppPasswordPolicy GetById(int appPasswordPolicyId)
        {
            try
            {
                return this.AppPasswordPolicyDA.GetById(appPasswordPolicyId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public AppPasswordPolicy GetByUser(int applicationId, string username)
        {
            try
            {
                var appUserDA = new AppUserDA();
                var appStoreDA = new AppStoreDA();
                var appUser = appUserDA.GetUserByApplication(applicationId, username);

                // An unknown user, or a user with no creation store, returns null without logging,
                // unlike a store that lacks a policy.
                if (appUser == null)
                    return null;

                if (!appUser.CreationAppStoreId.HasValue)
                    return null;

                var appStore = appStoreDA.GetUserStoreById(appUser.CreationAppStoreId.Value);

                // A store that no longer exists or has no policy id is logged as an error and
                // yields null rather than an exception.
                if (appStore?.AppPasswordPolicyId != null)
                    return this.AppPasswordPolicyDA.GetById(appStore.AppPasswordPolicyId.Value);

                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = "The app store does not have password policy." };
                LoggerHelper.LogError(logDetail);

                return null;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public int Save(AppPasswordPolicy appPasswordPolicy)
        {
            try
            {
                // The return value is -1 for a null policy, the existing id when a new policy's
                // name is already taken, or otherwise whatever the data layer's Save returns.
                if (appPasswordPolicy == null)
                    return -1;

                // An id of 0 marks a new policy, and only new policies are checked for a duplicate
                // name. For example, adding a policy named Strict when the application already has
                // Strict with id 7 logs the conflict, saves nothing and returns 7.
                if (appPasswordPolicy.AppPasswordPolicyId == 0)
                {
                    var appPasswordPolicies = this.AppPasswordPolicyDA.Get(appPasswordPolicy.ApplicationId);
                    // String == compares names ordinally and case-sensitively, so "strict" and
                    // "Strict" are not treated as duplicates.
                    var appPasswordPolicyExists = appPasswordPolicies.Find(x => x.Name == appPasswordPolicy.Name);

                    if (appPasswordPolicyExists != null)
                    {
                        var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = "Password Policy Name already exists" };
                        LoggerHelper.LogError(logDetail);

                        return appPasswordPolicyExists.AppPasswordPolicyId;
                    }
                }

                return this.AppPasswordPolicyDA.Save(appPasswordPolicy);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordPolicyService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
    }
}
