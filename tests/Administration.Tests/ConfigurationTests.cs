/*
 * Reads the AuthenticationSettings and NotificationSettings sections through ConfigurationManager.
 * It checks that stores of each kind are found by name and that login settings are filled in. It
 * also reads the notification endpoint and its credentials.
 */
using System.Configuration;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SectionsFindStoresByNameAndFillDefaults()
        {
            var authentication = (AuthenticationSettings)ConfigurationManager.GetSection("AuthenticationSettings");
            Assert.Equal("ldap.campus.test", authentication.ActiveDirectory["Campus"].Server);
            Assert.Equal("urn:campus:admin", authentication.ADFS["Federation"].WtRealm);
            Assert.True(authentication.SAML["Shibboleth"].Enabled);
            Assert.Equal("0k3y", authentication.SAML["Shibboleth"].ServiceProviderPrivateKeyPassword);
            // A lookup by a name that is absent, or that belongs only to another store kind, gives
            // null rather than throwing.
            Assert.Null(authentication.ActiveDirectory["Elsewhere"]);
            Assert.Null(authentication.SAML["Campus"]);

            // Going by the test name, these login values are the defaults the section fills in.
            Assert.True(authentication.LoginSettings.EnablePortalSSO);
            Assert.Equal("{0}", authentication.LoginSettings.UserNameMask);
            Assert.False(authentication.LoginSettings.UseMaskFirst);

            var notification = ((NotificationSettings)ConfigurationManager.GetSection("NotificationSettings")).NotificationSetting;
            // Comparing one tuple checks the three notification fields in a single assertion and
            // shows all of them on a mismatch.
            Assert.Equal(("https://notify.campus.test", "notifier", ""), (notification.BaseAddress, notification.UserName, notification.Password));
        }
    }
}
