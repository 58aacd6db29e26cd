/*
 * Names application areas; Pocket seeding creates only the UserAccount area.
 */
namespace Tormevo.PowerCampus.Administration.Models.Enum
{
    public enum AppAreaName
    {
        ENTERPRISE,
        UserAccount
    }
}
