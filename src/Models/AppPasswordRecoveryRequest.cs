/*
 * Ties a user to a recovery token guid and the minutes that token stays valid.
 */
using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppPasswordRecoveryRequest
    {
        public int AppPasswordRecoveryRequestId { get; set; }

        public int AppUserId { get; set; }

        public Guid RequestToken { get; set; }

        public int ExpirationMinutes { get; set; }
    }
}
