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

CREATE TABLE auth.AppUser (
    AppUserId INT AUTO_INCREMENT PRIMARY KEY,
    ApplicationId INT NOT NULL REFERENCES auth.Application (ApplicationId) ON DELETE CASCADE,
    UserGuid UUID NOT NULL,
    UserName VARCHAR(256) NOT NULL,
    Email VARCHAR(256) NULL,
    Password VARCHAR(1024) NULL,
    IsLockedOut BOOLEAN NOT NULL DEFAULT 0,
    ChangePasswordAtNextLogon BOOLEAN NOT NULL DEFAULT 0,
    CreationAppStoreId INT NULL,
    AuthenticationAppStoreId INT NULL,
    FailedLoginAttempts INT NOT NULL DEFAULT 0,
    CreateDateTime DATETIME NOT NULL,
    LastLogin DATETIME NULL,
    LastLockout DATETIME NULL,
    LastPasswordChanged DATETIME NULL
);

CREATE TABLE auth.AppUserRole (
    AppUserId INT NOT NULL REFERENCES auth.AppUser (AppUserId) ON DELETE CASCADE,
    AppRoleId INT NOT NULL REFERENCES auth.AppRole (AppRoleId) ON DELETE CASCADE,
    PRIMARY KEY (AppUserId, AppRoleId)
);

CREATE TABLE auth.AppPasswordHistory (
    AppPasswordHistoryId INT AUTO_INCREMENT PRIMARY KEY,
    AppUserId INT NOT NULL REFERENCES auth.AppUser (AppUserId) ON DELETE CASCADE,
    Password VARCHAR(1024) NOT NULL,
    CreateDateTime DATETIME NOT NULL
);

CREATE TABLE auth.AppPasswordRecoveryRequest (
    AppPasswordRecoveryRequestId INT AUTO_INCREMENT PRIMARY KEY,
    AppUserId INT NOT NULL REFERENCES auth.AppUser (AppUserId) ON DELETE CASCADE,
    RequestToken UUID NOT NULL,
    ExpirationDateTime DATETIME NOT NULL
);

CREATE TABLE auth.AppSetting (
    AppSettingId INT AUTO_INCREMENT PRIMARY KEY,
    AreaName VARCHAR(64) NOT NULL,
    SectionName VARCHAR(64) NOT NULL,
    LabelName VARCHAR(64) NOT NULL,
    Setting VARCHAR(1024) NULL
);

INSERT INTO auth.AppSetting (AreaName, SectionName, LabelName, Setting) VALUES
    ('ENTERPRISE', 'AreaCreationMode', 'DefaultUserNameFormat', '{"Parts":["FirstName","LastName"],"Separator":"."}'),
    ('Pocket', 'PasswordGeneration', 'MinimumLength', '8'),
    ('UserAccount', 'UsernameExample', 'FirstName', 'Jane'),
    ('UserAccount', 'UsernameExample', 'MiddleName', 'Q'),
    ('UserAccount', 'UsernameExample', 'LastName', 'Public'),
    ('UserAccount', 'UsernameExample', 'Email', 'jane.public@campus.example'),
    ('UserAccount', 'UsernameExample', 'GovernmentId', '000000000'),
    ('UserAccount', 'UsernameExample', 'PeopleId', '000000001');

-- A store with its policy's name and guid; InUse is 1 where a creation mode or a user refers to it.
CREATE VIEW auth.vwAppStore AS
SELECT s.AppStoreId, s.ApplicationId, s.StoreGuid, s.Name, s.Mode, s.SessionTimeoutMinute,
       s.AppPasswordPolicyId, COALESCE(p.Name, '') AS AppPasswordPolicyName, p.PasswordPolicyGuid,
       s.ForgotPasswordOption, s.ForgotPasswordURL, s.TokenExpirationMinutes,
       CAST(EXISTS (SELECT 1 FROM auth.AppAreaCreationMode m WHERE s.AppStoreId IN (m.CreationAppStoreId, m.AuthenticationAppStoreId))
            OR EXISTS (SELECT 1 FROM auth.AppUser u WHERE s.AppStoreId IN (u.CreationAppStoreId, u.AuthenticationAppStoreId)) AS INT) AS InUse
FROM auth.AppStore s LEFT JOIN auth.AppPasswordPolicy p ON p.AppPasswordPolicyId = s.AppPasswordPolicyId;

-- A policy; IsUsed is 1 where a store uses it.
CREATE VIEW auth.vwAppPasswordPolicy AS
SELECT p.*, CAST(EXISTS (SELECT 1 FROM auth.AppStore s WHERE s.AppPasswordPolicyId = p.AppPasswordPolicyId) AS INT) AS IsUsed
FROM auth.AppPasswordPolicy p;

