-- Routines of the auth database. Each parameter is named as the code adds it; columns are
-- qualified so that a parameter never hides a column of the same name.
-- A Guid parameter is CHAR(36): MySqlConnector does not know UUID as a parameter type.
DELIMITER //

CREATE PROCEDURE auth.spInsApplication(OUT ApplicationId INT, IN ApplicationGuid CHAR(36), IN Name VARCHAR(256), IN Description VARCHAR(256))
BEGIN
    INSERT INTO auth.Application (ApplicationGuid, Name, LoweredName, Description)
    VALUES (ApplicationGuid, Name, LOWER(Name), Description);
    SET ApplicationId = LAST_INSERT_ID();
END //

CREATE PROCEDURE auth.spDelApplicationById(IN ApplicationId INT)
BEGIN
    DELETE FROM auth.Application WHERE auth.Application.ApplicationId = ApplicationId;
END //

CREATE PROCEDURE auth.spGetApplicationById(IN ApplicationId INT)
BEGIN
    SELECT a.ApplicationId, a.ApplicationGuid, a.Name, a.LoweredName, a.Description
    FROM auth.Application a WHERE a.ApplicationId = ApplicationId;
END //

CREATE PROCEDURE auth.spGetApplications(IN Name VARCHAR(256))
BEGIN
    SELECT a.ApplicationId, a.ApplicationGuid, a.Name, a.LoweredName, a.Description
    FROM auth.Application a WHERE Name IS NULL OR a.LoweredName = LOWER(Name)
    ORDER BY a.Name;
END //

CREATE PROCEDURE auth.spUpdApplicationById(IN ApplicationId INT, IN Name VARCHAR(256), IN Description VARCHAR(256))
BEGIN
    UPDATE auth.Application a SET a.Name = Name, a.LoweredName = LOWER(Name), a.Description = Description
    WHERE a.ApplicationId = ApplicationId;
END //

CREATE PROCEDURE auth.spGetIdentityApplicationConfigByApplication(IN ApplicationId INT)
BEGIN
    SELECT c.IdentityApplicationConfigId, c.IdentityApplicationId, c.AuthenticationMode, c.Timeout,
           c.PasswordMinLength, c.PasswordUpperCaseRequired, c.PasswordLowerCaseRequired,
           c.PasswordDigitsRequired, c.PasswordSymbolsRequired, c.ADServer, c.ADContainer, c.ADUser,
           c.ADPassword, c.ADFSMetadataAddress, c.ADFSWtRealm
    FROM auth.IdentityApplicationConfig c WHERE c.IdentityApplicationId = ApplicationId;
END //

CREATE PROCEDURE auth.spGetAppCatalog()
BEGIN
    SELECT c.AppCatalogId, c.ApplicationId, c.Name FROM auth.AppCatalog c ORDER BY c.AppCatalogId;
END //

CREATE PROCEDURE auth.spUpdAppCatalogById(IN AppCatalogId INT, IN ApplicationId INT)
BEGIN
    UPDATE auth.AppCatalog c SET c.ApplicationId = ApplicationId WHERE c.AppCatalogId = AppCatalogId;
END //

CREATE PROCEDURE auth.spInsRoleByApplicationId(IN ApplicationId INT, IN Name VARCHAR(256))
BEGIN
    INSERT INTO auth.AppRole (ApplicationId, RoleGuid, Name) VALUES (ApplicationId, UUID(), Name);
END //

CREATE PROCEDURE auth.spUpdRoleById(IN AppRoleId INT, IN Name VARCHAR(256))
BEGIN
    UPDATE auth.AppRole r SET r.Name = Name WHERE r.AppRoleId = AppRoleId;
END //

CREATE PROCEDURE auth.spDelRoleById(IN AppRoleId INT)
BEGIN
    DELETE FROM auth.AppRole WHERE auth.AppRole.AppRoleId = AppRoleId;
END //

CREATE PROCEDURE auth.spGetRoleById(IN AppRoleId INT)
BEGIN
    SELECT r.AppRoleId, r.ApplicationId, r.Name, r.RoleGuid FROM auth.AppRole r WHERE r.AppRoleId = AppRoleId;
END //

CREATE PROCEDURE auth.spGetRoleByName(IN Name VARCHAR(256))
BEGIN
    SELECT r.AppRoleId, r.ApplicationId, r.Name, r.RoleGuid FROM auth.AppRole r WHERE r.Name = Name ORDER BY r.AppRoleId;
END //

CREATE PROCEDURE auth.spGetRoles()
BEGIN
    SELECT r.AppRoleId, r.ApplicationId, r.Name, r.RoleGuid FROM auth.AppRole r ORDER BY r.ApplicationId, r.Name;
END //

CREATE PROCEDURE auth.spGetAppRoleByGuid(IN RoleGuid CHAR(36))
BEGIN
    SELECT r.AppRoleId, r.ApplicationId, r.Name, r.RoleGuid FROM auth.AppRole r WHERE r.RoleGuid = RoleGuid;
END //

CREATE FUNCTION auth.fnIsRoleAssignedToCreationModes(AppRoleId INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM auth.AppAreaCreationMode m WHERE m.DefaultRoleId = AppRoleId);
END //

