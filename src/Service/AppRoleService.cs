/*
 * Manages application roles and users' role memberships by wrapping ASP.NET Core Identity role and
 * user managers that the constructor builds by hand over the program's own stores. Self-service
 * data access supplies record types and site map roles. Every public method logs a LogDetail
 * through LoggerHelper on any exception and then rethrows it, so callers still see the failure.
 * Synchronize makes sure an application has the SEC and SSV roles and that each of its roles has a
 * matching SiteMapRole. The UpdateByUser and UpdateByUsers methods change membership by clearing a
 * user's roles and adding back a computed set.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Logic;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using AppRole = Tormevo.PowerCampus.Administration.Models.AppRole;
using Microsoft.Extensions.Options;
using Tormevo.PowerCampus.Administration.Models.Enum;

#endregion

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppRoleService
    {
        /// <summary>
        /// Filled by SetOptionsAccessor and handed to the user manager; it stays null until that
        /// call runs.
        /// </summary>
        private IOptions<IdentityOptions> OptionsAccessor { get; set; }
        #region Fields

        #endregion

        #region Properties


        /// <summary>
        /// The same instance backs the role store built in the constructor, so role manager calls
        /// and the direct GetByGuid and IsCreationModeDefault calls go through one data access
        /// object.
        /// </summary>
        private AppRoleDA AppRoleDA { get; }

        private SelfServiceDataAccess SelfServiceDataAccess { get; }

        /// <summary>
        /// Resolves integer user IDs to AppUser objects for every user-based method here.
        /// </summary>
        private AppUserService AppUserService { get; }
        private IdentityRoleManager IdentityRoleManager { get; set; }

        private IdentityUserManager IdentityUserManager { get; set; }
 


        #endregion

        #region Constructors

        /// <summary>
        /// Each instance builds its own collaborators instead of receiving them, so two services
        /// share no managers or stores.
        /// </summary>
        public AppRoleService()
        {
            this.AppRoleDA = new AppRoleDA();
            this.SelfServiceDataAccess = new SelfServiceDataAccess();
            this.AppUserService = new AppUserService();
            // Must run before the user manager is built on the next line, because OptionsAccessor
            // is passed to it there.
            this.SetOptionsAccessor();
            // The logger comes from a new LoggerFactory with no providers added, so its messages
            // are not written anywhere.
            this.IdentityUserManager = new IdentityUserManager(new IdentityUserStore(), OptionsAccessor, new PasswordHasher<AppUser>(), new List<UserValidator<AppUser>>(), new List<CustomPasswordPolicy>(), null, new IdentityErrorDescriber(), null, new Microsoft.Extensions.Logging.Logger<UserManager<AppUser>>(new LoggerFactory()));
            // The role store wraps this.AppRoleDA, tying role manager reads and writes to the same
            // data access object as the rest of the class.
            this.IdentityRoleManager = new IdentityRoleManager(new IdentityRoleStore(this.AppRoleDA), new List<RoleValidator<AppRole>>(),null, new IdentityErrorDescriber(), null);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The IdentityResult from CreateAsync is not passed on, so callers learn of a failure only
        /// when an exception is thrown.
        /// </summary>
        public async Task Create(AppRole appRole)
        {
            try
            {
                // This ArgumentNullException is caught by the catch below, logged, and rethrown
                // like any other error.
                if (appRole == null)
                    throw new ArgumentNullException(nameof(appRole));

                await IdentityRoleManager.CreateAsync(appRole);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Unlike Create and Update, this method runs no null check before calling the manager.
        /// </summary>
        public async Task Delete(AppRole appRole)
        {
            try
            {
                await IdentityRoleManager.DeleteAsync(appRole);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Returns the manager's IdentityResult unchanged, so the caller decides how to treat a
        /// failed removal.
        /// </summary>
        public async Task<IdentityResult> DeleteByUser(int appUserId, string roleName)
        {
            try
            {
                var user = await AppUserService.Get(appUserId);

                return await IdentityUserManager.RemoveFromRoleAsync(user, roleName);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppUserService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public async Task<AppRole> Get(int appRoleId)
        {
            try
            {
                // The ID is converted to a string because FindByIdAsync takes string keys.
                return await IdentityRoleManager.FindByIdAsync(appRoleId.ToString());
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Returns a list, because a name match can return more than one role.
        /// </summary>
        public List<AppRole> Get(int applicationId, string roleName)
        {
            try
            {
                // A null or empty roleName returns every role of the application, which
                // Synchronize relies on when it passes string.Empty.
                if (string.IsNullOrEmpty(roleName))
                {
                    return
                        IdentityRoleManager.Roles.Where(r => r.ApplicationId == applicationId).ToList();
                }
                else
                {
                    // The name match ignores case in the invariant culture, so "sec" finds a role
                    // named "SEC".
                    return
                        IdentityRoleManager.Roles.Where(r => r.Name.Equals(roleName, StringComparison.InvariantCultureIgnoreCase) && r.ApplicationId == applicationId).ToList();
                }
                
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Covers roles of all applications, not just one.
        /// </summary>
        public List<AppRole> Get()
        {
            try
            {
                var roles = IdentityRoleManager.Roles.ToList();
                // All person-type roles are loaded once and then matched in memory, rather than
                // running one query per role.
                var recordtypeRoles = SelfServiceDataAccess.GetPersonTypeRole().ToList();
                foreach (var appRole in roles)
                {
                    // The match uses == and so is case-sensitive; a role with no matching entries
                    // gets an empty array, not null.
                    appRole.Recordtypes = recordtypeRoles.Where(r => r.PersonTypeRoleName == appRole.Name).ToArray();
                }

                return roles;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Reads through AppRoleDA directly rather than the role manager. It returns null for an
        /// unknown GUID before any record-type lookup.
        /// </summary>
        public AppRole GetByGuid(Guid guid)
        {
            try
            {
                var appRole = AppRoleDA.GetByGuid(guid);
                if (appRole == null)
                    return null;

                // Record types are fetched by the role's name.
                var recordTypeRoles = SelfServiceDataAccess.GetRoleRecordTypes(appRole.Name);
                appRole.Recordtypes = recordTypeRoles;

                return appRole;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public async Task<string[]> GetByUser(int appUserId)
        {
            try
            {
                var user = await AppUserService.Get(appUserId);

                // Null means the user was not found, while an empty array means the user holds no
                // roles.
                if (user == null)
                    return null;

                var roles = await IdentityUserManager.GetRolesAsync(user);

                return roles.ToArray();
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppUserService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public bool IsCreationModeDefault(int appRoleId)
        {
            try
            {
                // Passes the result straight through; only the logging wrapper is added.
                return AppRoleDA.IsCreationModeDefault(appRoleId);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes AspNetRoles with SiteMapRoles, so that every AspNetRole has a corresponding SiteMapRole.
        /// This method should be executed anytime new AspNetRoles are added.
        /// </summary>
        public bool Synchronize(int applicationId)
        {
            try
            {
                var success = true;
                // string.Empty takes the unfiltered branch of Get, so appRoles holds every role of
                // this application.
                var appRoles = Get(applicationId, string.Empty);
               
                // Matching ignores case, so an existing "sec" role counts as SEC and nothing is
                // created.
                var role = appRoles.Find(x => string.Equals(x.Name, RoleName.SEC.ToString(), StringComparison.OrdinalIgnoreCase));
                if (role == null)
                {
                    // Create is async but this method is synchronous, so the call below blocks
                    // until the role is stored.
                    role = new AppRole
                    {
                        Name = RoleName.SEC.ToString(),
                        ApplicationId = applicationId
                };
                    
                    // Create the missing AspNetRole
                    this.Create(role).GetAwaiter().GetResult();

                    // Adding the new role to the local list lets the site map loop below give it a
                    // SiteMapRole as well.
                    appRoles.Add(role);
                }
                
                // Same check and creation as for SEC, now for SSV.
                role = appRoles.Find(x => string.Equals(x.Name, RoleName.SSV.ToString(), StringComparison.OrdinalIgnoreCase));
                if (role == null)
                {
                    role = new AppRole
                    {
                        Name = RoleName.SSV.ToString(),
                        ApplicationId = applicationId
                    };

                    // Create the missing AspNetRole
                    this.Create(role).GetAwaiter().GetResult();

                    appRoles.Add(role);
                }

                // Site map roles are read once. For example, if the application has roles {SEC,
                // Admin} and the site map has {sec}, SSV is created first; then SEC matches "sec",
                // and Admin and SSV each get a new SiteMapRole.
                var siteMapRoles = SelfServiceDataAccess.GetSiteMapRoles();

                foreach (var appRole in appRoles)
                {
                    // The lookup ignores case, matching the role-name checks above.
                    var siteMapRole = siteMapRoles.Find(x => string.Equals(x.RoleName, appRole.Name, StringComparison.OrdinalIgnoreCase));
                    if (siteMapRole == null)
                    { 
                        siteMapRole = new SiteMapRole
                        {
                            RoleName = appRole.Name
                        };

                        // Create the missing SiteMapRole
                        success = (SelfServiceDataAccess.SaveSiteMapRole(siteMapRole) > 0);
                        // Stops at the first failed save and returns false; SiteMapRoles saved
                        // before it remain. If nothing was missing, success stays true.
                        if (!success)
                            break;
                    }
                }

                return success;
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
      

        public async Task Update(AppRole appRole)
        {
            try
            {
                if (appRole == null)
                    throw new ArgumentNullException(nameof(appRole));

                await IdentityRoleManager.UpdateAsync(appRole);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppRoleService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Replaces the user's whole role set with roles. An unknown user ID does nothing and
        /// raises no error.
        /// </summary>
        public async Task UpdateByUser(int userId, string[] roles)
        {
            try
            {
                var appUser = await AppUserService.Get(userId);
                // The stamp is updated before roles change, and the calls below run one after
                // another as separate operations.
                if (appUser != null)
                {
                    // The system automatically validates whether the SecurityStamp has been updated, and logs out 
                    // if it was NOT updated.  Updating the SecurityStamp allows the system to proceed with the 
                    // information stored in the db.
                    await IdentityUserManager.UpdateSecurityStampAsync(appUser);

                    // Get previous roles
                    var previousRoles = await IdentityUserManager.GetRolesAsync(appUser);
                    
                    // Remove from roles removes all roles, then below we can add back those roles that the user
                    // still has (roles that were not removed)
                    if (previousRoles is not null && previousRoles.Count > 0)
                        await IdentityUserManager.RemoveFromRolesAsync(appUser, previousRoles);
                    
                    // Add roles
                    if (roles is not null && roles.Length > 0)
                        await IdentityUserManager.AddToRolesAsync(appUser, roles);
                }
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppUserService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// With replaceRoles false the given roles are merged into the user's current ones; with
        /// true they replace them. Unlike the single-user overload, this one does not update the
        /// SecurityStamp.
        /// </summary>
        public async Task UpdateByUser(int[] userIds, string[] roles, bool replaceRoles)
        {
            try
            {
                // A null userIds throws NullReferenceException here, which is logged and rethrown.
                foreach (var userId in userIds)
                {
                    // Get user; an unknown user ID is skipped
                    var user = await AppUserService.Get(userId);
                    if (user == null)
                        continue;

                    // Example: a user holds {A} and roles is {A, B}. With replace, A is removed,
                    // the re-read finds no roles, and {A, B} is added. Without replace, only B is
                    // added.
                    if (replaceRoles)
                    {
                        // Remove all roles
                        var previousRoles = await IdentityUserManager.GetRolesAsync(user);
                        // The roles are read again below after this removal, so the Except step
                        // sees the cleared set.
                        await IdentityUserManager.RemoveFromRolesAsync(user, previousRoles);
                    }

                    // Add the roles the user does not hold yet: AddToRolesAsync stops at the first one it holds
                    await IdentityUserManager.AddToRolesAsync(user, roles.Except(await IdentityUserManager.GetRolesAsync(user)));
                }
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppUserService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public async Task UpdateByUsers(AppUserRoleFields appUserRoleFields)
        {
            try
            {
                // Does nothing when the argument, its ID list or that list's contents are null or
                // empty.
                if (appUserRoleFields?.AppUserIds?.Count > 0)
                {
                    // Remove roles that exist in the RolesToRemove and RolesToAdd as the RolesToAdd take precedence
                    if ((appUserRoleFields.RolesToAdd?.Count > 0) && (appUserRoleFields.RolesToRemove?.Count > 0))
                    {
                        // A role named in both lists is dropped from both, so it is neither added
                        // nor removed; a user who lacks it does not gain it. This changes the
                        // caller's own lists. Matching uses Contains, which is case-sensitive for
                        // strings.
                        var remove = new List<string>();
                        foreach (var addRole in appUserRoleFields.RolesToAdd)
                        {
                            if (appUserRoleFields.RolesToRemove.Contains(addRole))
                                remove.Add(addRole);
                        }

                        foreach (var removeRole in remove)
                        {
                            appUserRoleFields.RolesToAdd.Remove(removeRole);
                            appUserRoleFields.RolesToRemove.Remove(removeRole);
                        }
                    }
                                      
                    // For each userId
                    foreach (var userId in appUserRoleFields.AppUserIds)
                    {
                        // Get user; an unknown user ID is skipped
                        var user = await AppUserService.Get(userId);
                        // Each known user is processed on its own; a failure partway through
                        // leaves earlier users already changed.
                        if (user == null)
                            continue;

                        // Update the SecurityStamp
                        await IdentityUserManager.UpdateSecurityStampAsync(user);

                        // Get users current roles
                        var userRoles = (await IdentityUserManager.GetRolesAsync(user)).ToList();

                        // If there are roles
                        if (userRoles.Count > 0)
                        {
                            // Remove the roles
                            await IdentityUserManager.RemoveFromRolesAsync(user, userRoles);
                        }

                        // Create list of roles to add
                        var newRoles = new List<string>();
                        // A user who held no roles skips this block, so RolesToRemove has no
                        // effect on them and only RolesToAdd applies.
                        if (userRoles.Count > 0)
                        {
                            // If supplied roles to remove, add the roles except those supplied to be removed
                            if (appUserRoleFields.RolesToRemove?.Count > 0)
                            {
                                foreach (var role in userRoles)
                                {
                                    // Exact, case-sensitive match: a held role "Admin" is kept
                                    // even if RolesToRemove lists "admin".
                                    var remove = appUserRoleFields.RolesToRemove.Find(r => r == role);
                                    if (remove == null)
                                        newRoles.Add(role);
                                }
                            }
                            // Else, if no roles were supplied to be removed, add the roles
                            else
                            {
                                // With nothing to remove, every role the user held before is
                                // restored.
                                newRoles.AddRange(userRoles);
                            }
                        }

                        // If roles to add, add only non-existent roles
                        if (appUserRoleFields.RolesToAdd?.Count > 0)
                        {
                            foreach (var role in appUserRoleFields.RolesToAdd)
                            {
                                // Roles the user already held were handled above, so this check
                                // keeps them out of newRoles a second time. Example: held {A, B},
                                // RolesToRemove {B, C}, RolesToAdd {C, D}. C is dropped as a
                                // conflict, so A is kept, B is left out and D is added, giving {A,
                                // D}.
                                var userRole = userRoles.Find(r => r == role);
                                if (userRole == null)
                                    newRoles.Add(role);
                            }
                        }

                        // The add call is skipped when the result is empty, leaving the user with
                        // no roles.
                        if (newRoles.Count > 0)
                            await IdentityUserManager.AddToRolesAsync(user, newRoles);
                    }
                }
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Layer = typeof(AppUserService).FullName,
                    Message = ex.Message,
                    Exception = ex
                };
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        #endregion
        /// <summary>
        /// Only the claims identity settings change from the IdentityOptions defaults. Email, role
        /// and user name are mapped to the standard WS-* claim type URIs.
        /// </summary>
        private void SetOptionsAccessor()
        {
            OptionsAccessor = Options.Create(new IdentityOptions()
            {
                ClaimsIdentity = new ClaimsIdentityOptions()
                {
                    EmailClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                    RoleClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                    UserNameClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name"
                }

            });
        }
    }
}
