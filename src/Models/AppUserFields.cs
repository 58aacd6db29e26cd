/*
 * Carries a list of user ids with lockout, change-password-at-next-logon and store values; either
 * store id may be null.
 */
using System.Collections.Generic;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppUserFields
    {
        public List<int> AppUserIds { get; set; }

        public bool IsLockedOut { get; set; }

        public bool ChangePasswordAtNextLogon { get; set; }

        public int? CreationAppStoreId { get; set; }

        public int? AuthenticationAppStoreId { get; set; }
    }
}
