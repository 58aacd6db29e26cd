// Stand-in for Enterprise Library's data block (not served by NuGet): own code, handing on to
// MySqlConnector. Only the members this project calls are here.
using System;
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// Builds a Database over the connection string <paramref name="name"/> of the config file;
        /// an unknown name throws.
        /// </summary>
        public static Database CreateDatabase(string name)
        {
            var settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException($"The connection string '{name}' is not in the configuration file.");
            return new Database(settings.ConnectionString);
        }
    }
}
