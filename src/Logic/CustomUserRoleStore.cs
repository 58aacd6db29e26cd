/*
 * Connects ASP.NET Core Identity to the application's own data-access classes. IdentityRoleStore
 * answers the role manager's store calls through an AppRoleDA instance. IdentityUserManager sends
 * password change and reset through a shared UpdatePassword step. That step first confirms that
 * the user's creation app store exists, then hands off to the base Identity logic.
 * ValidateUpdatePassword also carries the password-history rule, which is applied when a caller
 * asks for the policy check.
 */
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Microsoft.AspNetCore.Identity;
using System;
using System.Linq;

namespace Tormevo.PowerCampus.Administration.Logic
{
	public class CustomPasswordPolicy : PasswordValidator<AppUser>
	{
        /// <summary>
        /// Runs the built-in PasswordValidator rules and rebuilds the result from them. A success
        /// stays Success, and a failure becomes a new failed result with the same errors.
        /// </summary>
        public override async System.Threading.Tasks.Task<IdentityResult> ValidateAsync(UserManager<AppUser> manager, AppUser user, string password)
        {
            var result = await base.ValidateAsync(manager, user, password);
            var errors = result.Succeeded
                ? new System.Collections.Generic.List<IdentityError>()
                : result.Errors.ToList();

            return errors.Count == 0
                ? IdentityResult.Success
                : IdentityResult.Failed(errors.ToArray());
        }
    }
	public class IdentityRoleManager : RoleManager<AppRole>
	{
		public IdentityRoleManager(IRoleStore<AppRole> store, System.Collections.Generic.IEnumerable<IRoleValidator<AppRole>> roleValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, Microsoft.Extensions.Logging.ILogger<RoleManager<AppRole>> logger) : base(store, roleValidators, keyNormalizer, errors, logger)
		{

		}
	}

	/// <summary>
	/// Role store for the Identity role manager. The role id is parsed as an int, and the name
	/// lookups go straight to the data access object.
	/// </summary>
	internal sealed class IdentityRoleStore : IQueryableRoleStore<AppRole>
	{
		/// <summary>
		/// Every member reads this field, so after Dispose sets it to null the store must not be
		/// used again.
		/// </summary>
		private AppRoleDA _context;

		public IdentityRoleStore()
		{
			_context = new AppRoleDA();
		}

		public IdentityRoleStore(AppRoleDA dataAccess)
		{
			_context = dataAccess;
		}

		public System.Linq.IQueryable<AppRole> Roles
		{
			get
			{
				// Gets the roles from the data access object and wraps them with AsQueryable, so
				// callers can filter them with LINQ.
				return _context.Get().AsQueryable();
			}
		}

		public void Dispose()
		{
			_context = null;
		}

		public System.Threading.Tasks.Task<IdentityResult> CreateAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			_context.Save(role);
			return System.Threading.Tasks.Task.FromResult(IdentityResult.Success);
		}

