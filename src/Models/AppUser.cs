using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppUser
    {
        public int Id { get; set; }

        public Guid UserGuid { get; set; }

        public int ApplicationId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public string PasswordHash { get; set; }

        /// <summary>
        /// Not stored: each user starts with a new stamp, as Identity's own users do, since the user
        /// manager refuses to save a user whose stamp is null.
        /// </summary>
        public string SecurityStamp { get; set; } = Guid.NewGuid().ToString();

        public bool LockoutEnabled { get; set; }

        public bool ChangePasswordAtNextLogon { get; set; }

        public int? CreationAppStoreId { get; set; }

        public string CreationAppStoreName { get; set; }

        public Guid CreationStoreGuid { get; set; }

        public int? AuthenticationAppStoreId { get; set; }

        public Guid AuthenticationStoreGuid { get; set; }

        public int? Mode { get; set; }

        public int? AuthenticationMode { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? LastLogin { get; set; }

        public DateTime? LastLockout { get; set; }

        public DateTime? LastPasswordChanged { get; set; }
    }
}
