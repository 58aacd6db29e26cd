/*
 * Manages applications. Create rejects a name that is already used, writes the new application,
 * then links the given catalog entry to the new id. Delete and Update act on the id carried by the
 * passed application, and the two Get overloads read by id or by name. The constructor builds all
 * helper objects once per service instance. Each method logs any exception under this class's full
 * name and rethrows it, including its own ArgumentNullException for a null application.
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
    public class ApplicationService
    {
        private AppCatalogDA AppCatalogDA { get; }

        private AppCatalogService AppCatalogService { get; }

        private ApplicationDA ApplicationDA { get; }

        private AppRoleService AppRoleService { get; }

        private SelfServiceDataAccess SelfServiceDataAccess { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationService()
        {
            this.AppCatalogDA = new AppCatalogDA();
            this.ApplicationDA = new ApplicationDA();
            this.AppCatalogService = new AppCatalogService();
            this.AppRoleService = new AppRoleService();
            this.SelfServiceDataAccess = new SelfServiceDataAccess();
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public int Create(AppCatalogId appCatalogId, Application application)
        {
            try
            {
                if (application == null) throw new ArgumentNullException("application");

                // Duplicates are found by asking the data layer for applications with this name.
                // Any match logs the conflict and returns -1 without creating anything.
                if (ApplicationDA.Get(application.Name).Count() > 0)
                {
                    var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = string.Concat("Application Name Already Exists: ", application.Name) };
                    LoggerHelper.LogError(logDetail);

                    return -1;
                }

                // The catalog update needs the id returned here, which is why the application is
                // written before the catalog entry is touched.
                var applicationId = this.ApplicationDA.Create(application);
                this.AppCatalogService.Update(appCatalogId, applicationId);

                return applicationId;
            }
            catch (Exception ex)
            {
                // A null application reaches this catch too, so it is logged before the
                // ArgumentNullException goes back to the caller.
                var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="application"></param>
        public void Delete(Application application)
        {
            try
            {
                if (application == null) throw new ArgumentNullException("application");

                // Only the passed object's ApplicationId is used, and its other fields play no
                // part in the delete.
                this.ApplicationDA.Delete(application.ApplicationId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public Application Get(int applicationId)
        {
            try
            {
                return this.ApplicationDA.Get(applicationId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        /// <summary>
        /// Get all
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Application> Get(string name = null)
        {
            try
            {
                // The name, including the default null, is passed straight to the data layer.
                // Create relies on this same data-layer call with a name to detect duplicates.
                return this.ApplicationDA.Get(name);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="application"></param>
        public void Update(Application application)
        {
            try
            {
                if (application == null) throw new ArgumentNullException("application");

                // The id given to the data layer is read from the object itself, so the object's
                // ApplicationId decides which application is updated.
                this.ApplicationDA.Update(application.ApplicationId, application);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(ApplicationService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
    }
}
