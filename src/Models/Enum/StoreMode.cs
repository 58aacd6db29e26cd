/*
 * Declares no named members; the tests cast plain ints into it.
 */
namespace Tormevo.PowerCampus.Administration.Models.Enum
{
    public enum StoreMode
    {
    }
}
