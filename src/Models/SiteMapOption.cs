/*
 * Holds a site map entry with its link id or external link, custom and assigned flags, and sort
 * order.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapOption
    {
        public int SiteMapOptionId { get; set; }

        public string LinkId { get; set; }

        public string ExternalLink { get; set; }

        public bool IsCustom { get; set; }

        public bool IsAssigned { get; set; }

        public int SortOrder { get; set; }
    }
}
