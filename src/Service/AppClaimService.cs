/*
 * Service layer over AppClaimDA for application claims: create, seed defaults, delete, look up by
 * application and claim name or by id, and update. Most methods log a failure with this class's
 * name and rethrow it. CreateDefault instead logs the failure and returns false, so its callers
 * get a status flag rather than an exception.
 */
using System;
using System.Collections.Generic;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppClaimService
    {
        private AppClaimDA AppClaimDA { get; }

        public AppClaimService()
        {
            AppClaimDA = new AppClaimDA();
        }

        public void Create(AppClaim claim)
        {
            try
            {
                // The ArgumentNullException is thrown inside the try, so it is logged like a DA
                // failure before it reaches the caller.
                if (claim == null)
                    throw new ArgumentNullException(nameof(claim));

                AppClaimDA.SaveClaim(claim);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public bool CreateDefault(int applicationId)
        {
            try
            {
                AppClaimDA.CreateDefaults(applicationId);
                // True only means CreateDefaults returned without throwing.
                return true;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                // Returns false instead of rethrowing; the exception detail survives only in the
                // log.
                return false;
            }
        }

        public void Delete(AppClaim claim)
        {
            try
            {
                // The same null guard as Create, thrown inside the try so it is logged too.
                if (claim == null)
                    throw new ArgumentNullException(nameof(claim));

                // Only AppClaimId is passed on; the other fields of the claim play no part in the
                // delete.
                AppClaimDA.DeleteClaim(claim.AppClaimId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public IEnumerable<AppClaim> Get(int applicationId, string claimName)
        {
            try
            {
                // Both filters go straight to the DA; no null or empty check on claimName happens
                // here.
                return AppClaimDA.GetClaims(applicationId, claimName);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public AppClaim Get(int appClaimId)
        {
            try
            {
                // Looks up one claim by its id, with no further checks here.
                return AppClaimDA.GetClaim(appClaimId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void Update(AppClaim claim)
        {
            try
            {
                // Unlike Create and Delete there is no null guard here, so the claim is passed to
                // the DA exactly as received.
                AppClaimDA.UpdateClaim(claim);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppClaimService).FullName,
                    Message = ex.Message,
                    Exception = ex,
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
    }
}
