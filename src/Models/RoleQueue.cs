/*
 * Holds one queued role action with its section, action and status text and the id of whoever
 * revised it.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class RoleQueue
    {
        public int RoleQueueId { get; set; }

        public string SectionName { get; set; }

        public string Action { get; set; }

        public string Status { get; set; }

        public string RevisionById { get; set; }
    }
}