-- A creation mode with its area, stores, default role and the creation store's policy.
CREATE VIEW auth.vwAppAreaCreationMode AS
SELECT m.AppAreaCreationModeId, m.AppAreaId, a.ApplicationId, m.AreaCreationModeGuid, m.Name, m.UserNameFormat,
       m.CreationAppStoreId, c.Name AS CreationStoreName, c.StoreGuid AS CreationStoreGuid, c.SessionTimeoutMinute,
       c.AppPasswordPolicyId, p.Name AS AppPasswordPolicyName,
       m.AuthenticationAppStoreId, s.Name AS AuthenticationStoreName, s.StoreGuid AS AuthenticationStoreGuid,
       m.DefaultRoleId, r.Name AS DefaultRoleName, r.RoleGuid
FROM auth.AppAreaCreationMode m
JOIN auth.AppArea a ON a.AppAreaId = m.AppAreaId
JOIN auth.AppStore c ON c.AppStoreId = m.CreationAppStoreId
JOIN auth.AppStore s ON s.AppStoreId = m.AuthenticationAppStoreId
JOIN auth.AppRole r ON r.AppRoleId = m.DefaultRoleId
LEFT JOIN auth.AppPasswordPolicy p ON p.AppPasswordPolicyId = c.AppPasswordPolicyId;

-- A user with its stores' names, guids and modes.
CREATE VIEW auth.vwAppUser AS
SELECT u.AppUserId, u.ApplicationId, u.UserGuid, u.UserName, u.Email, u.Password, u.IsLockedOut,
       u.ChangePasswordAtNextLogon, u.CreationAppStoreId, COALESCE(c.Name, '') AS CreationAppStoreName,
       c.StoreGuid AS CreationStoreGuid, c.Mode, u.AuthenticationAppStoreId, a.StoreGuid AS AuthenticationStoreGuid,
       a.Mode AS AuthenticationMode, u.CreateDateTime, u.LastLogin, u.LastLockout, u.LastPasswordChanged
FROM auth.AppUser u
LEFT JOIN auth.AppStore c ON c.AppStoreId = u.CreationAppStoreId
LEFT JOIN auth.AppStore a ON a.AppStoreId = u.AuthenticationAppStoreId;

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

CREATE TABLE dbo.Person (
    PersonId INT AUTO_INCREMENT PRIMARY KEY,
    PeopleId VARCHAR(32) NOT NULL,
    PeopleCodeId VARCHAR(33) NOT NULL,
    Prefix VARCHAR(32) NULL,
    FirstName VARCHAR(128) NOT NULL,
    MiddleName VARCHAR(128) NULL,
    LastNamePrefix VARCHAR(32) NULL,
    LastName VARCHAR(128) NOT NULL,
    Suffix VARCHAR(32) NULL,
    Nickname VARCHAR(128) NULL,
    LegalName VARCHAR(256) NULL,
    DisplayName VARCHAR(256) NULL,
    Pronoun VARCHAR(32) NULL,
    GovernmentId VARCHAR(32) NULL
);

CREATE TABLE dbo.EmailAddress (
    EmailAddressId INT AUTO_INCREMENT PRIMARY KEY,
    PersonId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    Email VARCHAR(256) NOT NULL,
    IsPrimary BOOLEAN NOT NULL
);

CREATE TABLE dbo.PeopleType (
    PersonId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    PeopleType VARCHAR(64) NOT NULL
);

-- A person's user name; a name belongs to one person.
CREATE TABLE dbo.PersonUser (
    PersonId INT PRIMARY KEY REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    UserName VARCHAR(256) NOT NULL UNIQUE,
    UserStoreId INT NULL,
    NonQualifiedUserName VARCHAR(256) NULL
);

CREATE TABLE dbo.TemporaryUser (
    TemporaryUserId INT AUTO_INCREMENT PRIMARY KEY,
    UserName VARCHAR(256) NOT NULL UNIQUE,
    FirstName VARCHAR(128) NOT NULL,
    LastName VARCHAR(128) NOT NULL,
    Email VARCHAR(256) NULL
);

CREATE TABLE dbo.SectionAssistant (
    SectionId INT NOT NULL,
    AssistantId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE
);

CREATE TABLE dbo.Relative (
    RelativeId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    StudentId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    IsSharingAccess BOOLEAN NOT NULL
);

-- A change of a person's record-type roles; the role name comes from the mapping while it stands.
CREATE TABLE dbo.PersonTypeRoleChange (
    PersonTypeRoleChangeId INT AUTO_INCREMENT PRIMARY KEY,
    PersonId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    PersonTypeRoleId INT NOT NULL,
    IsCurrent BOOLEAN NOT NULL,
    WasDeleted BOOLEAN NOT NULL
);

