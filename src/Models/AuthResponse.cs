/*
 * Bundles a sign-in status with its attempt counts and whether the password must change.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AuthResponse
    {
        public AuthStatus Status { get; set; }

        public AuthAttempt Attempt { get; set; }

        public bool ChangePasswordAtNextLogon { get; set; }
    }
}
