/*
 * Holds a record type's code and description together with the person type role it maps to.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class RecordType
    {
        public int RecordTypeId { get; set; }

        public string CodeValueKey { get; set; }

        public string Description { get; set; }

        public int PersonTypeRoleId { get; set; }

        public string PersonTypeRoleName { get; set; }
    }
}
