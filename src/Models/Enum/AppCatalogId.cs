/*
 * Catalog ids; None is also what lookups give for an application tied to no catalog.
 */
namespace Tormevo.PowerCampus.Administration.Models.Enum
{
    public enum AppCatalogId
    {
        None = 0,
        Pocket = 1
    }
}
