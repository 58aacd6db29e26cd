using System;
using System.Threading.Tasks;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    /// <summary>
    /// Reads application users for the role service.
    /// </summary>
    public class AppUserService
    {
        private AppUserDA AppUserDA { get; }

        public AppUserService() => this.AppUserDA = new AppUserDA();

        /// <summary>
        /// Returns null when no user has this id.
        /// </summary>
        public Task<AppUser> Get(int appUserId)
        {
            try
            {
                return Task.FromResult(this.AppUserDA.Get(appUserId));
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppUserService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
    }
}
