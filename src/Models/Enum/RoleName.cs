/*
 * Names the two roles, SEC and SSV, that Pocket seeding creates.
 */
namespace Tormevo.PowerCampus.Administration.Models.Enum
{
    public enum RoleName
    {
        SEC,
        SSV
    }
}