CREATE PROCEDURE auth.spInsClaimByApplicationId(IN ApplicationId INT, IN Name VARCHAR(256))
BEGIN
    INSERT INTO auth.AppClaim (ApplicationId, Name) VALUES (ApplicationId, Name);
END //

-- The default claims every application gets; those it has already are left as they are.
CREATE PROCEDURE auth.spInsDefaultAppClaimByApplication(IN ApplicationId INT)
BEGIN
    INSERT INTO auth.AppClaim (ApplicationId, Name)
    SELECT ApplicationId, d.Name
    FROM (SELECT 'Users.View' AS Name UNION ALL SELECT 'Users.Edit' UNION ALL SELECT 'Roles.View'
          UNION ALL SELECT 'Roles.Edit' UNION ALL SELECT 'Settings.Edit') d
    WHERE NOT EXISTS (SELECT 1 FROM auth.AppClaim c WHERE c.ApplicationId = ApplicationId AND c.Name = d.Name);
END //

CREATE PROCEDURE auth.spDelClaimById(IN AppClaimId INT)
BEGIN
    DELETE FROM auth.AppClaim WHERE auth.AppClaim.AppClaimId = AppClaimId;
END //

CREATE PROCEDURE auth.spGetClaimById(IN AppClaimId INT)
BEGIN
    SELECT c.AppClaimId, c.ApplicationId, c.Name FROM auth.AppClaim c WHERE c.AppClaimId = AppClaimId;
END //

CREATE PROCEDURE auth.spGetClaims(IN Name VARCHAR(256), IN ApplicationId INT)
BEGIN
    SELECT c.AppClaimId, c.ApplicationId, c.Name FROM auth.AppClaim c
    WHERE c.ApplicationId = ApplicationId AND (Name IS NULL OR c.Name = Name) ORDER BY c.Name;
END //

CREATE PROCEDURE auth.spUpdClaimById(IN AppClaimId INT, IN Name VARCHAR(256))
BEGIN
    UPDATE auth.AppClaim c SET c.Name = Name WHERE c.AppClaimId = AppClaimId;
END //

CREATE PROCEDURE auth.spInsRoleClaim(IN AppRoleId INT, IN AppClaimId INT)
BEGIN
    INSERT INTO auth.AppRoleClaim (AppRoleId, AppClaimId) VALUES (AppRoleId, AppClaimId);
END //

CREATE PROCEDURE auth.spDelRoleClaimByRoleId(IN AppRoleId INT)
BEGIN
    DELETE FROM auth.AppRoleClaim WHERE auth.AppRoleClaim.AppRoleId = AppRoleId;
END //

CREATE PROCEDURE auth.spGetClaimsByRoleId(IN AppRoleId INT)
BEGIN
    SELECT c.AppClaimId, c.ApplicationId, c.Name
    FROM auth.AppRoleClaim rc JOIN auth.AppClaim c ON c.AppClaimId = rc.AppClaimId
    WHERE rc.AppRoleId = AppRoleId ORDER BY c.Name;
END //

-- A claim's group is the part of its name before the first '.'; a NULL group takes every claim.
CREATE PROCEDURE auth.spGetClaimsByRoleAndGroup(IN ApplicationId INT, IN Name VARCHAR(256), IN `Group` VARCHAR(256))
BEGIN
    SELECT c.AppClaimId, c.Name, rc.AppRoleClaimId
    FROM auth.AppClaim c
    LEFT JOIN auth.AppRole r ON r.ApplicationId = c.ApplicationId AND r.Name = Name
    LEFT JOIN auth.AppRoleClaim rc ON rc.AppClaimId = c.AppClaimId AND rc.AppRoleId = r.AppRoleId
    WHERE c.ApplicationId = ApplicationId AND (`Group` IS NULL OR SUBSTRING_INDEX(c.Name, '.', 1) = `Group`)
    ORDER BY c.Name;
END //

CREATE PROCEDURE auth.spInsDefaultAppAreaByApplication(IN ApplicationId INT)
BEGIN
    INSERT INTO auth.AppArea (ApplicationId, Name)
    SELECT ApplicationId, 'UserAccount' FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM auth.AppArea a WHERE a.ApplicationId = ApplicationId AND a.Name = 'UserAccount');
END //

CREATE PROCEDURE auth.spGetAppAreaByApplication(IN ApplicationId INT)
BEGIN
    SELECT a.AppAreaId, a.Name FROM auth.AppArea a WHERE a.ApplicationId = ApplicationId ORDER BY a.Name;
END //

CREATE PROCEDURE auth.spInsDefaultAppStoreByApplication(IN ApplicationId INT)
BEGIN
    INSERT INTO auth.AppStore (ApplicationId, StoreGuid, Name, Mode, SessionTimeoutMinute)
    SELECT ApplicationId, UUID(), 'Local', 0, 20 FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM auth.AppStore s WHERE s.ApplicationId = ApplicationId AND s.Name = 'Local');
END //

CREATE PROCEDURE auth.spInsAppStore(OUT AppStoreId INT, IN ApplicationId INT, IN AppPasswordPolicyId INT, IN Name VARCHAR(256),
    IN Mode INT, IN SessionTimeoutMinute TINYINT UNSIGNED, IN ForgotPasswordOption TINYINT UNSIGNED,
    IN ForgotPasswordURL VARCHAR(512), IN TokenExpirationMinutes TINYINT UNSIGNED)
