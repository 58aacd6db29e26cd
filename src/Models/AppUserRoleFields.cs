/*
 * Carries user ids with the role names to add to them and to remove from them.
 */
using System.Collections.Generic;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppUserRoleFields
    {
        public List<int> AppUserIds { get; set; }

        public List<string> RolesToAdd { get; set; }

        public List<string> RolesToRemove { get; set; }
    }
}
