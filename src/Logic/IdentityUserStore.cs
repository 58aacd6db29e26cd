namespace Tormevo.PowerCampus.Administration.Logic
{
    using Microsoft.AspNetCore.Identity;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;
    using Tormevo.PowerCampus.Administration.DataAccess;
    using Tormevo.PowerCampus.Administration.Models;
    using Tormevo.PowerCampus.Administration.Models.Enum;

    /// <summary>
    /// IdentityUserStore
    /// </summary>
    /// <seealso cref="IUserStore{AppUser}" />
    /// <seealso cref="IDisposable" />
    /// <seealso cref="IUserSecurityStampStore{AppUser}" />
    /// <seealso cref="IUserClaimStore{AppUser}" />
    /// <seealso cref="IUserEmailStore{AppUser}" />
    /// <seealso cref="IUserPasswordStore{AppUser}" />
    /// <seealso cref="IUserRoleStore{AppUser}" />
    public class IdentityUserStore : IUserStore<AppUser>, IDisposable, IUserSecurityStampStore<AppUser>, IUserClaimStore<AppUser>, IUserEmailStore<AppUser>, IUserPasswordStore<AppUser>, IUserRoleStore<AppUser>
    {
        /// <summary>
        /// Each store instance holds its own data-access objects. Every method below calls them
        /// synchronously on the calling thread and does not observe the cancellation token.
        /// </summary>
        private AppRoleClaimDA AppRoleClaimDA { get; set; }

        private AppRoleDA AppRoleDA { get; set; }

        private AppUserDA AppUserDA { get; set; }

        private AppUserRoleDA AppUserRoleDA { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityUserStore"/> class.
        /// </summary>
        public IdentityUserStore()
        {
            // Each data-access object is built here with its parameterless constructor, so none is
            // shared with callers.
            AppRoleClaimDA = new AppRoleClaimDA();
            AppRoleDA = new AppRoleDA();
            AppUserDA = new AppUserDA();
            AppUserRoleDA = new AppUserRoleDA();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityUserStore"/> class.
        /// </summary>
        /// <param name="appRoleClaimDAContext">The application role claim da context.</param>
        /// <param name="appRoleDAContext">The application role da context.</param>
        /// <param name="appUserDAContext">The application user da context.</param>
        public IdentityUserStore(AppRoleClaimDA appRoleClaimDAContext, AppRoleDA appRoleDAContext, AppUserDA appUserDAContext)
        {
            // Callers supply three of the data-access objects. The user-role one is always built
            // here, so role reads and writes cannot be redirected through this constructor.
            AppRoleClaimDA = appRoleClaimDAContext;
            AppRoleDA = appRoleDAContext;
            AppUserDA = appUserDAContext;
            AppUserRoleDA = new AppUserRoleDA();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Managed references are dropped only on this Dispose() path, never when
            // Dispose(false) is called.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                AppRoleDA = null;
                AppUserDA = null;
            }
        }

        #region IUserClaimStore
        /// <summary>
        /// Adds the claims asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="claims">The claims.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/> to do  add claims to the specified user asynchronous operation.</returns>
        public Task AddClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken)
        {
            // Not currently supporting adding user claims.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the claims asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to call get the list of claims of the specified user asynchronous operation.</returns>
        public Task<IList<Claim>> GetClaimsAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Claims are read from storage by user id on every call. The claim-writing methods in
            // this region leave storage unchanged, so they never affect what this returns. Any
            // data-layer exception is thrown before a Task exists, not carried inside one.
            var claims = AppUserDA.GetClaimsByUser(user.Id);
            return Task.FromResult(claims);
        }

        /// <summary>
        /// Gets the users for claim asynchronous.
        /// </summary>
        /// <param name="claim">The claim.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the list of users associated with the claim asynchronous operation.</returns>
        public Task<IList<AppUser>> GetUsersForClaimAsync(Claim claim, CancellationToken cancellationToken)
        {
            // Not currently supporting get user claims.
            IList<AppUser> users = new List<AppUser>();
            return Task.FromResult(users);
        }

        /// <summary>
        /// Removes the claims asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="claims">The claims.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/> to do remove claims from the specified user asynchronous operation.</returns>
        public Task RemoveClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken)
        {
            // Not currently supporting remove user claims.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the claim asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="claim">The claim.</param>
        /// <param name="newClaim">The new claim.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/> to replace the claim of the specified user asynchronous operation.</returns>
        public Task ReplaceClaimAsync(AppUser user, Claim claim, Claim newClaim, CancellationToken cancellationToken)
        {
            // Not currently supporting replace user claims.
            return Task.CompletedTask;
        }

        #endregion

        #region IUserEmailStore

        /// <summary>
        /// Find user by email asynchronous.
        /// </summary>
        /// <param name="normalizedEmail"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The <see cref="Task" /> of the user matching the email address asynchronous operation.</returns>
        public Task<AppUser> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken)
        {
            // The value Identity passes as the normalized email goes to the data layer unchanged.
            // Whatever comes back, including null, is returned as it is.
            var result = AppUserDA.GetByEmail(normalizedEmail);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the email asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the email of the specified user asynchronous operation.</returns>
        public Task<string> GetEmailAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.Email);

        /// <summary>
        /// Gets the email confirmed asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get whether the email is confirmed of the specified user asynchronous operation.</returns>
        public Task<bool> GetEmailConfirmedAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Not currently supporting user email confirmed.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Gets the normalized email asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the normalized email of the specified user asynchronous operation.</returns>
        public Task<string> GetNormalizedEmailAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.Email);

        /// <summary>
        /// Sets the email asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="email">The email.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task SetEmailAsync(AppUser user, string email, CancellationToken cancellationToken)
        {
            // Not currently supporting set email.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the email confirmed asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="confirmed">if set to <c>true</c> [confirmed].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to set whether the user email is confirmed asynchronous operation.</returns>
        public Task SetEmailConfirmedAsync(AppUser user, bool confirmed, CancellationToken cancellationToken)
        {
            // Not currently supporting email confirmed.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the normalized email asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="normalizedEmail">the normalized email.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" />  to set the normalized user email asynchronous operation.</returns>
        public Task SetNormalizedEmailAsync(AppUser user, string normalizedEmail, CancellationToken cancellationToken)
        {
            // The value Identity computes is discarded. GetNormalizedEmailAsync keeps answering
            // with user.Email.
            return Task.CompletedTask;
        }
        #endregion

        #region IUserPasswordStore
        /// <summary>
        /// Gets the password hash asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the password hash of the specified user asynchronous operation.</returns>
        public Task<string> GetPasswordHashAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.PasswordHash);

        /// <summary>
        /// Determines whether the specified cancellation token has password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to set whether the user has a password hash asynchronous operation.</returns>
        public Task<bool> HasPasswordAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(!string.IsNullOrEmpty(user.PasswordHash));

        /// <summary>
        /// Sets the password hash asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="passwordHash">The password hash.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to set the password hash of the specified user asynchronous operation.</returns>
        public Task SetPasswordHashAsync(AppUser user, string passwordHash, CancellationToken cancellationToken)
        {
            // Only the in-memory user changes here. The hash reaches storage when UserManager
            // follows up with CreateAsync or UpdateAsync. Without that save, the stored hash stays
            // as it was.
            user.PasswordHash = passwordHash;
            return Task.CompletedTask;
        }
        #endregion

        #region IUserRoleStore
        /// <summary>
        /// Adds to role asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to add the specified to the role asynchronous operation.</returns>
        public Task AddToRoleAsync(AppUser user, string roleName, CancellationToken cancellationToken)
        {
            // Role membership is written immediately through the data layer, unlike the password
            // hash and security stamp, which wait for a save.
            AppUserRoleDA.AddToRole(user, roleName);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Adds to role by guid asynchronous.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        /// <param name="roleGuid">The role GUID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to add the specified to the role asynchronous operation.</returns>
        public Task AddToRoleByGuidAsync(Guid userGuid, Guid roleGuid, CancellationToken cancellationToken)
        {
            // This is not part of IUserRoleStore. Callers must hold the concrete IdentityUserStore
            // to add a role by user and role GUID instead of by name.
            AppUserRoleDA.AddToRoleByGuid(userGuid, roleGuid);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the roles asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the list of roles of the specified user asynchronous operation.</returns>
        public Task<IList<string>> GetRolesAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Role names are queried for user.Id on every call; nothing is cached.
            var roles = AppUserRoleDA.GetRoles(user.Id);
            return Task.FromResult(roles);
        }

        /// <summary>
        /// Gets the users in role asynchronous.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the list of users of the specified role name asynchronous operation.</returns>
        public Task<IList<AppUser>> GetUsersInRoleAsync(string roleName, CancellationToken cancellationToken)
        {
            IList<AppUser> users = new List<AppUser>();
            return Task.FromResult(users);
        }

        /// <summary>
        /// Determines whether [is in role asynchronous] the specified cancellation token.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get whether the specified user is in the specified role asynchronous operation.</returns>
        public Task<bool> IsInRoleAsync(AppUser user, string roleName, CancellationToken cancellationToken)
        {
            // Contains uses exact, case-sensitive string equality, so roleName must match a
            // returned role name character for character. Each check runs a fresh role query.
            var isInRole = AppUserRoleDA.GetRoles(user.Id).Contains(roleName);
            return Task.FromResult(isInRole);
        }

        /// <summary>
        /// Removes from role asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to remove the specified role from the specified user asynchronous operation.</returns>
        public Task RemoveFromRoleAsync(AppUser user, string roleName, CancellationToken cancellationToken)
        {
            AppUserRoleDA.RemoveFromRole(user, roleName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes from role by guid asynchronous.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        /// <param name="roleGuid">The role GUID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to remove the specified role from the specified user asynchronous operation.</returns>
        public Task RemoveFromRoleByGuidAsync(Guid userGuid, Guid roleGuid, CancellationToken cancellationToken)
        {
            // Like AddToRoleByGuidAsync, this is reachable only through the concrete type.
            AppUserRoleDA.RemoveFromRoleByGuid(userGuid, roleGuid);
            return Task.CompletedTask;
        }

        #endregion

        #region IUserStore
        /// <summary>
        /// Creates the specified user asynchronous operation.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns><see cref="Task"/> to create the specified user asynchronous</returns>
        public Task<IdentityResult> CreateAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Success is reported whenever Save returns. A failure surfaces only as an exception
            // from the data layer, never as a failed IdentityResult.
            AppUserDA.Save(user);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Deletes the specified user asynchronous operation.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns><see cref="Task"/> to deletes the specified user asynchronous</returns>
        public Task<IdentityResult> DeleteAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Only user.Id selects the row to delete; the user's other fields are not sent.
            AppUserDA.Delete(user.Id);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <summary>
        /// Finds the by identifier asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/> of the user matching the user id asynchronous operation.</returns>
        public Task<AppUser> FindByIdAsync(string userId, CancellationToken cancellationToken)
        {
            // userId must be the decimal text of an int, as produced by GetUserIdAsync: Id 42
            // becomes "42" and parses back to 42. Other text makes int.Parse throw FormatException
            // or OverflowException rather than returning null.
            var user = AppUserDA.Get(int.Parse(userId));
            return Task.FromResult(user);
        }

        /// <summary>
        /// Finds the by name asynchronous.
        /// </summary>
        /// <param name="normalizedUserName"></param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> of the user matching the user name asynchronous operation.</returns>
        public Task<AppUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
        {
            // The name is passed through unchanged. GetNormalizedUserNameAsync returns UserName as
            // stored, so the plain and normalized names are the same value in this store.
            var user = AppUserDA.GetByName(normalizedUserName);
            return Task.FromResult(user);
        }

        /// <summary>
        /// Gets the normalized user name asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to get the normalized user name of the specified user asynchronous operation.</returns>
        public Task<string> GetNormalizedUserNameAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.UserName);


        /// <summary>
        /// Gets the user identifier asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" />  to get the id of the specified user asynchronous operation.</returns>
        public Task<string> GetUserIdAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.Id.ToString());

        /// <summary>
        /// Gets the user name asynchronous.
        /// </summary> 
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to  get the user name of the specified user asynchronous operation.</returns>
        public Task<string> GetUserNameAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.UserName);

        /// <summary>
        /// Sets the normalized user name asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="normalizedName">The normalized name.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to set the specified user's normalized user name.</returns>
        public Task SetNormalizedUserNameAsync(AppUser user, string normalizedName, CancellationToken cancellationToken)
        {
            // Discarding the normalized name keeps UserName as the only form this store uses.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the user name asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to set the specified user's user name asynchronous operation.</returns>
        public Task SetUserNameAsync(AppUser user, string userName, CancellationToken cancellationToken)
        {
            // The user name is left unchanged; this setter never alters it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates the specified user asynchronous operation.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task" /> to update the specified user asynchronous operation.</returns>
        public Task<IdentityResult> UpdateAsync(AppUser user, CancellationToken cancellationToken)
        {


            // A non-empty authentication or creation store GUID selects the GUID-based update, and
            // only that path can fail. When UpdateByGuid returns false, the caller gets a failed
            // result coded InvalidStoreGuids. When both GUIDs are empty, the id-based update runs
            // instead. A successful update also stores the password hash that SetPasswordHashAsync
            // left on the in-memory user.
            if (user.AuthenticationStoreGuid != Guid.Empty || user.CreationStoreGuid != Guid.Empty)
            {
                var success = AppUserDA.UpdateByGuid(user);
                if (success)
                {
                    AppUserDA.UpdatePassword(user.Id, user.PasswordHash);
                    return Task.FromResult(IdentityResult.Success);
                }
                // The error code is the enum member's name, so renaming
                // UserAccountStatus.InvalidStoreGuids changes what callers see in
                // IdentityError.Code.
                var invalidGuids = IdentityResult.Failed(new IdentityError()
                {
                    Code = UserAccountStatus.InvalidStoreGuids.ToString(),
                    Description = "People not found."
                });
                return Task.FromResult(invalidGuids);

            }
            else
            {
                // The id-based update reports success unconditionally; only an exception signals
                // failure.
                AppUserDA.Update(user);
                AppUserDA.UpdatePassword(user.Id, user.PasswordHash);
                return Task.FromResult(IdentityResult.Success);
            }


        }
        #endregion


        #region IUserSecurityStampStore

        /// <summary>
        /// Get security stamp as an asynchronous operation.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<string> GetSecurityStampAsync(AppUser user, CancellationToken cancellationToken) => Task.FromResult(user.SecurityStamp);

        /// <summary>
        /// Sets the security stamp asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="stamp">The stamp.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns><see cref="Task"/> to set the security stamp of the specified user asynchronous operation.</returns>
        public Task SetSecurityStampAsync(AppUser user, string stamp, CancellationToken cancellationToken)
        {
            // As with the password hash, the stamp is kept on the in-memory user and reaches
            // storage only through the following CreateAsync or UpdateAsync.
            user.SecurityStamp = stamp;
            return Task.CompletedTask;
        }
        #endregion
    }
}