BEGIN
    INSERT INTO auth.AppStore (ApplicationId, StoreGuid, AppPasswordPolicyId, Name, Mode, SessionTimeoutMinute,
                               ForgotPasswordOption, ForgotPasswordURL, TokenExpirationMinutes)
    VALUES (ApplicationId, UUID(), AppPasswordPolicyId, Name, Mode, SessionTimeoutMinute,
            ForgotPasswordOption, ForgotPasswordURL, TokenExpirationMinutes);
    SET AppStoreId = LAST_INSERT_ID();
END //

CREATE PROCEDURE auth.spUpdAppStore(IN AppStoreId INT, IN AppPasswordPolicyId INT, IN SessionTimeoutMinute TINYINT UNSIGNED,
    IN ForgotPasswordOption TINYINT UNSIGNED, IN ForgotPasswordURL VARCHAR(512), IN TokenExpirationMinutes TINYINT UNSIGNED,
    OUT ReturnStatus INT)
BEGIN
    SET ReturnStatus = (SELECT COUNT(*) FROM auth.AppStore s WHERE s.AppStoreId = AppStoreId);
    UPDATE auth.AppStore s SET s.AppPasswordPolicyId = AppPasswordPolicyId, s.SessionTimeoutMinute = SessionTimeoutMinute,
        s.ForgotPasswordOption = ForgotPasswordOption, s.ForgotPasswordURL = ForgotPasswordURL,
        s.TokenExpirationMinutes = TokenExpirationMinutes
    WHERE s.AppStoreId = AppStoreId;
END //

CREATE PROCEDURE auth.spDelAppStore(IN AppStoreId INT)
BEGIN
    DELETE FROM auth.AppStore WHERE auth.AppStore.AppStoreId = AppStoreId;
END //

CREATE PROCEDURE auth.spGetAppStore(IN ApplicationId INT)
BEGIN
    SELECT * FROM auth.vwAppStore s WHERE s.ApplicationId = ApplicationId ORDER BY s.Name;
END //

CREATE PROCEDURE auth.spGetAppStoreById(IN AppStoreId INT)
BEGIN
    SELECT * FROM auth.vwAppStore s WHERE s.AppStoreId = AppStoreId;
END //

CREATE PROCEDURE auth.spGetAppStoreByGuid(IN StoreGuid CHAR(36))
BEGIN
    SELECT * FROM auth.vwAppStore s WHERE s.StoreGuid = StoreGuid;
END //

CREATE PROCEDURE auth.spGetAppStoreByName(IN Name VARCHAR(256), IN ApplicationId INT)
BEGIN
    SELECT * FROM auth.vwAppStore s WHERE s.ApplicationId = ApplicationId AND s.Name = Name;
END //

CREATE PROCEDURE auth.spInsAppPasswordPolicy(IN ApplicationId INT, OUT AppPasswordPolicyId INT, IN Name VARCHAR(256),
    IN StoreMode TINYINT UNSIGNED, IN CanChangePassword BOOLEAN, IN ChangePasswordUrl VARCHAR(512),
    IN MinimumLength TINYINT UNSIGNED, IN NumbersRequired BOOLEAN, IN LowerCaseRequired BOOLEAN,
    IN UpperCaseRequired BOOLEAN, IN SpecialCharacterRequired BOOLEAN, IN PasswordExpiration BOOLEAN,
    IN ExpirationDays SMALLINT, IN CompareAgainstPreviousPwd BOOLEAN, IN PreviousPwdNumber TINYINT UNSIGNED,
    IN EnforceLockout BOOLEAN, IN MaximumLoginAttempts TINYINT UNSIGNED, IN LockoutMinutes SMALLINT)
BEGIN
    INSERT INTO auth.AppPasswordPolicy (ApplicationId, PasswordPolicyGuid, Name, StoreMode, CanChangePassword,
        ChangePasswordUrl, MinimumLength, NumbersRequired, LowerCaseRequired, UpperCaseRequired,
        SpecialCharacterRequired, PasswordExpiration, ExpirationDays, CompareAgainstPreviousPwd, PreviousPwdNumber,
        EnforceLockout, MaximumLoginAttempts, LockoutMinutes)
    VALUES (ApplicationId, UUID(), Name, StoreMode, CanChangePassword, ChangePasswordUrl, MinimumLength,
        NumbersRequired, LowerCaseRequired, UpperCaseRequired, SpecialCharacterRequired, PasswordExpiration,
        ExpirationDays, CompareAgainstPreviousPwd, PreviousPwdNumber, EnforceLockout, MaximumLoginAttempts,
        LockoutMinutes);
    SET AppPasswordPolicyId = LAST_INSERT_ID();
END //

CREATE PROCEDURE auth.spUpdAppPasswordPolicy(IN AppPasswordPolicyId INT, IN Name VARCHAR(256),
    IN StoreMode TINYINT UNSIGNED, IN CanChangePassword BOOLEAN, IN ChangePasswordUrl VARCHAR(512),
    IN MinimumLength TINYINT UNSIGNED, IN NumbersRequired BOOLEAN, IN LowerCaseRequired BOOLEAN,
    IN UpperCaseRequired BOOLEAN, IN SpecialCharacterRequired BOOLEAN, IN PasswordExpiration BOOLEAN,
    IN ExpirationDays SMALLINT, IN CompareAgainstPreviousPwd BOOLEAN, IN PreviousPwdNumber TINYINT UNSIGNED,
    IN EnforceLockout BOOLEAN, IN MaximumLoginAttempts TINYINT UNSIGNED, IN LockoutMinutes SMALLINT)
