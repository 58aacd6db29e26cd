/*
 * Runs the administration services end to end: it creates a Pocket-catalog application, creates a
 * user with a password through the Identity user manager, gives that user the SEC role, and prints
 * the application's roles, areas and stores and the user's roles. Each step feeds the next. The
 * new application id keys the store lookup, the first store's id goes on the user, and the user
 * read back by name supplies the id the role service needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Tormevo.PowerCampus.Administration.Logic;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;

// An application under the Pocket catalog, which seeds its roles, areas and stores.
var applicationId = new ApplicationService().Create(AppCatalogId.Pocket,
    new Application { ApplicationGuid = Guid.NewGuid(), Name = "Campus Pocket " + DateTime.Now.ToString("yyyyMMddHHmmss"), Description = "Example" });
// Pocket seeding must have made at least one store, because stores[0] is used below and throws on
// an empty list.
var stores = new AppStoreService().Get(applicationId);

// A user with a password, made through the Identity user manager.
var userManager = new IdentityUserManager(new IdentityUserStore(), Options.Create(new IdentityOptions()), new PasswordHasher<AppUser>(),
    new List<UserValidator<AppUser>>(), new List<CustomPasswordPolicy>(), null, new IdentityErrorDescriber(), null,
    new Logger<UserManager<AppUser>>(new LoggerFactory()));
// Appending the application id keeps the user name distinct between runs, since every run makes a
// new application.
var userName = "jane.public." + applicationId;
await userManager.CreateAsync(new AppUser { ApplicationId = applicationId, UserName = userName, Email = userName + "@campus.example",
    CreationAppStoreId = stores[0].AppStoreId, AuthenticationAppStoreId = stores[0].AppStoreId }, "Example-Passw0rd");
// The user is read back by name because CreateAsync does not hand back the stored row, and its Id
// is needed for the role calls.
var user = await userManager.FindByNameAsync(userName);

// The SEC role, given through the role service.
var roleService = new AppRoleService();
await roleService.UpdateByUser(user.Id, new[] { "SEC" });

Console.WriteLine($"Application {applicationId}");
// An empty role name lists every role of the application, as the seeding test also relies on.
Console.WriteLine("Roles: " + string.Join(", ", roleService.Get(applicationId, string.Empty).Select(r => r.Name)));
Console.WriteLine("Areas: " + string.Join(", ", new AppAreaService().GetAppArea(applicationId).Select(a => a.Name)));
Console.WriteLine("Stores: " + string.Join(", ", stores.Select(s => s.Name)));
Console.WriteLine($"User {user.UserName} has roles: " + string.Join(", ", await roleService.GetByUser(user.Id)));
