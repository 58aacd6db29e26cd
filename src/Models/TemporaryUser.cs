/*
 * Holds a user's id, user name, first and last name and email.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class TemporaryUser
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }
    }
}