BEGIN
    UPDATE auth.AppPasswordPolicy p SET p.Name = Name, p.StoreMode = StoreMode, p.CanChangePassword = CanChangePassword,
        p.ChangePasswordUrl = ChangePasswordUrl, p.MinimumLength = MinimumLength, p.NumbersRequired = NumbersRequired,
        p.LowerCaseRequired = LowerCaseRequired, p.UpperCaseRequired = UpperCaseRequired,
        p.SpecialCharacterRequired = SpecialCharacterRequired, p.PasswordExpiration = PasswordExpiration,
        p.ExpirationDays = ExpirationDays, p.CompareAgainstPreviousPwd = CompareAgainstPreviousPwd,
        p.PreviousPwdNumber = PreviousPwdNumber, p.EnforceLockout = EnforceLockout,
        p.MaximumLoginAttempts = MaximumLoginAttempts, p.LockoutMinutes = LockoutMinutes
    WHERE p.AppPasswordPolicyId = AppPasswordPolicyId;
END //

-- Stores that used the policy are left without one.
CREATE PROCEDURE auth.spDelAppPasswordPolicy(IN AppPasswordPolicyId INT)
BEGIN
    UPDATE auth.AppStore s SET s.AppPasswordPolicyId = NULL WHERE s.AppPasswordPolicyId = AppPasswordPolicyId;
    DELETE FROM auth.AppPasswordPolicy WHERE auth.AppPasswordPolicy.AppPasswordPolicyId = AppPasswordPolicyId;
END //

CREATE PROCEDURE auth.spGetAppPasswordPolicyByApplicationId(IN ApplicationId INT)
BEGIN
    SELECT * FROM auth.vwAppPasswordPolicy p WHERE p.ApplicationId = ApplicationId ORDER BY p.Name;
END //

CREATE PROCEDURE auth.spGetAppPasswordPolicyById(IN AppPasswordPolicyId INT)
BEGIN
    SELECT * FROM auth.vwAppPasswordPolicy p WHERE p.AppPasswordPolicyId = AppPasswordPolicyId;
END //

CREATE PROCEDURE auth.spGetPasswordPolicyByGuid(IN PasswordPolicyGuid CHAR(36))
BEGIN
    SELECT * FROM auth.vwAppPasswordPolicy p WHERE p.PasswordPolicyGuid = PasswordPolicyGuid;
END //

CREATE PROCEDURE auth.spInsAppAreaCreationMode(OUT AppAreaCreationModeId INT, IN AppAreaId INT, IN Name VARCHAR(256),
    IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, IN UserNameFormat VARCHAR(1024), IN DefaultRoleId INT)
BEGIN
    INSERT INTO auth.AppAreaCreationMode (AppAreaId, AreaCreationModeGuid, Name, CreationAppStoreId,
                                          AuthenticationAppStoreId, UserNameFormat, DefaultRoleId)
    VALUES (AppAreaId, UUID(), Name, CreationAppStoreId, AuthenticationAppStoreId, UserNameFormat, DefaultRoleId);
    SET AppAreaCreationModeId = LAST_INSERT_ID();
END //

-- One creation mode for each of the application's areas that has none, on its seeded 'Local' store, with the
-- SSV role and the enterprise's default user name format.
CREATE PROCEDURE auth.spInsDefaultAppAreaCreationModeByApplication(IN ApplicationId INT, OUT ReturnStatus INT)
BEGIN
    INSERT INTO auth.AppAreaCreationMode (AppAreaId, AreaCreationModeGuid, Name, CreationAppStoreId,
                                          AuthenticationAppStoreId, UserNameFormat, DefaultRoleId)
    SELECT a.AppAreaId, UUID(), a.Name, s.AppStoreId, s.AppStoreId,
           auth.fnGetAppSetting('ENTERPRISE', 'AreaCreationMode', 'DefaultUserNameFormat'), r.AppRoleId
    FROM auth.AppArea a
    JOIN auth.AppStore s ON s.AppStoreId = (SELECT MIN(s2.AppStoreId) FROM auth.AppStore s2 WHERE s2.ApplicationId = a.ApplicationId AND s2.Name = 'Local')
    JOIN auth.AppRole r ON r.AppRoleId = (SELECT MIN(r2.AppRoleId) FROM auth.AppRole r2 WHERE r2.ApplicationId = a.ApplicationId AND r2.Name = 'SSV')
    WHERE a.ApplicationId = ApplicationId
      AND NOT EXISTS (SELECT 1 FROM auth.AppAreaCreationMode m WHERE m.AppAreaId = a.AppAreaId);
    SET ReturnStatus = ROW_COUNT();
END //

CREATE PROCEDURE auth.spUpdAppAreaCreationMode(IN AppAreaCreationModeId INT, IN Name VARCHAR(256),
    IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, IN UserNameFormat VARCHAR(1024), IN DefaultRoleId INT,
    OUT ReturnStatus INT)
