/*
 * Holds a user store of an application with its mode, its session timeout and an optional password
 * policy. The policy's guid and name come back alongside its id. Saving a name the application
 * already has returns the existing store's id. InUse reads true for the seeded store that users
 * are created in.
 */
using System;
using Tormevo.PowerCampus.Administration.Models.Enum;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppStore
    {
        public int AppStoreId { get; set; }

        public int ApplicationId { get; set; }

        public Guid StoreGuid { get; set; }

        public string Name { get; set; }

        public int Mode { get; set; }

        public byte SessionTimeoutMinutes { get; set; }

        public int? AppPasswordPolicyId { get; set; }

        public Guid? AppPasswordPolicyGuid { get; set; }

        public string AppPasswordPolicyName { get; set; }

        public ForgotPasswordOption? ForgotPasswordOption { get; set; }

        public string ForgotPasswordURL { get; set; }

        public byte? TokenExpirationMinutes { get; set; }

        public bool InUse { get; set; }
    }
}