		public System.Threading.Tasks.Task<IdentityResult> DeleteAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			_context.Delete(role.Id);
			return System.Threading.Tasks.Task.FromResult(IdentityResult.Success);
		}

		public System.Threading.Tasks.Task<AppRole> FindByIdAsync(string roleId, System.Threading.CancellationToken cancellationToken)
		{
			// Int32.Parse needs a numeric id: "42" becomes 42, and a null or non-numeric id throws
			// before any lookup runs.
			var appRole = _context.Get(Int32.Parse(roleId));
			return System.Threading.Tasks.Task.FromResult(appRole);
		}

		public System.Threading.Tasks.Task<AppRole> FindByNameAsync(string normalizedRoleName, System.Threading.CancellationToken cancellationToken)
		{
			// The normalized name from the role manager is passed to GetByName as it is, with no
			// further mapping.
			var appRole = _context.GetByName(normalizedRoleName);
			return System.Threading.Tasks.Task.FromResult(appRole);
		}

		public System.Threading.Tasks.Task<string> GetNormalizedRoleNameAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			// Throws NotSupportedException, so any manager path that asks the store for the
			// normalized name fails.
			throw new NotSupportedException();
		}

		public System.Threading.Tasks.Task<string> GetRoleIdAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}

		public System.Threading.Tasks.Task<string> GetRoleNameAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			return System.Threading.Tasks.Task.FromResult(role.Name);
		}

		public System.Threading.Tasks.Task SetNormalizedRoleNameAsync(AppRole role, string normalizedName, System.Threading.CancellationToken cancellationToken)
		{
			// Does nothing and completes at once, so the normalized name is never stored.
			return System.Threading.Tasks.Task.CompletedTask;
		}

		public System.Threading.Tasks.Task SetRoleNameAsync(AppRole role, string roleName, System.Threading.CancellationToken cancellationToken)
		{
			// Renaming through the store throws NotSupportedException.
			throw new NotSupportedException();
		}

		public System.Threading.Tasks.Task<IdentityResult> UpdateAsync(AppRole role, System.Threading.CancellationToken cancellationToken)
		{
			_context.Update(role);
			return System.Threading.Tasks.Task.FromResult(IdentityResult.Success);
		}
	}

	public class IdentityUserManager : UserManager<AppUser>
	{
		/// <summary>
		/// Created in the constructor and shared by the application and catalog lookups.
		/// </summary>
		private readonly AppCatalogDA _appCatalogDA;
		private readonly ApplicationDA _applicationDA;

		public IdentityUserManager(IUserStore<AppUser> store, Microsoft.Extensions.Options.IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<AppUser> passwordHasher, System.Collections.Generic.IEnumerable<IUserValidator<AppUser>> userValidators, System.Collections.Generic.IEnumerable<IPasswordValidator<AppUser>> passwordValidators, ILookupNormalizer keyNormalizer, IdentityErrorDescriber errors, IServiceProvider services, Microsoft.Extensions.Logging.ILogger<UserManager<AppUser>> logger) : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
		{
			_appCatalogDA = new AppCatalogDA();
			_applicationDA = new ApplicationDA();
			// Registers an email token provider under the default provider name, so tokens made or
			// checked with TokenOptions.DefaultProvider use it.
			RegisterTokenProvider(TokenOptions.DefaultProvider, new EmailTokenProvider<AppUser>());
		}

		public override System.Threading.Tasks.Task<IdentityResult> ChangePasswordAsync(AppUser appUser, string currentPassword, string newPassword)
		{
			return UpdatePassword(true, appUser, currentPassword, newPassword, string.Empty);
		}

		public Application GetApplication(int identityApplicationId)
		{
			return _applicationDA.Get(identityApplicationId);
		}

		public AppCatalog GetApplicationCatalog(string name)
		{
			// Loads every catalog and returns the first whose Name matches exactly, comparing
			// case; returns null if none matches.
			return _appCatalogDA.Get().FirstOrDefault(a => a.Name == name);
		}

		public AppConfig GetApplicationConfiguration(int identityApplicationId)
		{
			return _applicationDA.GetConfig(identityApplicationId);
		}

		public override System.Threading.Tasks.Task<IdentityResult> ResetPasswordAsync(AppUser appUser, string token, string newPassword)
		{
			return UpdatePassword(false, appUser, string.Empty, newPassword, token);
		}

		/// <summary>
		/// Checks the order in which the password may be updated: the user's creation app store
		/// first, then, if requested, its password policy. When the policy compares against earlier
		/// passwords, the history is checked only if validatePreviousPassword is set. After that,
		/// oldPasswordHash is written to the history before success is returned.
		/// </summary>
		public IdentityResult ValidateUpdatePassword(AppUser appUser, bool validatePolicy, bool validatePreviousPassword, string newPassword, string oldPasswordHash)
		{
			var appStoreDA = new AppStoreDA();
			// CreationAppStoreId must have a value, or .Value throws InvalidOperationException.
			var appStore = appStoreDA.GetUserStoreById(appUser.CreationAppStoreId.Value);

			// A missing store fails with the Locked status name as the error code.
			if (appStore == null)
				return IdentityResult.Failed(new IdentityError()
				{
					Code = UserAccountStatus.Locked.ToString(),
					Description = "AppStore Not Found"
				});

			if (validatePolicy && appStore.AppPasswordPolicyId != null)
			{
				var appPasswordPolicyDA = new AppPasswordPolicyDA();
				// First throws if none of the policies loaded for the user's ApplicationId has the
				// store's policy id.
				var appPasswordPolicy = appPasswordPolicyDA.Get(appUser.ApplicationId)
											.First(x => x.AppPasswordPolicyId == appStore.AppPasswordPolicyId.Value);

				if (appPasswordPolicy.CompareAgainstPreviousPwd)
				{
					// A reused password returns before the history write below, so nothing is
					// recorded in that case.
					if (validatePreviousPassword && IsPreviousPassword(appUser, newPassword))
						return IdentityResult.Failed(new IdentityError() { Code = "PasswordAlreadyUsed" });

					var appPasswordHistoryDA = new AppPasswordHistoryDA();
					appPasswordHistoryDA.Save(new AppPasswordHistory()
					{
						AppUserId = appUser.Id,
						Password = oldPasswordHash
					});
				}
			}

			return IdentityResult.Success;
		}

		private bool IsPreviousPassword(AppUser appUser, string newPassword)
		{
			var appPasswordHistoryDA = new AppPasswordHistoryDA();
			var passwords = appPasswordHistoryDA.Get(appUser.Id);

			foreach (var prevPassword in passwords)
			{
				// Any result other than Failed counts as a match, including SuccessRehashNeeded.
				// An empty history returns false.
				if (PasswordHasher.VerifyHashedPassword(appUser, prevPassword, newPassword) != PasswordVerificationResult.Failed)
					return true;
			}

			return false;
		}

		private System.Threading.Tasks.Task<IdentityResult> UpdatePassword(bool isChangePassword, AppUser appUser, string currentPassword, string newPassword, string token)
		{
			// Both flags are false, so only the app store check can block the update here, and the
			// null password arguments go unused.
			var appValidation = ValidateUpdatePassword(appUser, false, false, null, null);

			if (appValidation.Succeeded)
			{
				// The base call still does the normal work: it checks currentPassword or the token
				// and runs the password validators.
				if (isChangePassword)
					return base.ChangePasswordAsync(appUser, currentPassword, newPassword);
				else
					return base.ResetPasswordAsync(appUser, token, newPassword);
			}

			return System.Threading.Tasks.Task.FromResult(appValidation);
		}
	}
}
