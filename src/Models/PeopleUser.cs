/*
 * Holds a person's ids, user name and name parts, with legal and display names, pronoun, email and
 * government id. PersonId is the numeric key, while PeopleId and PeopleCodeId are strings.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class PeopleUser
    {
        public int PersonId { get; set; }

        public string PeopleId { get; set; }

        public string PeopleCodeId { get; set; }

        public string UserName { get; set; }

        public string Prefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastNamePrefix { get; set; }

        public string LastName { get; set; }

        public string Suffix { get; set; }

        public string Nickname { get; set; }

        public string LegalName { get; set; }

        public string DisplayName { get; set; }

        public string Pronoun { get; set; }

        public string Email { get; set; }

        public string GovernmentId { get; set; }
    }
}
