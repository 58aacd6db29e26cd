/*
 * Holds a site map role name with its id and sort order.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapRole
    {
        public int SiteMapRoleId { get; set; }

        public string RoleName { get; set; }

        public int SortOrder { get; set; }
    }
}
