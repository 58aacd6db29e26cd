/*
 * Holds one claim name of an application, such as the seeded Users.View.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppClaim
    {
        public int AppClaimId { get; set; }

        public int ApplicationId { get; set; }

        public string Name { get; set; }
    }
}
