/*
 * Sign-in outcome; LockedOut is its only named value, fixed at 1.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public enum AuthStatus
    {
        LockedOut = 1
    }
}
