/*
 * Checks what tying an application to the Pocket catalog seeds, then tests the area, store,
 * password policy, creation mode and setting services on a seeded application. Seeding gives the
 * roles SEC and SSV, a Users.View claim, one UserAccount area, one store named Local, and one
 * creation mode whose default role is SSV. The two seeding tests move the shared catalog row, so
 * they sit in the Pocket collection. The rest build on TestData.SeededApplication and rely on
 * those defaults, such as a Pocket minimum password length of 8.
 */
using System;
using System.Linq;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    [Collection("Pocket")]
    public class CatalogSeedingTests
    {
        [Fact]
        public void APocketApplicationIsSeededWithItsDefaults()
        {
            // Creating with Pocket ties the catalog to this new application, so the catalog lookup
            // then answers this id.
            var id = new ApplicationService().Create(AppCatalogId.Pocket, new Application { ApplicationGuid = Guid.NewGuid(), Name = TestData.Unique("Pocket") });
            var roleService = new AppRoleService();

            Assert.Equal(id, new AppCatalogService().GetApplicationId(AppCatalogId.Pocket));
            var roles = roleService.Get(id, string.Empty);
            // The names are sorted first, so the comparison does not depend on the order the
            // service returns roles in.
            Assert.Equal(new[] { "SEC", "SSV" }, roles.Select(r => r.Name).OrderBy(n => n));
            Assert.Contains(new AppClaimService().Get(id, null), c => c.Name == "Users.View");
            var area = Assert.Single(new AppAreaService().GetAppArea(id));
            Assert.Equal(AppAreaName.UserAccount, area.Name);
            var store = Assert.Single(new AppStoreService().Get(id));
            var mode = Assert.Single(new AppAreaCreationModeService().GetByAppAreaId(area.AppAreaId));
            Assert.Equal(store.AppStoreId, mode.CreationAppStoreId);
            Assert.Equal("SSV", mode.DefaultRoleName);
            // The seeded user name format must parse as AccountFormat JSON.
            Assert.NotNull(AccountFormat.FromJson(mode.UserNameFormat));

            // SSV counts as a creation-mode default because the seeded mode names it; SEC gives
            // false because no mode names it.
            Assert.True(roleService.IsCreationModeDefault(mode.DefaultRoleId));
            Assert.False(roleService.IsCreationModeDefault(roles.Single(r => r.Name == "SEC").Id));
        }

        [Fact]
        public void SeedingAnApplicationThatHasAStoreCreatesUsersInTheSeededStore()
        {
            var id = TestData.NewApplication();
            // A Directory store exists before the catalog is tied, so seeding runs through Update
            // on an application that already has a store.
            new AppStoreService().Save(new AppStore { ApplicationId = id, Name = "Directory", Mode = 1 });

            new AppCatalogService().Update(AppCatalogId.Pocket, id);

            var area = Assert.Single(new AppAreaService().GetAppArea(id));
            var mode = Assert.Single(new AppAreaCreationModeService().GetByAppAreaId(area.AppAreaId));
            // The seeded mode still creates users in the seeded Local store, not in the Directory
            // store that was there first.
            Assert.Equal("Local", new AppStoreService().GetStoreById(mode.CreationAppStoreId).Name);
        }
    }

    public class AreaStoreAndPolicyTests
    {
        /// <summary>
        /// Sets values the tests later read back: at least 8 characters, 90 expiry days, 3 earlier
        /// passwords, lockout after 3 attempts for 15 minutes.
        /// </summary>
        private static AppPasswordPolicy NewPolicy(int applicationId, string name) => new AppPasswordPolicy
        {
            ApplicationId = applicationId, Name = name, StoreMode = (StoreMode)1, CanChangePassword = true, MinimumLength = 8,
            NumbersRequired = true, ExpirationDays = 90, CompareAgainstPreviousPwd = true, PreviousPwdNumber = 3,
            EnforceLockout = true, MaximumLoginAttempts = 3, LockoutMinutes = 15
        };

        [Fact]
        public void AreasAreFoundByName()
        {
            var id = TestData.SeededApplication();
            var service = new AppAreaService();

            var area = Assert.Single(service.GetAppArea(id));
            Assert.Equal(area.AppAreaId, service.GetAppAreaId(id, AppAreaName.UserAccount));
            // An area the application lacks gives id 0 rather than throwing.
            Assert.Equal(0, service.GetAppAreaId(id, AppAreaName.ENTERPRISE));
        }

        [Fact]
        public void StoresAreSavedOnceByNameUpdatedReadAndDeleted()
        {
            var id = TestData.SeededApplication();
            var service = new AppStoreService();
            var policyId = new AppPasswordPolicyService().Save(NewPolicy(id, "Strict"));
            var store = new AppStore { ApplicationId = id, Name = "Directory", Mode = 2, SessionTimeoutMinutes = 30, AppPasswordPolicyId = policyId, TokenExpirationMinutes = 10 };

            var storeId = service.Save(store);
            // Saving the same store name again returns the first id and makes no new row; the
            // count of 2 is the seeded Local plus Directory.
            Assert.Equal(storeId, service.Save(new AppStore { ApplicationId = id, Name = "Directory", Mode = 1 }));
            Assert.Equal(2, service.Get(id).Count);

            store.AppStoreId = storeId;
            store.SessionTimeoutMinutes = 45;
            // Update returns a positive row count for an existing store and 0 for an id with no
            // row.
            Assert.True(service.Update(store) > 0);
            Assert.Equal(0, service.Update(new AppStore { AppStoreId = int.MaxValue }));

            var read = service.GetStoreById(storeId);
            Assert.Equal(45, read.SessionTimeoutMinutes);
            // The read carries the policy's name next to its id.
            Assert.Equal("Strict", read.AppPasswordPolicyName);
            Assert.Equal(storeId, service.GetByGuid(read.StoreGuid).AppStoreId);
            // GetById returns the detail form, with the whole policy attached.
            var detail = service.GetById(storeId);
            Assert.Equal(2, detail.Mode);
            Assert.Equal(policyId, detail.AppPasswordPolicy.AppPasswordPolicyId);
            Assert.Null(service.GetStoreById(int.MaxValue));

            var stores = service.Get(id);
            // Local is in use because the seeded creation mode points at it; the new Directory
            // store is not.
            Assert.True(stores.Single(s => s.Name == "Local").InUse);
            Assert.False(stores.Single(s => s.Name == "Directory").InUse);

            // Store Delete(0) throws, while policy Delete(0) further down returns without error.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.Delete(0));
            service.Delete(storeId);
            Assert.Null(service.GetStoreById(storeId));
        }

        [Fact]
        public void PoliciesAreSavedOnceByNameUpdatedAndDeleted()
        {
            var id = TestData.SeededApplication();
            var service = new AppPasswordPolicyService();

            var policyId = service.Save(NewPolicy(id, "Strict"));
            Assert.True(policyId > 0);
            // Saving the same policy name again returns the existing id, and the application still
            // has one policy.
            Assert.Equal(policyId, service.Save(NewPolicy(id, "Strict")));
            Assert.Single(service.Get(id));

            var policy = service.GetById(policyId);
            Assert.Equal((byte?)3, policy.MaximumLoginAttempts);
            Assert.Equal((short?)90, policy.ExpirationDays);
            Assert.Equal((StoreMode)1, policy.StoreMode);
            policy.MinimumLength = 12;
            // Saving the read policy again keeps its id, and the new minimum length of 12 is what
            // a read by guid returns.
            Assert.Equal(policyId, service.Save(policy));
            Assert.Equal(12, service.GetByGuid(policy.PasswordPolicyGuid).MinimumLength);
            // IsUsed stays false until a store refers to the policy, and turns true right after
            // the store update.
            Assert.False(service.Get(id).Single().IsUsed);

            var store = new AppStoreService().Get(id).Single();
            store.AppPasswordPolicyId = policyId;
            new AppStoreService().Update(store);
            Assert.True(service.Get(id).Single().IsUsed);
            // The area lookup returns the policy of the store the UserAccount area uses; an area
            // the application lacks gives null.
            Assert.Equal(policyId, service.Get(id, AppAreaName.UserAccount).AppPasswordPolicyId);
            Assert.Null(service.Get(id, AppAreaName.ENTERPRISE));

            // Deleting id 0 passes quietly before the real delete.
            service.Delete(0);
            service.Delete(policyId);
            Assert.Null(service.GetById(policyId));
        }

        [Fact]
        public void CreationModesAreCreatedUpdatedReadAndDeleted()
        {
            var id = TestData.SeededApplication();
            var service = new AppCreationModeTestContext(id);
            // UserNameFormat must be JSON with a Parts list, the same shape the Update check below
            // accepts.
            var mode = new AppAreaCreationMode { AppAreaId = service.AreaId, Name = "Applicants", CreationAppStoreId = service.StoreId, AuthenticationAppStoreId = service.StoreId, DefaultRoleId = service.SecRoleId, UserNameFormat = "{\"Parts\":[\"LastName\"]}" };

            Assert.True(service.Modes.Create(mode));
            var created = service.Modes.GetByAppAreaId(service.AreaId).Single(m => m.Name == "Applicants");
            Assert.Equal("SEC", created.DefaultRoleName);
            Assert.Equal("Applicants", service.Modes.GetByGuid(created.AreaCreationModeGuid).Name);
            // A guid that matches no mode gives null.
            Assert.Null(service.Modes.GetByGuid(Guid.NewGuid()));

            created.Name = "Renamed";
            created.UserNameFormat = "not json";
            // Update with text that is not JSON returns false; the same mode with a valid format
            // then updates.
            Assert.False(service.Modes.Update(created));
            created.UserNameFormat = "{\"Parts\":[\"FirstName\"]}";
            Assert.True(service.Modes.Update(created));

            var policyId = new AppPasswordPolicyService().Save(NewPolicy(id, "Strict"));
            var store = new AppStoreService().GetStoreById(service.StoreId);
            store.AppPasswordPolicyId = policyId;
            new AppStoreService().Update(store);
            var full = service.Modes.GetById(created.AppAreaCreationModeId);
            Assert.Equal("Renamed", full.Name);
            // CreationAppStoreMode is the store's int Mode cast to StoreMode.
            Assert.Equal((StoreMode)store.Mode, full.CreationAppStoreMode);
            // The policy comes through the store, which was given the policy just above.
            Assert.Equal((byte?)3, full.PasswordPolicy.MaximumLoginAttempts);

            Assert.True(service.Modes.Delete(created.AppAreaCreationModeId));
            Assert.DoesNotContain(service.Modes.GetByAppAreaId(service.AreaId), m => m.Name == "Renamed");
        }

        /// <summary>
        /// Looks up the UserAccount area, the single seeded store and the SEC role id once, for the
        /// creation mode test.
        /// </summary>
        private sealed class AppCreationModeTestContext
        {
            public AppCreationModeTestContext(int applicationId)
            {
                AreaId = new AppAreaService().GetAppAreaId(applicationId, AppAreaName.UserAccount);
                StoreId = new AppStoreService().Get(applicationId).Single().AppStoreId;
                SecRoleId = new AppRoleService().Get(applicationId, "SEC").Single().Id;
            }

            public AppAreaCreationModeService Modes { get; } = new AppAreaCreationModeService();
            public int AreaId { get; }
            public int StoreId { get; }
            public int SecRoleId { get; }
        }
    }

    public class AppSettingTests
    {
        [Fact]
        public void SettingsAreReadAndTheUsernameExampleUpdated()
        {
            var service = new AppSettingService();
            Assert.NotNull(AccountFormat.FromJson(service.GetDefaultUserNameFormat()));
            // The Pocket catalog's seeded minimum password length is 8.
            Assert.Equal(8, service.GetPasswordMinimumLength(AppCatalogId.Pocket));

            var example = service.GetUsernameExample();
            Assert.Equal("Jane", example.FirstName);
            example.LastName = TestData.Unique("Last");
            // A null middle name is read back as an empty string, as the tuple compare below
            // checks.
            example.MiddleName = null;
            Assert.True(service.UpdateUsernameExample(example));
            var updated = service.GetUsernameExample();
            Assert.Equal((example.LastName, "Jane", string.Empty), (updated.LastName, updated.FirstName, updated.MiddleName));
        }
    }
}
