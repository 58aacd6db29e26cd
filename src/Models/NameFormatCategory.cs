/*
 * Pairs a name format category id with its category text.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class NameFormatCategory
    {
        public int NameFormatCategoryId { get; set; }

        public string Category { get; set; }
    }
}