BEGIN
    SET ReturnStatus = (SELECT COUNT(*) FROM auth.AppAreaCreationMode m WHERE m.AppAreaCreationModeId = AppAreaCreationModeId);
    UPDATE auth.AppAreaCreationMode m SET m.Name = Name, m.CreationAppStoreId = CreationAppStoreId,
        m.AuthenticationAppStoreId = AuthenticationAppStoreId, m.UserNameFormat = UserNameFormat,
        m.DefaultRoleId = DefaultRoleId
    WHERE m.AppAreaCreationModeId = AppAreaCreationModeId;
END //

CREATE PROCEDURE auth.spDelAppAreaCreationMode(IN AppAreaCreationModeId INT, OUT ReturnStatus INT)
BEGIN
    DELETE FROM auth.AppAreaCreationMode WHERE auth.AppAreaCreationMode.AppAreaCreationModeId = AppAreaCreationModeId;
    SET ReturnStatus = ROW_COUNT();
END //

CREATE PROCEDURE auth.spGetAppAreaCreationModeByArea(IN AppAreaId INT)
BEGIN
    SELECT m.AppAreaCreationModeId, m.AppAreaId, m.AreaCreationModeGuid, m.Name, m.UserNameFormat,
           m.CreationAppStoreId, m.CreationStoreName, m.AuthenticationAppStoreId, m.AuthenticationStoreName,
           m.DefaultRoleId, m.DefaultRoleName
    FROM auth.vwAppAreaCreationMode m WHERE m.AppAreaId = AppAreaId ORDER BY m.AppAreaCreationModeId;
END //

CREATE PROCEDURE auth.spGetAppAreaCreationModeByGuid(IN AreaCreationModeGuid CHAR(36))
BEGIN
    SELECT m.AppAreaCreationModeId, m.AppAreaId, m.AreaCreationModeGuid, m.Name, m.UserNameFormat,
           m.CreationAppStoreId, m.CreationStoreName, m.AuthenticationAppStoreId, m.AuthenticationStoreName,
           m.DefaultRoleId, m.DefaultRoleName
    FROM auth.vwAppAreaCreationMode m WHERE m.AreaCreationModeGuid = AreaCreationModeGuid;
END //

CREATE PROCEDURE auth.spGetAppAreaCreationModeById(IN AppAreaCreationModeId INT)
BEGIN
    SELECT m.AppAreaId, m.AreaCreationModeGuid, m.Name, m.UserNameFormat, m.CreationAppStoreId, m.CreationStoreName,
           m.CreationStoreGuid, m.SessionTimeoutMinute, m.AppPasswordPolicyId, m.AppPasswordPolicyName,
           m.AuthenticationAppStoreId, m.AuthenticationStoreName, m.AuthenticationStoreGuid,
           m.DefaultRoleId, m.DefaultRoleName, m.RoleGuid
    FROM auth.vwAppAreaCreationMode m WHERE m.AppAreaCreationModeId = AppAreaCreationModeId;
END //

CREATE FUNCTION auth.fnGetAppSetting(Area_Name VARCHAR(64), Section_Name VARCHAR(64), Label_Name VARCHAR(64))
RETURNS VARCHAR(1024) READS SQL DATA
BEGIN
    RETURN (SELECT s.Setting FROM auth.AppSetting s
            WHERE s.AreaName = Area_Name AND s.SectionName = Section_Name AND s.LabelName = Label_Name LIMIT 1);
END //

CREATE PROCEDURE auth.spGetAppSetting(IN AreaName VARCHAR(64), IN SectionName VARCHAR(64))
BEGIN
    SELECT s.LabelName, s.Setting FROM auth.AppSetting s WHERE s.AreaName = AreaName AND s.SectionName = SectionName;
END //

CREATE PROCEDURE auth.spUpdAppSettingUsernameExample(IN FirstName VARCHAR(1024), IN MiddleName VARCHAR(1024),
    IN LastName VARCHAR(1024), IN Email VARCHAR(1024), IN GovernmentId VARCHAR(1024), IN PeopleId VARCHAR(1024))
BEGIN
    UPDATE auth.AppSetting s
    SET s.Setting = COALESCE(CASE s.LabelName WHEN 'FirstName' THEN FirstName WHEN 'MiddleName' THEN MiddleName
                                     WHEN 'LastName' THEN LastName WHEN 'Email' THEN Email
                                     WHEN 'GovernmentId' THEN GovernmentId WHEN 'PeopleId' THEN PeopleId END, '')
    WHERE s.AreaName = 'UserAccount' AND s.SectionName = 'UsernameExample';
END //

CREATE PROCEDURE auth.spInsUserByApplicationId(IN ApplicationId INT, IN UserName VARCHAR(256), IN Email VARCHAR(256),
    IN Password VARCHAR(1024), IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, IN ChangePasswordAtNextLogon BOOLEAN)
BEGIN
    INSERT INTO auth.AppUser (ApplicationId, UserGuid, UserName, Email, Password, ChangePasswordAtNextLogon,
                              CreationAppStoreId, AuthenticationAppStoreId, CreateDateTime, LastPasswordChanged)
    VALUES (ApplicationId, UUID(), UserName, Email, Password, ChangePasswordAtNextLogon,
            CreationAppStoreId, AuthenticationAppStoreId, NOW(), NOW());
