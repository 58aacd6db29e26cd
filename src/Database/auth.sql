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

DELIMITER ;
