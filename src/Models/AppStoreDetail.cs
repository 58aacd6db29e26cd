/*
 * Holds a store's name, mode and timeout with its whole password policy, as GetById returns it.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppStoreDetail
    {
        public string Name { get; set; }

        public int Mode { get; set; }

        public byte SessionTimeoutMinutes { get; set; }

        public AppPasswordPolicy AppPasswordPolicy { get; set; }
    }
}
