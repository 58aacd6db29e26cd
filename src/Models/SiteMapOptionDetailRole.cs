/*
 * Holds include and optional visibility flags for a site map option detail link; its own id is
 * nullable.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapOptionDetailRole
    {
        public int? SiteMapOptionDetailRoleId { get; set; }

        public int SiteMapOptionDetailId { get; set; }

        public string LinkId { get; set; }

        public bool IsCustom { get; set; }

        public bool IsInclude { get; set; }

        public bool? IsVisible { get; set; }
    }
}
