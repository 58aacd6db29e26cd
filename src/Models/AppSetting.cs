/*
 * Holds the area, section and label names that locate one setting.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppSetting
    {
        public string AreaName { get; set; }

        public string SectionName { get; set; }

        public string LabelName { get; set; }
    }
}
