/*
 * Holds a role of an application with its guid and its record types; Pocket seeding makes SEC and
 * SSV.
 */
using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppRole
    {
        public int Id { get; set; }

        public int ApplicationId { get; set; }

        public string Name { get; set; }

        public Guid RoleGuid { get; set; }

        public RecordType[] Recordtypes { get; set; }
    }
}
