/*
 * Holds a catalog entry; ApplicationId is null while no application is tied to it.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppCatalog
    {
        public int AppCatalogId { get; set; }

        public int? ApplicationId { get; set; }

        public string Name { get; set; }
    }
}
