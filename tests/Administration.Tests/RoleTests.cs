/*
 * Tests AppRoleService, AppClaimService, AppRoleClaimDA and the record type and site map role
 * calls of SelfServiceDataAccess against the database. Each role test starts from a fresh
 * application made by TestData.NewApplication, so role and claim counts only cover that
 * application. Roles are created through the async service and read back by application and name
 * filter, by id and by GUID. Record types are linked to roles by role name, and Synchronize adds
 * the SEC and SSV roles with their site map roles.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class RoleTests
    {
        private readonly AppRoleService _roles = new AppRoleService();

        [Fact]
        public async Task CreateFindUpdateAndDeleteARole()
        {
            var applicationId = TestData.NewApplication();
            var name = TestData.Unique("Role");
            // Create rejects null with ArgumentNullException, which surfaces through the awaited
            // task.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _roles.Create(null));
            await _roles.Create(new AppRole { ApplicationId = applicationId, Name = name });
            await _roles.Create(new AppRole { ApplicationId = applicationId, Name = name + "Other" });

            // An empty name filter returns every role of the application.
            Assert.Equal(2, _roles.Get(applicationId, string.Empty).Count);
            // The filter ignores case, and it does not match the Other role, whose name starts
            // with the same text. So it is neither a prefix nor a substring match.
            var role = Assert.Single(_roles.Get(applicationId, name.ToUpperInvariant()));
            Assert.Equal(name, (await _roles.Get(role.Id)).Name);

            role.Name = name + "Renamed";
            await _roles.Update(role);
            Assert.Equal(role.Name, (await _roles.Get(role.Id)).Name);

            await _roles.Delete(role);
            // Once the role is deleted, Get by id gives null.
            Assert.Null(await _roles.Get(role.Id));
        }

        [Fact]
        public async Task RolesCarryTheRecordTypesLinkedByName()
        {
            var applicationId = TestData.NewApplication();
            var name = TestData.Unique("Role");
            await _roles.Create(new AppRole { ApplicationId = applicationId, Name = name });
            var recordTypeId = TestData.Dbo("INSERT INTO dbo.RecordType (RecordType, RecordTypeDesc, IsPeopleType) VALUES (@code, 'Staff', 1)", ("@code", TestData.Unique("T")));
            // The mapping names the role rather than giving its id. Get then attaches the record
            // type to the role of that name.
            new SelfServiceDataAccess().InsertRecordTypeMapping(recordTypeId, name);

            var role = _roles.Get().Single(r => r.Name == name);
            Assert.Equal(recordTypeId, Assert.Single(role.Recordtypes).RecordTypeId);
            var byGuid = _roles.GetByGuid(role.RoleGuid);
            Assert.Equal(name, byGuid.Name);
            Assert.Equal(recordTypeId, Assert.Single(byGuid.Recordtypes).RecordTypeId);
            // An unknown GUID gives null.
            Assert.Null(_roles.GetByGuid(Guid.NewGuid()));
        }

        [Fact]
        public async Task SynchronizeAddsTheStandardRolesAndTheirSiteMapRolesOnce()
        {
            var applicationId = TestData.NewApplication();
            var name = TestData.Unique("Role");
            await _roles.Create(new AppRole { ApplicationId = applicationId, Name = name });

            // Two runs must not duplicate anything. Afterwards the application has its own role
            // plus exactly one SEC and one SSV.
            Assert.True(_roles.Synchronize(applicationId));
            Assert.True(_roles.Synchronize(applicationId));

            var names = _roles.Get(applicationId, string.Empty).Select(r => r.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { name, "SEC", "SSV" }.OrderBy(n => n), names);
            var siteMapRoles = new SelfServiceDataAccess().GetSiteMapRoles();
            // The pre-existing custom role gets exactly one site map role as well, even after two
            // runs.
            Assert.Single(siteMapRoles, s => s.RoleName == name);
            Assert.Contains(siteMapRoles, s => s.RoleName == "SEC");

            // No application: creating its SEC role fails, and so does the run.
            Assert.ThrowsAny<Exception>(() => _roles.Synchronize(int.MaxValue));
        }

        [Fact]
        public void ClaimsOfAnApplication()
        {
            var service = new AppClaimService();
            var applicationId = TestData.NewApplication();
            Assert.Throws<ArgumentNullException>(() => service.Create(null));
            // CreateDefault adds the standard claims, Users.View among them.
            Assert.True(service.CreateDefault(applicationId));
            // A null name filter returns all claims of the application.
            Assert.Contains(service.Get(applicationId, null), c => c.Name == "Users.View");

            service.Create(new AppClaim { ApplicationId = applicationId, Name = "Grades.View" });
            var claim = Assert.Single(service.Get(applicationId, "Grades.View"));
            claim.Name = "Grades.Edit";
            service.Update(claim);
            // The rename is read back by AppClaimId to show Update persisted it.
            Assert.Equal("Grades.Edit", service.Get(claim.AppClaimId).Name);

            service.Delete(claim);
            Assert.Null(service.Get(claim.AppClaimId));
            // After the delete, neither the id nor the new name finds the claim.
            Assert.Empty(service.Get(applicationId, "Grades.Edit"));
        }

        [Fact]
        public async Task RoleClaimsByRoleAndByGroup()
        {
            var applicationId = TestData.NewApplication();
            var claims = new AppClaimService();
            claims.Create(new AppClaim { ApplicationId = applicationId, Name = "Grades.View" });
            claims.Create(new AppClaim { ApplicationId = applicationId, Name = "Grades.Edit" });
            claims.Create(new AppClaim { ApplicationId = applicationId, Name = "Users.View" });
            await _roles.Create(new AppRole { ApplicationId = applicationId, Name = "Teacher" });
            var roleId = _roles.Get(applicationId, "Teacher").Single().Id;
            var gradesView = claims.Get(applicationId, "Grades.View").Single().AppClaimId;
            var roleClaims = new AppRoleClaimDA();

            // Save links one claim to the role by role id and claim id.
            roleClaims.Save(roleId, gradesView);
            Assert.Equal("Grades.View", Assert.Single(roleClaims.Get(roleId)).Name);

            // With a role name and a filter, Get lists every matching claim of the application,
            // linked or not. AppRoleClaimId is set for the linked Grades.View and null for
            // Grades.Edit.
            var grades = roleClaims.Get(applicationId, "Teacher", "Grades");
            Assert.Equal(2, grades.Length);
            Assert.NotNull(grades.Single(c => c.AppClaimId == gradesView).AppRoleClaimId);
            Assert.Null(grades.Single(c => c.Name == "Grades.Edit").AppRoleClaimId);
            // A null filter lists all three claims of the application, whether linked or not.
            Assert.Equal(3, roleClaims.Get(applicationId, "Teacher", null).Length);

            // Delete takes the role id and removes all of that role's claim links.
            roleClaims.Delete(roleId);
            Assert.Empty(roleClaims.Get(roleId));
        }
    }

    /// <summary>
    /// Checks record type lookups, their role-name mappings and site map role rows through a
    /// SelfServiceDataAccess made for each test instance.
    /// </summary>
    public class RecordTypeAndSiteMapRoleTests
    {
        private readonly SelfServiceDataAccess _data = new SelfServiceDataAccess();

        [Fact]
        public void RecordTypesAndTheirRoleMappings()
        {
            var code = TestData.Unique("T");
            // The second record type has IsPeopleType 0, and GetRecordTypes is expected to leave
            // it out.
            var recordTypeId = TestData.Dbo("INSERT INTO dbo.RecordType (RecordType, RecordTypeDesc, IsPeopleType) VALUES (@code, 'Student', 1)", ("@code", code));
            var other = TestData.Dbo("INSERT INTO dbo.RecordType (RecordType, RecordTypeDesc, IsPeopleType) VALUES (@code, 'Course', 0)", ("@code", code + "X"));
            var role = TestData.Unique("Role");

            // CodeValueKey carries the RecordType code.
            Assert.Contains(_data.GetRecordTypes(), r => r.RecordTypeId == recordTypeId && r.CodeValueKey == code);
            Assert.DoesNotContain(_data.GetRecordTypes(), r => r.RecordTypeId == other);
            Assert.Equal(recordTypeId, _data.GetRecordTypeId(code));
            // An unknown code gives 0, not null or an exception.
            Assert.Equal(0, _data.GetRecordTypeId(TestData.Unique("None")));

            _data.InsertRecordTypeMapping(recordTypeId, role);
            _data.InsertRecordTypeMapping(recordTypeId, role + "B");
            // The order role, then role + "B", is expected from both the code lookup and the id
            // lookup.
            Assert.Equal(new[] { role, role + "B" }, _data.GetRecordTypeRoles(code));
            Assert.Equal(new[] { role, role + "B" }, _data.GetRolesFromRecordType(recordTypeId));
            Assert.Contains(_data.GetPersonTypeRole(), r => r.PersonTypeRoleName == role && r.CodeValueKey == code);

            // Single proves that the role has one mapping. Deleting it by PersonTypeRoleId leaves
            // only the B role mapped.
            var mapping = Assert.Single(_data.GetRoleRecordTypes(role));
            _data.DeleteMappingRoleRecordType(mapping.PersonTypeRoleId);
            Assert.Equal(new[] { role + "B" }, _data.GetRolesFromRecordType(recordTypeId));
            // DeleteRecordTypeMappings removes every mapping of the record type at once.
            _data.DeleteRecordTypeMappings(recordTypeId);
            Assert.Empty(_data.GetRolesFromRecordType(recordTypeId));
        }

        [Fact]
        public void SiteMapRolesAreSavedUpdatedAndDeleted()
        {
            var name = TestData.Unique("Role");
            // SaveSiteMapRole returns the new row id, which is expected to be positive.
            var id = _data.SaveSiteMapRole(new SiteMapRole { RoleName = name });
            Assert.True(id > 0);

            // Both RoleName and SortOrder are written, with the row found by SiteMapRoleId.
            _data.UpdateSiteMapRole(new SiteMapRole { SiteMapRoleId = id, RoleName = name + "New", SortOrder = 42 });
            var role = _data.GetSiteMapRoles().Single(r => r.SiteMapRoleId == id);
            Assert.Equal(name + "New", role.RoleName);
            Assert.Equal(42, role.SortOrder);

            _data.DeleteSiteMapRole(id);
            Assert.DoesNotContain(_data.GetSiteMapRoles(), r => r.SiteMapRoleId == id);
        }
    }
}
