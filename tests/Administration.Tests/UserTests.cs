/*
 * Drives IdentityUserManager through the ASP.NET Core Identity UserManager calls, along with the
 * services and data access classes behind it. Every user is made with the application's one store
 * as both creation and authentication store, then found, updated, given roles and claims, given
 * new passwords and deleted. PolicyOnStore saves a password policy and attaches it to that store,
 * which is how history, length and lockout rules reach the users. The later tests call the data
 * access classes directly for search, bulk updates, recovery requests and failed login counting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Logic;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class UserTests
    {
        /// <summary>
        /// Each test instance gets its own manager and application id, since xUnit constructs the
        /// class anew for each fact.
        /// </summary>
        private readonly IdentityUserManager _manager = TestData.UserManager();
        private readonly int _applicationId = TestData.SeededApplication();
        /// <summary>
        /// The store is read on every use. The tests expect exactly one store per application, and
        /// Single throws otherwise.
        /// </summary>
        private int StoreId => new AppStoreService().Get(_applicationId).Single().AppStoreId;

        private async Task<AppUser> NewUser(string password = "Secret-1")
        {
            var name = TestData.Unique("user");
            // The user is read back by name, so the returned object carries the stored id and
            // store GUIDs.
            var result = await _manager.CreateAsync(new AppUser { ApplicationId = _applicationId, UserName = name, Email = name + "@campus.test", CreationAppStoreId = StoreId, AuthenticationAppStoreId = StoreId }, password);
            Assert.True(result.Succeeded);
            return await _manager.FindByNameAsync(name);
        }

        private int PolicyOnStore(AppPasswordPolicy policy)
        {
            // Overwrites ApplicationId on the given policy, saves it and points the store at it.
            // Later password checks for users of that store then use this policy.
            policy.ApplicationId = _applicationId;
            var policyId = new AppPasswordPolicyService().Save(policy);
            var store = new AppStoreService().GetStoreById(StoreId);
            store.AppPasswordPolicyId = policyId;
            new AppStoreService().Update(store);
            return policyId;
        }

        [Fact]
        public async Task UsersAreCreatedFoundUpdatedAndDeleted()
        {
            var user = await NewUser();
            Assert.True(await _manager.CheckPasswordAsync(user, "Secret-1"));
            Assert.Equal(user.UserName, (await _manager.FindByIdAsync(user.Id.ToString())).UserName);
            Assert.Equal(user.Id, (await _manager.FindByEmailAsync(user.Email)).Id);
            Assert.Null(await _manager.FindByNameAsync(TestData.Unique("nobody")));
            Assert.Null(await _manager.FindByEmailAsync(TestData.Unique("nobody")));

            user.Email = "changed@campus.test";
            Assert.True((await _manager.UpdateAsync(user)).Succeeded);
            Assert.Equal("changed@campus.test", (await _manager.FindByIdAsync(user.Id.ToString())).Email);

            // A creation store GUID that matches no store makes the update fail, with
            // InvalidStoreGuids as its only error code.
            user.CreationStoreGuid = Guid.NewGuid();
            Assert.Equal(nameof(UserAccountStatus.InvalidStoreGuids), (await _manager.UpdateAsync(user)).Errors.Single().Code);

            user.CreationStoreGuid = user.AuthenticationStoreGuid = Guid.Empty;
            user.LockoutEnabled = true;
            // With the store GUIDs reset, the update succeeds and LockoutEnabled is stored.
            Assert.True((await _manager.UpdateAsync(user)).Succeeded);
            Assert.True((await _manager.FindByIdAsync(user.Id.ToString())).LockoutEnabled);

            // After DeleteAsync, lookup by id gives null.
            await _manager.DeleteAsync(user);
            Assert.Null(await _manager.FindByIdAsync(user.Id.ToString()));
        }

        [Fact]
        public async Task RolesAndTheirClaimsThroughTheUserManager()
        {
            var user = await NewUser();
            var claims = new AppClaimService();
            claims.Create(new AppClaim { ApplicationId = _applicationId, Name = "Grades.View" });
            var sec = new AppRoleService().Get(_applicationId, "SEC").Single();
            // Grades.View is linked to SEC, so the user's only claim comes through that role.
            new AppRoleClaimDA().Save(sec.Id, claims.Get(_applicationId, "Grades.View").Single().AppClaimId);

            await _manager.AddToRoleAsync(user, "SEC");
            Assert.True(await _manager.IsInRoleAsync(user, "SEC"));
            Assert.Equal(new[] { "SEC" }, await _manager.GetRolesAsync(user));
            // The claim type is the claim name, and its value is the string "true".
            var claim = Assert.Single(await _manager.GetClaimsAsync(user));
            Assert.Equal(("Grades.View", "true"), (claim.Type, claim.Value));
            // RoleHasUsers turns true when the role is assigned and false again after removal.
            Assert.True(new AppUserRoleDA().RoleHasUsers(sec.Id));
            Assert.Equal(sec.RoleGuid, Assert.Single(new AppUserRoleDA().GetRolesById(user.Id)).RoleGuid);

            await _manager.RemoveFromRoleAsync(user, "SEC");
            Assert.Empty(await _manager.GetRolesAsync(user));
            Assert.False(new AppUserRoleDA().RoleHasUsers(sec.Id));

            var store = new IdentityUserStore();
            var ssv = new AppRoleService().Get(_applicationId, "SSV").Single();
            // IdentityUserStore also assigns and removes roles by user and role GUID outside the
            // manager, here with a default cancellation token.
            await store.AddToRoleByGuidAsync(user.UserGuid, ssv.RoleGuid, default);
            Assert.Equal(new[] { "SSV" }, await _manager.GetRolesAsync(user));
            await store.RemoveFromRoleByGuidAsync(user.UserGuid, ssv.RoleGuid, default);
            Assert.Empty(await _manager.GetRolesAsync(user));
        }

        [Fact]
        public async Task AChangedOrResetPasswordIsStored()
        {
            var user = await NewUser();
            Assert.True((await _manager.ChangePasswordAsync(user, "Secret-1", "Secret-2")).Succeeded);
            var read = await _manager.FindByIdAsync(user.Id.ToString());
            Assert.True(await _manager.CheckPasswordAsync(read, "Secret-2"));
            Assert.False(await _manager.CheckPasswordAsync(read, "Secret-1"));

            // The security stamp is refreshed first; the reset token is generated next and then
            // spent by ResetPasswordAsync.
            await _manager.UpdateSecurityStampAsync(read);
            var token = await _manager.GeneratePasswordResetTokenAsync(read);
            Assert.True((await _manager.ResetPasswordAsync(read, token, "Secret-3")).Succeeded);
            Assert.True(await _manager.CheckPasswordAsync(await _manager.FindByIdAsync(user.Id.ToString()), "Secret-3"));
        }

        [Fact]
        public async Task APasswordChangeIsRefusedWhenTheCreationStoreIsGone()
        {
            var user = await NewUser();
            // The second store exists only to be deleted, so the user's creation store id ends up
            // pointing at a missing store.
            var storeId = new AppStoreService().Save(new AppStore { ApplicationId = _applicationId, Name = "Gone", Mode = 1 });
            user.CreationStoreGuid = user.AuthenticationStoreGuid = Guid.Empty;
            user.CreationAppStoreId = storeId;
            await _manager.UpdateAsync(user);
            new AppStoreService().Delete(storeId);

            var result = await _manager.ChangePasswordAsync(await _manager.FindByIdAsync(user.Id.ToString()), "Secret-1", "Secret-2");
            // A password change for a user whose creation store is gone fails, with Locked as its
            // only error code.
            Assert.Equal(nameof(UserAccountStatus.Locked), result.Errors.Single().Code);
        }

        [Fact]
        public async Task ValidateUpdatePasswordChecksThePolicyAndHistory()
        {
            var user = await NewUser();
            // With no policy on the store, the new password passes and nothing is written to
            // history.
            Assert.True(_manager.ValidateUpdatePassword(user, true, true, "Secret-1", user.PasswordHash).Succeeded);
            Assert.Empty(new AppPasswordHistoryService().Get(user.Id));

            // This policy compares against the last three passwords. A change now records the old
            // hash in history, and reusing Secret-1 fails with PasswordAlreadyUsed even with a
            // different hash argument.
            PolicyOnStore(new AppPasswordPolicy { Name = "History", MinimumLength = 8, CompareAgainstPreviousPwd = true, PreviousPwdNumber = 3 });
            Assert.True(_manager.ValidateUpdatePassword(user, true, true, "Secret-2", user.PasswordHash).Succeeded);
            Assert.Equal(new[] { user.PasswordHash }, new AppPasswordHistoryService().Get(user.Id));
            Assert.Equal("PasswordAlreadyUsed", _manager.ValidateUpdatePassword(user, true, true, "Secret-1", "x").Errors.Single().Code);
        }

        [Fact]
        public async Task PolicyByUserHistoryAndRecoveryRequests()
        {
            var user = await NewUser();
            var policyId = PolicyOnStore(new AppPasswordPolicy { Name = "ByUser", MinimumLength = 10 });
            // The policy is found through the user's store by user name, and an unknown user gives
            // null.
            Assert.Equal(policyId, new AppPasswordPolicyService().GetByUser(_applicationId, user.UserName).AppPasswordPolicyId);
            Assert.Null(new AppPasswordPolicyService().GetByUser(_applicationId, TestData.Unique("nobody")));

            var history = new AppPasswordHistoryService();
            history.Save(new AppPasswordHistory { AppUserId = user.Id, Password = "old-hash" });
            Assert.Equal(new[] { "old-hash" }, history.Get(user.Id));

            var requests = new AppPasswordRecoveryRequestService();
            var token = Guid.NewGuid();
            // Create returns the request id. Get by token returns the request while it has not yet
            // expired.
            var id = requests.Create(new AppPasswordRecoveryRequest { AppUserId = user.Id, RequestToken = token, ExpirationMinutes = 30 });
            var request = requests.Get(token);
            Assert.Equal((id, user.Id), (request.AppPasswordRecoveryRequestId, request.AppUserId));
            Assert.Null(requests.Get(Guid.NewGuid()));
            var expired = Guid.NewGuid();
            // A negative ExpirationMinutes makes the request expired from the start, so Get gives
            // null.
            requests.Create(new AppPasswordRecoveryRequest { AppUserId = user.Id, RequestToken = expired, ExpirationMinutes = -1 });
            Assert.Null(requests.Get(expired));
            // After Delete by id, the token is no longer found.
            requests.Delete(id);
            Assert.Null(requests.Get(token));
        }

        [Fact]
        public async Task RoleServiceUserJobs()
        {
            var roles = new AppRoleService();
            // A, C, D and E are made here. SEC and SSV already exist on this application, as the
            // earlier tests show.
            foreach (var name in new[] { "A", "C", "D", "E" })
                await roles.Create(new AppRole { ApplicationId = _applicationId, Name = name });
            var first = await NewUser();
            var second = await NewUser();

            // An unknown user gives null rather than an empty list.
            Assert.Null(await roles.GetByUser(int.MaxValue));
            await roles.UpdateByUser(first.Id, new[] { "A", "C", "D" });
            Assert.Equal(new[] { "A", "C", "D" }, await roles.GetByUser(first.Id));
            // The single-user UpdateByUser replaces the whole set, so SEC alone remains.
            await roles.UpdateByUser(first.Id, new[] { "SEC" });
            Assert.Equal(new[] { "SEC" }, await roles.GetByUser(first.Id));
            Assert.True((await roles.DeleteByUser(first.Id, "SEC")).Succeeded);
            Assert.Empty(await roles.GetByUser(first.Id));

            // With false, the listed roles are added to the existing ones: the second user gets A
            // and C from one call and D from the next, giving A, C, D. With true, the list
            // replaces them, giving C, D.
            await roles.UpdateByUser(new[] { first.Id, second.Id }, new[] { "A", "C" }, false);
            await roles.UpdateByUser(new[] { second.Id }, new[] { "A", "D" }, false);
            Assert.Equal(new[] { "A", "C", "D" }, await roles.GetByUser(second.Id));
            await roles.UpdateByUser(new[] { second.Id }, new[] { "C", "D" }, true);
            Assert.Equal(new[] { "C", "D" }, await roles.GetByUser(second.Id));

            await roles.UpdateByUser(first.Id, new[] { "A", "C", "D" });
            // Both users lose C and gain A and E. The first user, who already had A, ends with A,
            // D, E without a duplicate, just like the second user, who had C, D.
            await roles.UpdateByUsers(new AppUserRoleFields { AppUserIds = new List<int> { first.Id, second.Id }, RolesToRemove = new List<string> { "C" }, RolesToAdd = new List<string> { "A", "E" } });
            Assert.Equal(new[] { "A", "D", "E" }, await roles.GetByUser(first.Id));
            Assert.Equal(new[] { "A", "D", "E" }, await roles.GetByUser(second.Id));
        }

        [Fact]
        public async Task SearchNamesAndBulkUpdates()
        {
            var users = new AppUserDA();
            var first = await NewUser();
            var second = await NewUser();

            // An empty search returns all users of the application, which are just the two made
            // here.
            Assert.Equal(2, users.Get(new UserSearchParameters(), _applicationId).Count);
            Assert.Equal(first.Id, users.Get(new UserSearchParameters { Username = first.UserName }, _applicationId).Single().Id);
            Assert.Empty(users.Get(new UserSearchParameters { IsLockedOut = true }, _applicationId));
            // Both users share the creation store, so filtering by its GUID finds both.
            Assert.Equal(2, users.Get(new UserSearchParameters { CreationAppStoreGuid = first.CreationStoreGuid }, _applicationId).Count);
            Assert.Null(users.GetUserByApplication(_applicationId, string.Empty));
            Assert.Equal(first.Id, users.GetUserByApplication(_applicationId, first.UserName).Id);

            // UpdateUserName refuses a name that another user already has.
            Assert.False(users.UpdateUserName(new AppUser { Id = first.Id, UserName = second.UserName }));
            Assert.True(users.UpdateUserName(new AppUser { Id = first.Id, UserName = first.UserName + "x" }));
            // UpdatePassword stores the given string as PasswordHash unchanged.
            Assert.True(users.UpdatePassword(first.Id, "hash"));
            Assert.Equal("hash", users.Get(first.Id).PasswordHash);

            // One id that matches no user makes the bulk update return false, and neither user
            // ends up locked.
            Assert.False(users.Update(new AppUserFields { AppUserIds = new List<int> { first.Id, int.MaxValue }, IsLockedOut = true }));
            Assert.Empty(users.Get(new UserSearchParameters { IsLockedOut = true }, _applicationId));
            Assert.True(users.Update(new AppUserFields { AppUserIds = new List<int> { first.Id, second.Id }, IsLockedOut = true, ChangePasswordAtNextLogon = true }));
            Assert.Equal(2, users.Get(new UserSearchParameters { IsLockedOut = true }, _applicationId).Count);
        }

        [Fact]
        public async Task FailedLoginsLockTheUserWhereThePolicyEnforcesLockout()
        {
            var users = new AppUserDA();
            var user = await NewUser();
            // The policy locks a user after 3 failed attempts, for 15 minutes.
            PolicyOnStore(new AppPasswordPolicy { Name = "Lockout", MinimumLength = 8, EnforceLockout = true, MaximumLoginAttempts = 3, LockoutMinutes = 15 });

            // One failure leaves 2 of the 3 attempts.
            Assert.True(users.UpdateLoginAttempt(user.Id));
            var detail = users.GetLockoutDetail(user.Id);
            Assert.NotEqual(AuthStatus.LockedOut, detail.Status);
            Assert.Equal(2, detail.Attempt.RemainingAttempts);

            // A successful login resets the count to 3 and sets LastLogin.
            Assert.True(users.UpdUserSuccessfulLogin(user.Id));
            Assert.Equal(3, users.GetLockoutDetail(user.Id).Attempt.RemainingAttempts);
            Assert.NotNull(users.Get(user.Id).LastLogin);

            // Two more failures leave 1. The third failure locks the user, with
            // RemainingLockedOutTime equal to the policy's 15 LockoutMinutes.
            users.UpdateLoginAttempt(user.Id);
            users.UpdateLoginAttempt(user.Id);
            detail = users.GetLockoutDetail(user.Id);
            Assert.NotEqual(AuthStatus.LockedOut, detail.Status);
            Assert.Equal(1, detail.Attempt.RemainingAttempts);
            users.UpdateLoginAttempt(user.Id);
            detail = users.GetLockoutDetail(user.Id);
            Assert.Equal(AuthStatus.LockedOut, detail.Status);
            Assert.Equal(15, detail.Attempt.RemainingLockedOutTime);
            // A failure while locked is still recorded. RemainingAttempts reads 0, not -1, and the
            // stored user has LockoutEnabled.
            Assert.True(users.UpdateLoginAttempt(user.Id));
            Assert.Equal(0, users.GetLockoutDetail(user.Id).Attempt.RemainingAttempts);
            Assert.True(users.Get(user.Id).LockoutEnabled);
        }
    }
}