END //

CREATE PROCEDURE auth.spDelUserById(IN AppUserId INT)
BEGIN
    DELETE FROM auth.AppUser WHERE auth.AppUser.AppUserId = AppUserId;
END //

CREATE PROCEDURE auth.spGetUserById(IN AppUserId INT)
BEGIN
    SELECT * FROM auth.vwAppUser u WHERE u.AppUserId = AppUserId;
END //

CREATE PROCEDURE auth.spGetUserByGuid(IN UserGuid CHAR(36))
BEGIN
    SELECT * FROM auth.vwAppUser u WHERE u.UserGuid = UserGuid;
END //

CREATE PROCEDURE auth.spGetUserByName(IN UserName VARCHAR(256))
BEGIN
    SELECT * FROM auth.vwAppUser u WHERE u.UserName = UserName ORDER BY u.AppUserId;
END //

CREATE PROCEDURE auth.spGetUserByEmail(IN Email VARCHAR(256))
BEGIN
    SELECT * FROM auth.vwAppUser u WHERE u.Email = Email ORDER BY u.AppUserId;
END //

CREATE PROCEDURE auth.spGetUserNameByApplication(IN UserName VARCHAR(256), IN ApplicationId INT)
BEGIN
    SELECT * FROM auth.vwAppUser u WHERE u.ApplicationId = ApplicationId AND u.UserName = UserName;
END //

-- Each filter that is NULL is not applied.
CREATE PROCEDURE auth.spGetUsers(IN ApplicationId INT, IN AuthenticationStoreGuid CHAR(36), IN CreationStoreGuid CHAR(36),
    IN UserName VARCHAR(256), IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, IN IsLockedOut BOOLEAN,
    IN AppRoleId INT, IN RoleGuid CHAR(36))
BEGIN
    SELECT u.* FROM auth.vwAppUser u
    WHERE u.ApplicationId = ApplicationId
      AND (AuthenticationStoreGuid IS NULL OR u.AuthenticationStoreGuid = AuthenticationStoreGuid)
      AND (CreationStoreGuid IS NULL OR u.CreationStoreGuid = CreationStoreGuid)
      AND (UserName IS NULL OR u.UserName = UserName)
      AND (CreationAppStoreId IS NULL OR u.CreationAppStoreId = CreationAppStoreId)
      AND (AuthenticationAppStoreId IS NULL OR u.AuthenticationAppStoreId = AuthenticationAppStoreId)
      AND (IsLockedOut IS NULL OR u.IsLockedOut = IsLockedOut)
      AND (AppRoleId IS NULL OR EXISTS (SELECT 1 FROM auth.AppUserRole ur WHERE ur.AppUserId = u.AppUserId AND ur.AppRoleId = AppRoleId))
      AND (RoleGuid IS NULL OR EXISTS (SELECT 1 FROM auth.AppUserRole ur JOIN auth.AppRole r ON r.AppRoleId = ur.AppRoleId
                                       WHERE ur.AppUserId = u.AppUserId AND r.RoleGuid = RoleGuid))
    ORDER BY u.UserName;
END //

CREATE PROCEDURE auth.spUpdUserById(IN AppUserId INT, IN Email VARCHAR(256), IN IsLockedOut BOOLEAN,
    IN ChangePasswordAtNextLogon BOOLEAN, IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, OUT ReturnStatus INT)
BEGIN
    SET ReturnStatus = (SELECT COUNT(*) FROM auth.AppUser u WHERE u.AppUserId = AppUserId);
    UPDATE auth.AppUser u SET u.Email = Email, u.IsLockedOut = IsLockedOut, u.ChangePasswordAtNextLogon = ChangePasswordAtNextLogon,
        u.CreationAppStoreId = CreationAppStoreId, u.AuthenticationAppStoreId = AuthenticationAppStoreId
    WHERE u.AppUserId = AppUserId;
END //

-- ReturnStatus is 0 when the user's guid, or a store guid that is not all zeros, matches nothing
-- in the user's application; an all-zero store guid leaves the user without that store.
CREATE PROCEDURE auth.spUpdAppUserByGuid(IN UserGuid CHAR(36), IN Email VARCHAR(256), IN IsLockedOut BOOLEAN,
    IN ChangePasswordAtNextLogon BOOLEAN, IN CreationStoreGuid CHAR(36), IN AuthenticationStoreGuid CHAR(36), OUT ReturnStatus INT)
BEGIN
    DECLARE userId, applicationId, creationId, authenticationId INT;
    SELECT u.AppUserId, u.ApplicationId INTO userId, applicationId FROM auth.AppUser u WHERE u.UserGuid = UserGuid;
    SELECT s.AppStoreId INTO creationId FROM auth.AppStore s WHERE s.ApplicationId = applicationId AND s.StoreGuid = CreationStoreGuid;
    SELECT s.AppStoreId INTO authenticationId FROM auth.AppStore s WHERE s.ApplicationId = applicationId AND s.StoreGuid = AuthenticationStoreGuid;
    IF userId IS NULL
       OR (creationId IS NULL AND CreationStoreGuid <> '00000000-0000-0000-0000-000000000000')
       OR (authenticationId IS NULL AND AuthenticationStoreGuid <> '00000000-0000-0000-0000-000000000000') THEN
        SET ReturnStatus = 0;
    ELSE
        UPDATE auth.AppUser u SET u.Email = Email, u.IsLockedOut = IsLockedOut, u.ChangePasswordAtNextLogon = ChangePasswordAtNextLogon,
            u.CreationAppStoreId = creationId, u.AuthenticationAppStoreId = authenticationId
        WHERE u.AppUserId = userId;
        SET ReturnStatus = 1;
    END IF;
