/*
 * Mirrors a row of auth.IdentityApplicationConfig. The user manager's GetApplicationConfiguration
 * reads this row and gives null when the application has none.
 */
namespace Tormevo.PowerCampus.Administration.Models
{
    public class AppConfig
    {
        public int IdentityApplicationConfigId { get; set; }

        public int IdentityApplicationId { get; set; }

        public int AuthenticationMode { get; set; }

        public int Timeout { get; set; }

        public int PasswordMinLength { get; set; }

        public bool PasswordUpperCaseRequired { get; set; }

        public bool PasswordLowerCaseRequired { get; set; }

        public bool PasswordDigitsRequired { get; set; }

        public bool PasswordSymbolsRequired { get; set; }

        /// <summary>
        /// The AD and ADFS strings stay null when the row leaves them unset.
        /// </summary>
        public string ADServer { get; set; }

        public string ADContainer { get; set; }

        public string ADUser { get; set; }

        public string ADPassword { get; set; }

        public string ADFSMetadataAddress { get; set; }

        public string ADFSWtRealm { get; set; }
    }
}
