/*
 * Creates, deletes and fetches password recovery requests through one data-access object, and
 * fetches each request by its Guid token. Create returns the value given by the data layer. Every
 * call logs any exception under this class's name and rethrows it.
 */
using System;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppPasswordRecoveryRequestService
    {
        private AppPasswordRecoveryRequestDA AppPasswordRecoveryRequestDA { get; }

        public AppPasswordRecoveryRequestService() => this.AppPasswordRecoveryRequestDA = new AppPasswordRecoveryRequestDA();

        public int Create(AppPasswordRecoveryRequest appPasswordRecoveryRequest)
        {
            try
            {
                // A null request throws ArgumentNullException inside the try. The catch below logs
                // it before rethrowing, so a null argument also leaves an error entry in the log.
                if (appPasswordRecoveryRequest == null) throw new ArgumentNullException("appPasswordRecoveryRequest");

                return this.AppPasswordRecoveryRequestDA.Create(appPasswordRecoveryRequest);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordRecoveryRequestService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public void Delete(int appPasswordRecoveryRequestId)
        {
            try
            {
                // The id goes to the data layer as given, with no check that it is positive.
                this.AppPasswordRecoveryRequestDA.Delete(appPasswordRecoveryRequestId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordRecoveryRequestService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }

        public AppPasswordRecoveryRequest Get(Guid requestToken)
        {
            try
            {
                return this.AppPasswordRecoveryRequestDA.Get(requestToken);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail { Layer = typeof(AppPasswordRecoveryRequestService).FullName, Message = ex.Message, Exception = ex };
                LoggerHelper.LogError(logDetail);

                throw;
            }
        }
    }
}
