/*
 * Holds an entry tied to a site map option through SiteMapOptionId, with its link, custom and
 * assigned flags, optional name format category and sort order.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapOptionDetail
    {
        public int SiteMapOptionDetailId { get; set; }

        public int SiteMapOptionId { get; set; }

        public string LinkId { get; set; }

        public string ExternalLink { get; set; }

        public bool IsCustom { get; set; }

        public bool IsAssigned { get; set; }

        public int? NameFormatCategory { get; set; }

        public int SortOrder { get; set; }
    }
}
