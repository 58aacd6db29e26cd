/*
 * Holds a named password policy of an application, covering length and character rules, expiry,
 * reuse of earlier passwords, and lockout. The counts for expiry days, earlier passwords, login
 * attempts and lockout minutes are nullable and sit beside the switches they go with. Saving a
 * policy under a name the application already has returns the existing id. IsUsed reads true once
 * a store refers to the policy.
 */
using System;
using Tormevo.PowerCampus.Administration.Models.Enum;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppPasswordPolicy
    {
        public int AppPasswordPolicyId { get; set; }

        public int ApplicationId { get; set; }

        public Guid PasswordPolicyGuid { get; set; }

        public string Name { get; set; }

        public StoreMode StoreMode { get; set; }

        public bool CanChangePassword { get; set; }

        public string ChangePasswordUrl { get; set; }

        public byte MinimumLength { get; set; }

        public bool NumbersRequired { get; set; }

        public bool LowerCaseRequired { get; set; }

        public bool UpperCaseRequired { get; set; }

        public bool SpecialCharacterRequired { get; set; }

        public bool PasswordExpiration { get; set; }

        public short? ExpirationDays { get; set; }

        public bool CompareAgainstPreviousPwd { get; set; }

        public byte? PreviousPwdNumber { get; set; }

        public bool EnforceLockout { get; set; }

        public byte? MaximumLoginAttempts { get; set; }

        public short? LockoutMinutes { get; set; }

        public bool IsUsed { get; set; }
    }
}
