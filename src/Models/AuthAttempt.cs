/*
 * Holds the optional attempts left and lockout time left after a sign-in try.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AuthAttempt
    {
        public int? RemainingAttempts { get; set; }

        public int? RemainingLockedOutTime { get; set; }
    }
}
