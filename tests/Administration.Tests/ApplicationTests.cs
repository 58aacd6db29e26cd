/*
 * Tests ApplicationService and the catalog lookups against the database. Each test makes its own
 * application with a TestData.Unique name, so runs and tests do not collide on names. The catalog
 * test rewrites the shared row for catalog 1, so it sits in the Pocket collection. xUnit does not
 * run tests in the same collection in parallel, which keeps that row from being changed by two
 * tests at once.
 */
using System;
using System.Linq;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class ApplicationTests
    {
        private readonly ApplicationService _service = new ApplicationService();

        private Application NewApplication() => new Application { ApplicationGuid = Guid.NewGuid(), Name = TestData.Unique("App"), Description = "test" };

        [Fact]
        public void CreateReturnsTheNewIdAndRefusesADuplicateName()
        {
            var application = NewApplication();
            var id = _service.Create(AppCatalogId.None, application);

            Assert.True(id > 0);
            // A second create whose name differs only by case returns -1 instead of an id, and the
            // lookup by name still finds a single row.
            Assert.Equal(-1, _service.Create(AppCatalogId.None, new Application { ApplicationGuid = Guid.NewGuid(), Name = application.Name.ToUpperInvariant() }));
            Assert.Single(_service.Get(application.Name));
        }

        [Fact]
        public void GetUpdateAndDelete()
        {
            var application = NewApplication();
            // The id is stored back on the object so that Update and Delete below act on this row.
            application.ApplicationId = _service.Create(AppCatalogId.None, application);

            var read = _service.Get(application.ApplicationId);
            Assert.Equal(application.ApplicationGuid, read.ApplicationGuid);
            Assert.Equal(application.Name.ToLowerInvariant(), read.LoweredName);
            // int.MaxValue stands for an id no row has, and Get answers it with null.
            Assert.Null(_service.Get(int.MaxValue));
            // A null name lists every application, so the new one must be among them.
            Assert.Contains(_service.Get((string)null), a => a.ApplicationId == application.ApplicationId);

            application.Name = TestData.Unique("Renamed");
            application.Description = "changed";
            _service.Update(application);
            read = _service.Get(application.Name).Single();
            Assert.Equal("changed", read.Description);

            _service.Delete(application);
            Assert.Null(_service.Get(application.ApplicationId));
        }

        [Fact]
        public void UserManagerReadsTheApplicationAndItsConfiguration()
        {
            var application = NewApplication();
            var id = _service.Create(AppCatalogId.None, application);
            var manager = TestData.UserManager();

            Assert.Equal(application.Name, manager.GetApplication(id).Name);
            Assert.Equal((int)AppCatalogId.Pocket, manager.GetApplicationCatalog("Pocket").AppCatalogId);
            // No config row exists yet for the new application, so the read gives null.
            Assert.Null(manager.GetApplicationConfiguration(id));

            // The row is inserted straight into the table. AD columns it leaves out, such as
            // ADUser, come back null at the final assert.
            TestData.Auth("INSERT INTO auth.IdentityApplicationConfig (IdentityApplicationId, AuthenticationMode, Timeout, PasswordMinLength, PasswordUpperCaseRequired, PasswordLowerCaseRequired, PasswordDigitsRequired, PasswordSymbolsRequired, ADServer) VALUES (@id, 2, 30, 8, 1, 0, 1, 0, @server)",
                ("@id", id), ("@server", "ldap.campus.test"));
            var config = manager.GetApplicationConfiguration(id);
            Assert.Equal(2, config.AuthenticationMode);
            Assert.Equal(8, config.PasswordMinLength);
            Assert.True(config.PasswordDigitsRequired);
            Assert.Equal("ldap.campus.test", config.ADServer);
            Assert.Null(config.ADUser);
        }
    }

    [Collection("Pocket")]
    public class AppCatalogTests
    {
        [Fact]
        public void CatalogLookupsAnswerNoneAndZeroWhenNothingIsTied()
        {
            var service = new AppCatalogService();
            var id = TestData.NewApplication();
            // Catalog 1 is untied first, so both lookups see nothing tied: GetAppCatalogId gives
            // None and GetApplicationId gives 0, not an error.
            TestData.Auth("UPDATE auth.AppCatalog SET ApplicationId = NULL WHERE AppCatalogId = 1");

            Assert.Contains(service.Get(), c => c.AppCatalogId == (int)AppCatalogId.Pocket && c.Name == "Pocket");
            Assert.Equal(AppCatalogId.None, service.GetAppCatalogId(id));
            Assert.Equal(0, service.GetApplicationId(AppCatalogId.Pocket));

            // Once catalog 1 is tied to the new application, both lookups answer in each
            // direction.
            TestData.Auth("UPDATE auth.AppCatalog SET ApplicationId = @id WHERE AppCatalogId = 1", ("@id", id));
            Assert.Equal(AppCatalogId.Pocket, service.GetAppCatalogId(id));
            Assert.Equal(id, service.GetApplicationId(AppCatalogId.Pocket));
        }
    }
}
