-- Tables and seed rows of the two databases: auth (the identity schema) and dbo (the campus schema).

CREATE TABLE auth.Application (
    ApplicationId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationGuid UUID NOT NULL,
    Name VARCHAR(256) NOT NULL,
    LoweredName VARCHAR(256) NOT NULL,
    Description VARCHAR(256) NULL
);

CREATE TABLE auth.AppCatalog (
    AppCatalogId INT PRIMARY KEY,
    ApplicationId INT NULL REFERENCES auth.Application (ApplicationId) ON DELETE SET NULL,
    Name VARCHAR(128) NOT NULL
);

INSERT INTO auth.AppCatalog (AppCatalogId, ApplicationId, Name) VALUES (1, NULL, 'Pocket');

CREATE TABLE auth.IdentityApplicationConfig (
    IdentityApplicationConfigId INT AUTO_INCREMENT PRIMARY KEY,
    IdentityApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    AuthenticationMode TINYINT UNSIGNED NOT NULL,
    Timeout INT NOT NULL,
    PasswordMinLength INT NOT NULL,
    PasswordUpperCaseRequired BOOLEAN NOT NULL,
    PasswordLowerCaseRequired BOOLEAN NOT NULL,
    PasswordDigitsRequired BOOLEAN NOT NULL,
    PasswordSymbolsRequired BOOLEAN NOT NULL,
    ADServer VARCHAR(256) NULL,
    ADContainer VARCHAR(256) NULL,
    ADUser VARCHAR(256) NULL,
    ADPassword VARCHAR(256) NULL,
    ADFSMetadataAddress VARCHAR(512) NULL,
    ADFSWtRealm VARCHAR(512) NULL
);

CREATE TABLE auth.AppRole (
    AppRoleId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    RoleGuid UUID NOT NULL,
    Name VARCHAR(256) NOT NULL
);

CREATE TABLE auth.AppClaim (
    AppClaimId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    Name VARCHAR(256) NOT NULL
);

CREATE TABLE auth.AppRoleClaim (
    AppRoleClaimId INT AUTO_INCREMENT PRIMARY KEY,
    AppRoleId INT NOT NULL REFERENCES auth.AppRole (AppRoleId) ON DELETE CASCADE,
    AppClaimId INT NOT NULL REFERENCES auth.AppClaim (AppClaimId) ON DELETE CASCADE
);

CREATE TABLE auth.AppPasswordPolicy (
    AppPasswordPolicyId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    PasswordPolicyGuid UUID NOT NULL,
    Name VARCHAR(256) NOT NULL,
    StoreMode TINYINT UNSIGNED NOT NULL,
    CanChangePassword BOOLEAN NOT NULL,
    ChangePasswordUrl VARCHAR(512) NULL,
    MinimumLength TINYINT UNSIGNED NOT NULL,
    NumbersRequired BOOLEAN NOT NULL,
    LowerCaseRequired BOOLEAN NOT NULL,
    UpperCaseRequired BOOLEAN NOT NULL,
    SpecialCharacterRequired BOOLEAN NOT NULL,
    PasswordExpiration BOOLEAN NOT NULL,
    ExpirationDays SMALLINT NULL,
    CompareAgainstPreviousPwd BOOLEAN NOT NULL,
    PreviousPwdNumber TINYINT UNSIGNED NULL,
    EnforceLockout BOOLEAN NOT NULL,
    MaximumLoginAttempts TINYINT UNSIGNED NULL,
    LockoutMinutes SMALLINT NULL
);

-- Store ids are kept without foreign keys: a user keeps the id of a store that is gone.
CREATE TABLE auth.AppStore (
    AppStoreId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    StoreGuid UUID NOT NULL,
    AppPasswordPolicyId INT NULL,
    Name VARCHAR(256) NOT NULL,
    Mode TINYINT UNSIGNED NOT NULL,
    SessionTimeoutMinute TINYINT UNSIGNED NOT NULL,
    ForgotPasswordOption TINYINT UNSIGNED NULL,
    ForgotPasswordURL VARCHAR(512) NULL,
    TokenExpirationMinutes TINYINT UNSIGNED NULL
);

CREATE TABLE auth.AppArea (
    AppAreaId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    Name VARCHAR(128) NOT NULL
);

CREATE TABLE auth.AppAreaCreationMode (
    AppAreaCreationModeId INT AUTO_INCREMENT PRIMARY KEY,
    AppAreaId INT NOT NULL REFERENCES auth.AppArea (AppAreaId) ON DELETE CASCADE,
    AreaCreationModeGuid UUID NOT NULL,
    Name VARCHAR(256) NOT NULL,
    CreationAppStoreId INT NOT NULL,
    AuthenticationAppStoreId INT NOT NULL,
    UserNameFormat VARCHAR(1024) NOT NULL,
    DefaultRoleId INT NOT NULL
);

CREATE TABLE dbo.RecordType (
    RecordTypeId INT AUTO_INCREMENT PRIMARY KEY,
    RecordType VARCHAR(64) NOT NULL,
    RecordTypeDesc VARCHAR(256) NULL,
    IsPeopleType INT NOT NULL
);

CREATE TABLE dbo.PersonTypeRole (
    PersonTypeRoleId INT AUTO_INCREMENT PRIMARY KEY,
    PersonTypeId INT NOT NULL REFERENCES dbo.RecordType (RecordTypeId) ON DELETE CASCADE,
    RoleName VARCHAR(256) NOT NULL
);

CREATE TABLE dbo.SiteMapRole (
    SiteMapRoleId INT AUTO_INCREMENT PRIMARY KEY,
    RoleName VARCHAR(256) NOT NULL,
    SortOrder INT NOT NULL
);
