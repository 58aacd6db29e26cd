/*
 * Links applications to catalog entries and reads that link in both directions. GetAppCatalogId
 * and GetApplicationId each load the full catalog list from AppCatalogDA and search it in memory.
 * When no entry matches they return AppCatalogId.None or 0. Update writes the link first; for the
 * Pocket catalog only, it then seeds the application with synchronized roles and with default
 * claims, areas, stores and area creation modes. The data-access objects and the role service are
 * built once in the constructor and reused, and each method logs failures with this class's name
 * and rethrows.
 */
using System;
using System.Linq;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppCatalogService
    {
        private AppAreaCreationModeDA AppAreaCreationModeDA { get; }
        private AppAreaDA AppAreaDA { get; }
        private AppCatalogDA AppCatalogDA { get; }
        private AppClaimDA AppClaimDA { get; }
        private ApplicationDA ApplicationDA { get; }
        private AppRoleService AppRoleService { get; }
        private AppStoreDA AppStoreDA { get; }

        public AppCatalogService()
        {
            AppAreaCreationModeDA = new AppAreaCreationModeDA();
            AppAreaDA = new AppAreaDA();
            AppCatalogDA = new AppCatalogDA();
            AppClaimDA = new AppClaimDA();
            ApplicationDA = new ApplicationDA();
            AppStoreDA = new AppStoreDA();

            AppRoleService = new AppRoleService();
        }

        public System.Collections.Generic.IEnumerable<AppCatalog> Get()
        {
            try
            {
                return AppCatalogDA.Get();
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppCatalogService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public AppCatalogId GetAppCatalogId(int applicationId)
        {
            try
            {
                var appCatalogs = AppCatalogDA.Get();

                // Any runs first so that First below is only reached when a match exists; First
                // alone throws when nothing matches.
                if (appCatalogs.Any(x => x.ApplicationId == applicationId))
                {
                    // The stored numeric AppCatalogId is cast to the enum; for a matching row with
                    // AppCatalogId 3, the enum member with value 3 is returned.
                    return (AppCatalogId)appCatalogs.First(a => a.ApplicationId == applicationId)?.AppCatalogId;
                }
                return AppCatalogId.None;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppCatalogService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public int GetApplicationId(AppCatalogId appCatalogId)
        {
            try
            {
                var appCatalogs = AppCatalogDA.Get();
                // The enum is cast to int to compare with the stored numeric id, so only a row
                // whose AppCatalogId equals the enum's value matches.
                var data = appCatalogs.FirstOrDefault(ac => ac.AppCatalogId == (int)appCatalogId);

                // 0 when no catalog entry has this id.
                return data?.ApplicationId ?? 0;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppCatalogService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void Update(AppCatalogId appCatalogId, int applicationId)
        {
            try
            {
                // When a new catalog is added to the database this function also needs to be updated for the
                // special circumstances of that catalog.
                AppCatalogDA.Update((int)appCatalogId, applicationId);

                // The application is read after the catalog write, and its ApplicationId drives
                // every Pocket setup step below.
                var application = ApplicationDA.Get(applicationId);

                // Other catalog ids get only the link written above, with no further setup.
                if (appCatalogId == AppCatalogId.Pocket)
                {
                    // Roles are synchronized first. Creation-mode defaults come last, after the
                    // areas and stores that a creation mode refers to by area id and creation
                    // store id.
                    AppRoleService.Synchronize(application.ApplicationId);
                    AppClaimDA.CreateDefaults(application.ApplicationId);
                    AppAreaDA.CreateDefaults(application.ApplicationId);
                    AppStoreDA.CreateDefaults(application.ApplicationId);
                    AppAreaCreationModeDA.CreateDefaults(application.ApplicationId);
                }
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppCatalogService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
    }
}
