/*
 * Holds a claim id and name with an optional role-claim id.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class SiteMapIdentityClaim
    {
        public int AppClaimId { get; set; }

        public string Name { get; set; }

        public int? AppRoleClaimId { get; set; }
    }
}
