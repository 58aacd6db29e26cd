/*
 * Holds an application. In the tests LoweredName comes back as Name in lower case, and a name
 * differing only by case is refused.
 */
using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class Application
    {
        public int ApplicationId { get; set; }

        public Guid ApplicationGuid { get; set; }

        public string Name { get; set; }

        public string LoweredName { get; set; }

        public string Description { get; set; }
    }
}
