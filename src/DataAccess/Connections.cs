/*
 * Exposes two compile-time string constants, grouped in a static class that cannot be
 * instantiated.
 */
namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public static class Connections
    {
        public const string PowerCampus = "PowerCampus";
        public const string PowerCampusIdentity = "PowerCampus.Auth";
    }
}
