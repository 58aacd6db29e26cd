/*
 * Holds the name parts, email, government id and people id of a user account.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class UserAccount
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string GovernmentId { get; set; }

        public string PeopleId { get; set; }
    }
}
