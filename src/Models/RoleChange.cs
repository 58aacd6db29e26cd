/*
 * Holds a role id and name with flags telling whether it is current or was deleted.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class RoleChange
    {
        public int PersonTypeRoleId { get; set; }

        public string Name { get; set; }

        public bool IsCurrent { get; set; }

        public bool WasDeleted { get; set; }
    }
}
