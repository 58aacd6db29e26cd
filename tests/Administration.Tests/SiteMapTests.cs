/*
 * Tests the site map, institution setting, name format and account provision calls of
 * SelfServiceDataAccess against the database. Options and their details are created, updated,
 * re-sorted and deleted, then tied to a site map role so the role views show which ones are
 * included. Institution settings are keyed by area, section and label, and a second save under the
 * same keys replaces the first. An account provision is inserted with SQL and pointed at the SEC
 * role that AppRoleService.Synchronize creates.
 */
using System;
using System.Linq;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class SiteMapTests
    {
        private readonly SelfServiceDataAccess _data = new SelfServiceDataAccess();

        [Fact]
        public void OptionsAndDetailsAreCreatedUpdatedSortedAndDeleted()
        {
            var link = TestData.Unique("link");
            // CreateSiteMapOption returns the new option id.
            var optionId = _data.CreateSiteMapOption(new SiteMapOption { LinkId = link, ExternalLink = "https://campus.test" });
            // The update writes ExternalLink as null too, so fields are stored as given, not
            // merged with the old row.
            _data.UpdateSiteMapOption(new SiteMapOption { SiteMapOptionId = optionId, LinkId = link + "2", ExternalLink = null });
            _data.UpdateSiteMapOptionSort(optionId, 500);
            var option = _data.GetSiteMapOptions().Single(o => o.SiteMapOptionId == optionId);
            // An option made here reads back with IsCustom true. IsAssigned is false, since no
            // role row exists for it yet.
            Assert.Equal((link + "2", null, true, 500, false), (option.LinkId, option.ExternalLink, option.IsCustom, option.SortOrder, option.IsAssigned));

            var detailId = _data.CreateSiteMapOptionDetail(new SiteMapOptionDetail { SiteMapOptionId = optionId, LinkId = "detail" });
            // All given fields are written, including IsCustom false and NameFormatCategory 2,
            // which are read back below.
            _data.UpdateSiteMapOptionDetail(new SiteMapOptionDetail { SiteMapOptionDetailId = detailId, LinkId = "detail2", ExternalLink = "x", IsCustom = false, NameFormatCategory = 2 });
            _data.UpdateSiteMapOptionDetailSort(detailId, 9);
            var detail = _data.GetSiteMapOptionDetails().Single(d => d.SiteMapOptionDetailId == detailId);
            Assert.Equal((optionId, "detail2", "x", false, (int?)2, 9), (detail.SiteMapOptionId, detail.LinkId, detail.ExternalLink, detail.IsCustom, detail.NameFormatCategory, detail.SortOrder));

            // The detail is removed before its option. Each delete is confirmed by the row's
            // absence from the full list.
            _data.DeleteSiteMapOptionDetail(detailId);
            Assert.DoesNotContain(_data.GetSiteMapOptionDetails(), d => d.SiteMapOptionDetailId == detailId);
            _data.DeleteSiteMapOption(optionId);
            Assert.DoesNotContain(_data.GetSiteMapOptions(), o => o.SiteMapOptionId == optionId);
        }

        [Fact]
        public void RoleRowsOfOptionsAndDetails()
        {
            var roleId = _data.SaveSiteMapRole(new SiteMapRole { RoleName = TestData.Unique("Role") });
            var optionId = _data.CreateSiteMapOption(new SiteMapOption { LinkId = TestData.Unique("link") });
            var otherId = _data.CreateSiteMapOption(new SiteMapOption { LinkId = TestData.Unique("link") });
            var detailId = _data.CreateSiteMapOptionDetail(new SiteMapOptionDetail { SiteMapOptionId = optionId, LinkId = "shown" });
            var hiddenId = _data.CreateSiteMapOptionDetail(new SiteMapOptionDetail { SiteMapOptionId = optionId, LinkId = "hidden" });

            // The last argument is the visibility flag: false for the option's role row and true
            // for the detail's, as read back below.
            var optionRoleId = _data.CreateSiteMapOptionRole(optionId, roleId, false);
            var detailRoleId = _data.CreateSiteMapOptionDetailRole(roleId, detailId, true);
            // One role row is enough to make the option IsAssigned.
            Assert.True(_data.GetSiteMapOptions().Single(o => o.SiteMapOptionId == optionId).IsAssigned);

            // The role view lists every option. Those with a row for this role have IsInclude true
            // plus that row's id and visibility; the others have false with nulls.
            var options = _data.GetSiteMapOptionsRole(roleId);
            var included = options.Single(o => o.SiteMapOptionId == optionId);
            Assert.Equal((true, (int?)optionRoleId, (bool?)false), (included.IsInclude, included.SiteMapOptionRoleId, included.IsVisible));
            var excluded = options.Single(o => o.SiteMapOptionId == otherId);
            Assert.Equal((false, (int?)null, (bool?)null), (excluded.IsInclude, excluded.SiteMapOptionRoleId, excluded.IsVisible));

            // Both details of the option are listed. The first entry is expected to be the shown
            // detail, which was created first and is the included one.
            var details = _data.GetSiteMapOptionDetailsRole(roleId, optionId);
            Assert.Equal(2, details.Length);
            Assert.Equal((true, (int?)detailRoleId, (bool?)true), (details[0].IsInclude, details[0].SiteMapOptionDetailRoleId, details[0].IsVisible));
            Assert.False(details.Single(d => d.SiteMapOptionDetailId == hiddenId).IsInclude);

            // Deleting the role rows by their own ids returns the option and both details to not
            // included.
            _data.DeleteSiteMapOptionRole(optionRoleId);
            _data.DeleteSiteMapOptionDetailRole(detailRoleId);
            Assert.False(_data.GetSiteMapOptionsRole(roleId).Single(o => o.SiteMapOptionId == optionId).IsInclude);
            Assert.All(_data.GetSiteMapOptionDetailsRole(roleId, optionId), d => Assert.False(d.IsInclude));
        }

        [Fact]
        public void InstitutionSettingsAndNameFormats()
        {
            var area = TestData.Unique("AREA");
            // The second save under the same area, section and label replaces the first. Setting 2
            // wins, and the unset PersonId reads back as null.
            Assert.True(_data.SaveInstitutionSetting(new InstitutionSetting { AreaName = area, SectionName = "S", LabelName = "L", Setting = "1", PersonId = 4 }));
            Assert.True(_data.SaveInstitutionSetting(new InstitutionSetting { AreaName = area, SectionName = "S", LabelName = "L", Setting = "2" }));
            Assert.True(_data.SaveInstitutionSetting(new InstitutionSetting { AreaName = area, SectionName = "S", LabelName = "M", Setting = "3" }));
            // A blank area or an empty label is refused with false.
            Assert.False(_data.SaveInstitutionSetting(new InstitutionSetting { AreaName = " ", LabelName = "L" }));
            Assert.False(_data.SaveInstitutionSetting(new InstitutionSetting { AreaName = area, LabelName = "" }));

            // Null section and label put no filter on them, so both labels of the area come back.
            Assert.Equal(new[] { "2", "3" }, _data.GetInstitutionSettings(area, null, null).Select(s => s.Setting));
            var setting = Assert.Single(_data.GetInstitutionSettings(area, "S", "L"));
            Assert.Null(setting.PersonId);
            // Only the label filter is given here, and the test expects an existing SYSADMIN row
            // with this label.
            Assert.Contains(_data.GetInstitutionSettings(null, null, "REGULAR_EXPRESSION"), s => s.AreaName == "SYSADMIN");

            // Exactly these three categories are expected, in this order.
            Assert.Equal(new[] { "Formal", "Informal", "Legal" }, _data.GetNameFormatCategories().Select(c => c.Category));
        }

        [Fact]
        public void UserAccountProvisionsRoundTripARoleOfZero()
        {
            // The provision starts with no role, and the value Dbo returns is used as its id.
            var id = TestData.Dbo("INSERT INTO dbo.UserAccountProvision (Area, UserStoreNameAuth, AccountFormatJsonDefault, RoleId) VALUES (200, 'Local', '{}', NULL)");
            Assert.Contains(_data.GetUserAccountProvisions(), p => p.UserAccountProvisionId == id);
            Assert.Equal(200, _data.GetUserAccountProvisionByArea(200).Area);
            // An area without a row gives null, and so does an id that no row has.
            Assert.Null(_data.GetUserAccountProvisionByArea(201));
            Assert.Null(_data.GetUserAccountProvisionById(int.MaxValue));

            var applicationId = TestData.NewApplication();
            // Synchronize creates the SEC role whose id the provision is then pointed at.
            new AppRoleService().Synchronize(applicationId);
            var roleId = new AppRoleService().Get(applicationId, "SEC").Single().Id;
            // RoleName is filled from the role on read. Area keeps 200 although the update object
            // leaves it unset, so the update does not write Area.
            _data.UpdateUserAccountProvision(new UserAccountProvision { UserAccountProvisionId = id, UserStoreNameAuth = "Directory", AccountFormatJson = "{\"a\":1}", RoleId = roleId, RevisionPersonId = 1 });
            var provision = _data.GetUserAccountProvisionById(id);
            Assert.Equal(("Directory", roleId, "SEC", 200), (provision.UserStoreNameAuth, provision.RoleId, provision.RoleName, provision.Area));

            // A RoleId of 0 reads back as 0 with no role name.
            provision.RoleId = 0;
            _data.UpdateUserAccountProvision(provision);
            Assert.Equal(0, _data.GetUserAccountProvisionById(id).RoleId);
            Assert.Null(_data.GetUserAccountProvisionById(id).RoleName);
        }
    }
}
