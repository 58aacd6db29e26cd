using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySqlConnector;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Logic;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;

namespace Tormevo.PowerCampus.Administration.Tests
{
    /// <summary>
    /// Rows that no call of the project creates, inserted with parameterized SQL, and the pieces the
    /// tests build as the project itself does.
    /// </summary>
    internal static class TestData
    {
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>Runs one statement on the named connection and returns the last inserted id.</summary>
        public static int Execute(string connectionName, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings[connectionName].ConnectionString);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            command.ExecuteNonQuery();
            return (int)command.LastInsertedId;
        }

        public static int Auth(string sql, params (string, object)[] parameters) => Execute("PowerCampus.Auth", sql, parameters);

        public static int Dbo(string sql, params (string, object)[] parameters) => Execute("PowerCampus", sql, parameters);

        /// <summary>A new application under no catalog.</summary>
        public static int NewApplication() =>
            new ApplicationService().Create(AppCatalogId.None, new Application { ApplicationGuid = Guid.NewGuid(), Name = Unique("App") });

        /// <summary>
        /// A new application with the defaults the Pocket catalog seeds, made by the same calls
        /// without moving the shared Pocket catalog row.
        /// </summary>
        public static int SeededApplication()
        {
            var id = NewApplication();
            new AppRoleService().Synchronize(id);
            new AppClaimDA().CreateDefaults(id);
            new AppAreaDA().CreateDefaults(id);
            new AppStoreDA().CreateDefaults(id);
            new AppAreaCreationModeDA().CreateDefaults(id);
            return id;
        }

        /// <summary>The user manager as AppRoleService builds it.</summary>
        public static IdentityUserManager UserManager() =>
            new IdentityUserManager(new IdentityUserStore(), Options.Create(new IdentityOptions()), new PasswordHasher<AppUser>(), new List<UserValidator<AppUser>>(), new List<CustomPasswordPolicy>(), null, new IdentityErrorDescriber(), null, new Logger<UserManager<AppUser>>(new LoggerFactory()));
    }
}
