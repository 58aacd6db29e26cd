/*
 * Two account states, Locked and InvalidStoreGuids, numbered 0 and 1 by default.
 */
namespace Tormevo.PowerCampus.Administration.Models.Enum
{
    public enum UserAccountStatus
    {
        Locked,
        InvalidStoreGuids
    }
}