CREATE TABLE dbo.RoleQueue (
    RoleQueueId INT AUTO_INCREMENT PRIMARY KEY,
    PersonId INT NOT NULL REFERENCES dbo.Person (PersonId) ON DELETE CASCADE,
    SectionName VARCHAR(128) NULL,
    Action VARCHAR(32) NULL,
    Status VARCHAR(32) NULL,
    RevisionById VARCHAR(32) NULL,
    RevisionDatetime DATETIME NULL
);

-- The institution's settings, which dbo.fnGetAbtSetting reads too.
CREATE TABLE dbo.InstitutionSetting (
    InstitutionSettingId INT AUTO_INCREMENT PRIMARY KEY,
    AreaName VARCHAR(64) NOT NULL,
    SectionName VARCHAR(64) NULL,
    LabelName VARCHAR(64) NOT NULL,
    Setting VARCHAR(1024) NULL,
    PersonId INT NULL,
    CreateDatetime DATETIME NOT NULL,
    RevisionDatetime DATETIME NOT NULL
);

INSERT INTO dbo.InstitutionSetting (AreaName, SectionName, LabelName, Setting, CreateDatetime, RevisionDatetime)
VALUES ('SYSADMIN', 'EMAIL_ADDRESS', 'REGULAR_EXPRESSION', '^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$', NOW(), NOW());

CREATE TABLE dbo.NameFormatCategory (
    NameFormatCategoryId INT PRIMARY KEY,
    Category VARCHAR(64) NOT NULL
);

INSERT INTO dbo.NameFormatCategory (NameFormatCategoryId, Category) VALUES (1, 'Formal'), (2, 'Informal'), (3, 'Legal');

CREATE TABLE dbo.SiteMapOption (
    SiteMapOptionId INT AUTO_INCREMENT PRIMARY KEY,
    LinkId VARCHAR(128) NULL,
    ExternalLink VARCHAR(512) NULL,
    IsCustom BOOLEAN NOT NULL,
    SortOrder INT NOT NULL
);

CREATE TABLE dbo.SiteMapOptionDetail (
    SiteMapOptionDetailId INT AUTO_INCREMENT PRIMARY KEY,
    SiteMapOptionId INT NOT NULL REFERENCES dbo.SiteMapOption (SiteMapOptionId) ON DELETE CASCADE,
    LinkId VARCHAR(128) NULL,
    ExternalLink VARCHAR(512) NULL,
    IsCustom BOOLEAN NOT NULL,
    NameFormatCategoryId INT NULL REFERENCES dbo.NameFormatCategory (NameFormatCategoryId),
    SortOrder INT NOT NULL
);

CREATE TABLE dbo.SiteMapOptionRole (
    SiteMapOptionRoleId INT AUTO_INCREMENT PRIMARY KEY,
    SiteMapOptionId INT NOT NULL REFERENCES dbo.SiteMapOption (SiteMapOptionId) ON DELETE CASCADE,
    SiteMapRoleId INT NOT NULL REFERENCES dbo.SiteMapRole (SiteMapRoleId) ON DELETE CASCADE,
    IsVisible BOOLEAN NOT NULL
);

CREATE TABLE dbo.SiteMapOptionDetailRole (
    SiteMapOptionDetailRoleId INT AUTO_INCREMENT PRIMARY KEY,
    SiteMapOptionDetailId INT NOT NULL REFERENCES dbo.SiteMapOptionDetail (SiteMapOptionDetailId) ON DELETE CASCADE,
    SiteMapRoleId INT NOT NULL REFERENCES dbo.SiteMapRole (SiteMapRoleId) ON DELETE CASCADE,
    IsVisible BOOLEAN NOT NULL
);

-- How user accounts are provisioned for an area; RoleId is an auth.AppRole, NULL for none.
CREATE TABLE dbo.UserAccountProvision (
    UserAccountProvisionId INT AUTO_INCREMENT PRIMARY KEY,
    Area TINYINT UNSIGNED NOT NULL,
    UserStoreNameAuth VARCHAR(256) NULL,
    UserStoreNameCreation VARCHAR(256) NULL,
    AccountFormatJson VARCHAR(1024) NULL,
    AccountFormatJsonDefault VARCHAR(1024) NULL,
    RoleId INT NULL,
    RevisionPersonId INT NULL,
    RevisionDatetime DATETIME NULL
);

-- A provision with the name of its role.
CREATE VIEW dbo.vwUserAccountProvision AS
SELECT p.UserAccountProvisionId, p.Area, p.UserStoreNameAuth, p.UserStoreNameCreation, p.AccountFormatJson,
       p.AccountFormatJsonDefault, p.RoleId, r.Name AS RoleName
FROM dbo.UserAccountProvision p LEFT JOIN auth.AppRole r ON r.AppRoleId = p.RoleId;
