/*
 * Gathers the filters for a user search: a keyword, name and id fields, creation and
 * authentication stores, lockout state and role. A store or role can be given either by its id or
 * by its guid, and every nullable field may be left unset.
 */
using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class UserSearchParameters
    {
        public string Keyword { get; set; }

        public string Username { get; set; }

        public string PeopleId { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastNamePrefix { get; set; }

        public string LastName { get; set; }

        public int? CreationAppStoreId { get; set; }

        public Guid? CreationAppStoreGuid { get; set; }

        public int? AuthenticationAppStoreId { get; set; }

        public Guid? AuthenticationAppStoreGuid { get; set; }

        public bool? IsLockedOut { get; set; }

        public int? RoleId { get; set; }

        public Guid? RoleGuid { get; set; }
    }
}
