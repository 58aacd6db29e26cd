/*
 * Holds how accounts are provisioned in an area. It records the authentication and creation store
 * names, the account format JSON with its default, the role given, and the person who last revised
 * it.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class UserAccountProvision
    {
        public int UserAccountProvisionId { get; set; }

        public int Area { get; set; }

        public string UserStoreNameAuth { get; set; }

        public string UserStoreNameCreation { get; set; }

        public string AccountFormatJson { get; set; }

        public string AccountFormatJsonDefault { get; set; }

        public int RoleId { get; set; }

        public string RoleName { get; set; }

        public int RevisionPersonId { get; set; }
    }
}
