/*
 * Holds one area of an application: its numeric id and its enum name.
 */
using Tormevo.PowerCampus.Administration.Models.Enum;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppArea
    {
        public int AppAreaId { get; set; }

        public AppAreaName Name { get; set; }
    }
}
