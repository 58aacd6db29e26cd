/*
 * Carries a creation mode of an area, flattened with the names and guids of its creation store,
 * authentication store and default role. In the tests, reads fill DefaultRoleName from the role,
 * and Update is refused when UserNameFormat is not JSON that AccountFormat.FromJson accepts.
 */
using System;
using Tormevo.PowerCampus.Administration.Models.Enum;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppAreaCreationMode
    {
        public int AppAreaCreationModeId { get; set; }

        public int AppAreaId { get; set; }

        public Guid AreaCreationModeGuid { get; set; }

        public string Name { get; set; }

        public int AuthenticationAppStoreId { get; set; }

        public string AuthenticationStoreName { get; set; }

        public Guid AuthenticationStoreGuid { get; set; }

        public int CreationAppStoreId { get; set; }

        public string CreationStoreName { get; set; }

        public Guid CreationStoreGuid { get; set; }

        /// <summary>
        /// Typed as StoreMode, while AppStore.Mode is a plain int; the tests compare them through a
        /// cast.
        /// </summary>
        public StoreMode CreationAppStoreMode { get; set; }

        public int DefaultRoleId { get; set; }

        public string DefaultRoleName { get; set; }

        public Guid RoleGuid { get; set; }

        public string UserNameFormat { get; set; }

        public byte SessionTimeoutMinutes { get; set; }

        /// <summary>
        /// Filled by GetById from the password policy that the store has been given.
        /// </summary>
        public AppPasswordPolicy PasswordPolicy { get; set; }
    }
}
