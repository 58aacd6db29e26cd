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

DELIMITER ;
