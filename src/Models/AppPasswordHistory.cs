/*
 * Pairs a user id with one stored password value of that user.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppPasswordHistory
    {
        public int AppUserId { get; set; }

        public string Password { get; set; }
    }
}
