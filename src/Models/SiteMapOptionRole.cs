/*
 * Holds include and optional visibility flags for a site map option link; its own id is nullable.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapOptionRole
    {
        public int? SiteMapOptionRoleId { get; set; }

        public int SiteMapOptionId { get; set; }

        public string LinkId { get; set; }

        public bool IsCustom { get; set; }

        public bool IsInclude { get; set; }

        public bool? IsVisible { get; set; }
    }
}