END //

-- A NULL store id leaves the user's store as it is.
CREATE PROCEDURE auth.spUpdAppUser(IN AppUserId INT, IN IsLockedOut BOOLEAN, IN ChangePasswordAtNextLogon BOOLEAN,
    IN CreationAppStoreId INT, IN AuthenticationAppStoreId INT, OUT ReturnStatus INT)
BEGIN
    SET ReturnStatus = (SELECT COUNT(*) FROM auth.AppUser u WHERE u.AppUserId = AppUserId);
    UPDATE auth.AppUser u SET u.IsLockedOut = IsLockedOut, u.ChangePasswordAtNextLogon = ChangePasswordAtNextLogon,
        u.CreationAppStoreId = COALESCE(CreationAppStoreId, u.CreationAppStoreId),
        u.AuthenticationAppStoreId = COALESCE(AuthenticationAppStoreId, u.AuthenticationAppStoreId)
    WHERE u.AppUserId = AppUserId;
END //

-- ReturnStatus is 0, and nothing changes, when another user of the application has the name.
CREATE PROCEDURE auth.spUpdUserNameById(IN AppUserId INT, IN UserName VARCHAR(256), OUT ReturnStatus INT)
BEGIN
    IF EXISTS (SELECT 1 FROM auth.AppUser u JOIN auth.AppUser o ON o.ApplicationId = u.ApplicationId
               WHERE u.AppUserId = AppUserId AND o.AppUserId <> u.AppUserId AND o.UserName = UserName) THEN
        SET ReturnStatus = 0;
    ELSE
        UPDATE auth.AppUser u SET u.UserName = UserName WHERE u.AppUserId = AppUserId;
        SET ReturnStatus = (SELECT COUNT(*) FROM auth.AppUser u WHERE u.AppUserId = AppUserId);
    END IF;
END //

CREATE PROCEDURE auth.spUpdAppUserPassword(IN AppUserId INT, IN Password VARCHAR(1024))
BEGIN
    UPDATE auth.AppUser u
    SET u.LastPasswordChanged = IF(u.Password <=> Password, u.LastPasswordChanged, NOW()), u.Password = Password
    WHERE u.AppUserId = AppUserId;
END //

-- A failed attempt counts toward the creation store policy's MaximumLoginAttempts where it
-- enforces lockout; at that count the user is locked out. The count is set last: MariaDB applies the
-- SET list left to right, so the checks before it see the count before this attempt.
CREATE PROCEDURE auth.spUpdUserLoginAttempt(IN AppUserId INT)
BEGIN
    UPDATE auth.AppUser u
    LEFT JOIN auth.AppStore s ON s.AppStoreId = u.CreationAppStoreId
    LEFT JOIN auth.AppPasswordPolicy p ON p.AppPasswordPolicyId = s.AppPasswordPolicyId
    SET u.LastLockout = IF(p.EnforceLockout AND u.FailedLoginAttempts + 1 >= p.MaximumLoginAttempts, NOW(), u.LastLockout),
        u.IsLockedOut = u.IsLockedOut OR COALESCE(p.EnforceLockout AND u.FailedLoginAttempts + 1 >= p.MaximumLoginAttempts, 0),
        u.FailedLoginAttempts = u.FailedLoginAttempts + 1
    WHERE u.AppUserId = AppUserId;
END //

CREATE PROCEDURE auth.spUpdUserSuccessfulLogin(IN AppUserId INT)
BEGIN
    UPDATE auth.AppUser u SET u.FailedLoginAttempts = 0, u.LastLogin = NOW() WHERE u.AppUserId = AppUserId;
END //

-- A lockout lasts the policy's LockoutMinutes; RemainingTime is in minutes. The flag goes through a
-- BOOLEAN variable so that it comes back as a boolean.
CREATE PROCEDURE auth.spGetUserLockoutDetail(IN AppUserId INT)
BEGIN
    DECLARE isLockOut BOOLEAN;
    DECLARE remainingAttempts, remainingTime, changePassword INT;
    SELECT u.IsLockedOut AND (u.LastLockout IS NULL OR p.LockoutMinutes IS NULL
                              OR NOW() < u.LastLockout + INTERVAL p.LockoutMinutes MINUTE),
           CASE WHEN p.EnforceLockout THEN GREATEST(CAST(p.MaximumLoginAttempts AS SIGNED) - u.FailedLoginAttempts, 0) END,
           CASE WHEN u.IsLockedOut AND NOW() < u.LastLockout + INTERVAL p.LockoutMinutes MINUTE
                THEN CEILING(TIMESTAMPDIFF(SECOND, NOW(), u.LastLockout + INTERVAL p.LockoutMinutes MINUTE) / 60) END,
           u.ChangePasswordAtNextLogon
    INTO isLockOut, remainingAttempts, remainingTime, changePassword
    FROM auth.AppUser u
    LEFT JOIN auth.AppStore s ON s.AppStoreId = u.CreationAppStoreId
    LEFT JOIN auth.AppPasswordPolicy p ON p.AppPasswordPolicyId = s.AppPasswordPolicyId
    WHERE u.AppUserId = AppUserId;
    IF isLockOut IS NOT NULL THEN
        SELECT isLockOut AS IsLockOut, remainingAttempts AS RemainingAttempts, remainingTime AS RemainingTime,
               changePassword AS ChangePasswordAtNextLogon;
    END IF;
