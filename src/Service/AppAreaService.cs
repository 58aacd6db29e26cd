/*
 * Reads the app areas of an application through AppAreaDA, either as the full list or as the id of
 * the one area with a given AppAreaName; errors are logged with this class's name and rethrown.
 */
using System;
using System.Collections.Generic;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppAreaService
    {
        private AppAreaDA AppAreaDA { get; }

        public AppAreaService()
        {
            AppAreaDA = new AppAreaDA();
        }

        public List<AppArea> GetAppArea(int applicationId)
        {
            try
            {
                return AppAreaDA.GetByApplicationId(applicationId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public int GetAppAreaId(int applicationId, AppAreaName appAreaName)
        {
            try
            {
                // 0 is the not-found result. It is returned when the DA gives null, an empty list,
                // or no area with the requested name. For example, areas A and B with name C give
                // 0.
                int appAreaId = 0;
                var appAreas = AppAreaDA.GetByApplicationId(applicationId);

                if (appAreas?.Count > 0)
                {
                    // Find returns the first match, so if two areas share a name, the earlier one
                    // in the DA's order wins.
                    var area = appAreas.Find(f => f.Name == appAreaName);
                    if (area != null)
                        appAreaId = area.AppAreaId;
                }
                return appAreaId;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppAreaService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
    }
}
