/*
 * Reads and records a user's previous passwords by passing each call straight to one data-access
 * object that the constructor creates. Get returns the stored entries for an app user id as
 * strings, and Save writes one history record; neither method checks its argument before handing
 * it on. Any exception from the data layer is logged with this class's full name as the layer and
 * then rethrown, so callers still see the original failure.
 */
using System;
using System.Collections.Generic;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppPasswordHistoryService : IDisposable
    {
        private AppPasswordHistoryDA AppPasswordHistoryDA { get; }

        public AppPasswordHistoryService() => this.AppPasswordHistoryDA = new AppPasswordHistoryDA();

        public void Dispose() => GC.SuppressFinalize(this);

        public IEnumerable<string> Get(int appUserId)
        {
            try
            {
                return this.AppPasswordHistoryDA.Get(appUserId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordHistoryService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                // A bare throw rethrows the same exception with its original stack trace after it
                // has been logged.
                throw;
            }
        }

        public void Save(AppPasswordHistory appPasswordHistory)
        {
            try
            {
                this.AppPasswordHistoryDA.Save(appPasswordHistory);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordHistoryService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
    }
}
