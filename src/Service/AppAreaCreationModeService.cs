/*
 * Service layer over AppAreaCreationModeDA for the creation modes of app areas: create, delete,
 * list by area, look up by Guid or id, and update. Every method forwards to the data-access object
 * built in the constructor. On any exception it logs a LogDetail tagged with this class's full
 * name and rethrows the original exception. GetById does more than forward: it fills in the
 * creation store's mode from AppStoreDA and replaces the password policy with the record loaded by
 * AppPasswordPolicyService. Update parses a non-empty UserNameFormat with AccountFormat.FromJson
 * before writing.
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
    public class AppAreaCreationModeService
    {
        /// <summary>
        /// Created once in the constructor and shared by every method of the instance.
        /// </summary>
        private AppAreaCreationModeDA AppAreaCreationModeDA { get; }

        public AppAreaCreationModeService() => AppAreaCreationModeDA = new AppAreaCreationModeDA();

        public bool Create(AppAreaCreationMode appAreaCreationMode)
        {
            try
            {
                return AppAreaCreationModeDA.Create(appAreaCreationMode);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaCreationModeService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                // A bare throw rethrows the caught exception with its original stack trace after
                // logging.
                throw;
            }
        }

        public bool Delete(int appAreaCreationModeId)
        {
            try
            {
                return AppAreaCreationModeDA.Delete(appAreaCreationModeId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaCreationModeService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public List<AppAreaCreationMode> GetByAppAreaId(int appAreaId)
        {
            try
            {
                return AppAreaCreationModeDA.GetByAppAreaId(appAreaId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaCreationModeService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

      /// <summary>
      /// Use this method to look up the AppAreaCreationMode by Guid.
      /// </summary>
      /// <param name="guid">The unique identifier of the app area creation mode</param>
      /// <returns>The found app area creation mode</returns>
      public AppAreaCreationMode GetByGuid(Guid guid)
      {
         try
         {
            return AppAreaCreationModeDA.GetByGuid(guid);
         }
         catch (Exception ex)
         {
            var logDetail = new LogDetail
            {
               Layer = typeof(AppAreaCreationModeService).FullName,
               Message = ex.Message,
               Exception = ex,
            };
            LoggerHelper.LogError(logDetail);
            throw;
         }
      }

      public AppAreaCreationMode GetById(int appAreaCreationModeId)
        {
            try
            {
                // The DA returns a sequence; only its first item is used, and null is returned
                // unchanged when nothing matches.
                AppAreaCreationMode appAreaCreationMode = AppAreaCreationModeDA.GetById(appAreaCreationModeId).FirstOrDefault();
                if (appAreaCreationMode != null)
                {
                    // Writes the requested id onto the result, so the returned object carries the
                    // id it was asked for.
                    appAreaCreationMode.AppAreaCreationModeId = appAreaCreationModeId;

                    var appStoreDA = new AppStoreDA();
                    // The store mode is copied only when the creation store is found. Otherwise
                    // CreationAppStoreMode keeps whatever value the DA gave it. The numeric Mode
                    // is cast straight to the StoreMode enum.
                    var appStore = appStoreDA.GetUserStoreById(appAreaCreationMode.CreationAppStoreId);
                    if (appStore != null)
                        appAreaCreationMode.CreationAppStoreMode = (StoreMode)appStore.Mode;

                    var appPasswordPolicyService = new AppPasswordPolicyService();
                    // Only the policy id from the loaded row is used; the whole PasswordPolicy
                    // object is replaced by what the password-policy service returns for that id.
                    appAreaCreationMode.PasswordPolicy = appPasswordPolicyService.GetById(appAreaCreationMode.PasswordPolicy.AppPasswordPolicyId);
                }
                return appAreaCreationMode;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaCreationModeService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public bool Update(AppAreaCreationMode appAreaCreationMode)
        {
            try
            {
                // A null argument yields false rather than an exception, so nothing reaches the DA
                // or the log.
                if (appAreaCreationMode == null)
                    return false;

                // A null or empty format skips the check and is written as it is. A non-empty one
                // must parse, and if FromJson returns null the method returns false without
                // calling the DA.
                if (!string.IsNullOrEmpty(appAreaCreationMode.UserNameFormat))
                {
                    var format = AccountFormat.FromJson(appAreaCreationMode.UserNameFormat);
                    if (format == null)
                        return false;
                }
                return AppAreaCreationModeDA.Update(appAreaCreationMode);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaCreationModeService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
    }
}