END //

CREATE PROCEDURE auth.spGetClaimsByUserId(IN AppUserId INT)
BEGIN
    SELECT DISTINCT c.Name
    FROM auth.AppUserRole ur
    JOIN auth.AppRoleClaim rc ON rc.AppRoleId = ur.AppRoleId
    JOIN auth.AppClaim c ON c.AppClaimId = rc.AppClaimId
    WHERE ur.AppUserId = AppUserId ORDER BY c.Name;
END //

CREATE PROCEDURE auth.spInsUserRole(IN AppUserId INT, IN Name VARCHAR(256))
BEGIN
    INSERT IGNORE INTO auth.AppUserRole (AppUserId, AppRoleId)
    SELECT u.AppUserId, r.AppRoleId FROM auth.AppUser u JOIN auth.AppRole r ON r.ApplicationId = u.ApplicationId
    WHERE u.AppUserId = AppUserId AND r.Name = Name;
END //

CREATE PROCEDURE auth.spDelUserRole(IN AppUserId INT, IN Name VARCHAR(256))
BEGIN
    DELETE ur FROM auth.AppUserRole ur JOIN auth.AppRole r ON r.AppRoleId = ur.AppRoleId
    WHERE ur.AppUserId = AppUserId AND r.Name = Name;
END //

CREATE PROCEDURE auth.spInsUserRolebyGuid(IN UserGuid CHAR(36), IN RoleGuid CHAR(36))
BEGIN
    INSERT IGNORE INTO auth.AppUserRole (AppUserId, AppRoleId)
    SELECT u.AppUserId, r.AppRoleId FROM auth.AppUser u JOIN auth.AppRole r ON r.ApplicationId = u.ApplicationId
    WHERE u.UserGuid = UserGuid AND r.RoleGuid = RoleGuid;
END //

CREATE PROCEDURE auth.spDelUserRoleByGuid(IN UserGuid CHAR(36), IN RoleGuid CHAR(36))
BEGIN
    DELETE ur FROM auth.AppUserRole ur
    JOIN auth.AppUser u ON u.AppUserId = ur.AppUserId
    JOIN auth.AppRole r ON r.AppRoleId = ur.AppRoleId
    WHERE u.UserGuid = UserGuid AND r.RoleGuid = RoleGuid;
END //

CREATE PROCEDURE auth.spGetRolesByUserId(IN AppUserId INT)
BEGIN
    SELECT r.AppRoleId, r.ApplicationId, r.Name, r.RoleGuid
    FROM auth.AppUserRole ur JOIN auth.AppRole r ON r.AppRoleId = ur.AppRoleId
    WHERE ur.AppUserId = AppUserId ORDER BY r.Name;
END //

CREATE PROCEDURE auth.spGetAppPasswordHistoryByUser(IN AppUserId INT)
BEGIN
    SELECT h.Password FROM auth.AppPasswordHistory h WHERE h.AppUserId = AppUserId
    ORDER BY h.CreateDateTime DESC, h.AppPasswordHistoryId DESC;
END //

CREATE PROCEDURE auth.spInsAppPasswordHistory(IN AppUserId INT, IN Password VARCHAR(1024))
BEGIN
    INSERT INTO auth.AppPasswordHistory (AppUserId, Password, CreateDateTime) VALUES (AppUserId, Password, NOW());
END //

CREATE PROCEDURE auth.spInsAppPasswordRecoveryRequest(OUT AppPasswordRecoveryRequestId INT, IN AppUserId INT,
    IN RequestToken CHAR(36), IN ExpirationMinutes INT)
BEGIN
    INSERT INTO auth.AppPasswordRecoveryRequest (AppUserId, RequestToken, ExpirationDateTime)
    VALUES (AppUserId, RequestToken, NOW() + INTERVAL ExpirationMinutes MINUTE);
    SET AppPasswordRecoveryRequestId = LAST_INSERT_ID();
END //

-- An expired request is not found.
CREATE PROCEDURE auth.spGetAppPasswordRecoveryRequest(IN RequestToken CHAR(36))
BEGIN
    SELECT q.AppPasswordRecoveryRequestId, q.AppUserId FROM auth.AppPasswordRecoveryRequest q
    WHERE q.RequestToken = RequestToken AND q.ExpirationDateTime > NOW();
END //

CREATE PROCEDURE auth.spDelAppPasswordRecoveryRequest(IN AppPasswordRecoveryRequestId INT)
BEGIN
    DELETE FROM auth.AppPasswordRecoveryRequest
    WHERE auth.AppPasswordRecoveryRequest.AppPasswordRecoveryRequestId = AppPasswordRecoveryRequestId;
END //

DELIMITER ;
