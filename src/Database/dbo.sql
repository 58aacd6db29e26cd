-- Routines of the dbo database. Each parameter is named as the code adds it; columns are
-- qualified so that a parameter never hides a column of the same name.
DELIMITER //

CREATE PROCEDURE dbo.spSelAllRecordTypes()
BEGIN
    SELECT r.RecordTypeId, r.RecordType, r.RecordTypeDesc, r.IsPeopleType FROM dbo.RecordType r ORDER BY r.RecordType;
END //

CREATE PROCEDURE dbo.spSelRecordTypesForWeb(IN PeopleType VARCHAR(64))
BEGIN
    SELECT r.RecordTypeId FROM dbo.RecordType r WHERE r.RecordType = PeopleType;
END //

CREATE PROCEDURE dbo.spSelPersonTypeRoleForWeb()
BEGIN
    SELECT r.RecordType AS CodeValueKey, r.RecordTypeDesc AS Description, r.RecordTypeId, p.RoleName
    FROM dbo.PersonTypeRole p JOIN dbo.RecordType r ON r.RecordTypeId = p.PersonTypeId
    ORDER BY r.RecordType, p.RoleName;
END //

CREATE PROCEDURE dbo.spSelPersonTypeRolesForWeb(IN CodeValueKey VARCHAR(64))
BEGIN
    SELECT p.RoleName FROM dbo.PersonTypeRole p JOIN dbo.RecordType r ON r.RecordTypeId = p.PersonTypeId
    WHERE r.RecordType = CodeValueKey ORDER BY p.RoleName;
END //

CREATE PROCEDURE dbo.spSelPersonTypeRoleByIdForWeb(IN PersonTypeId INT)
BEGIN
    SELECT p.RoleName FROM dbo.PersonTypeRole p WHERE p.PersonTypeId = PersonTypeId ORDER BY p.RoleName;
END //

CREATE PROCEDURE dbo.spSelPersonTypeByRoleForWeb(IN RoleName VARCHAR(256))
BEGIN
    SELECT r.RecordType AS CodeValueKey, r.RecordTypeDesc AS Description, r.RecordTypeId, p.PersonTypeRoleId
    FROM dbo.PersonTypeRole p JOIN dbo.RecordType r ON r.RecordTypeId = p.PersonTypeId
    WHERE p.RoleName = RoleName ORDER BY r.RecordType;
END //

CREATE PROCEDURE dbo.spInsPersonTypeRole(OUT PersonTypeRoleId INT, IN PersonTypeId INT, IN RoleName VARCHAR(256))
BEGIN
    INSERT INTO dbo.PersonTypeRole (PersonTypeId, RoleName) VALUES (PersonTypeId, RoleName);
    SET PersonTypeRoleId = LAST_INSERT_ID();
END //

CREATE PROCEDURE dbo.spDelPersonTypeRole(IN PersonTypeRoleId INT)
BEGIN
    DELETE FROM dbo.PersonTypeRole WHERE dbo.PersonTypeRole.PersonTypeRoleId = PersonTypeRoleId;
END //

CREATE PROCEDURE dbo.spDelPersonTypeRoleByIdForWeb(IN PersonTypeId INT)
BEGIN
    DELETE FROM dbo.PersonTypeRole WHERE dbo.PersonTypeRole.PersonTypeId = PersonTypeId;
END //

CREATE PROCEDURE dbo.spSelSiteMapRolesForWeb()
BEGIN
    SELECT s.SiteMapRoleId, s.RoleName, s.SortOrder FROM dbo.SiteMapRole s ORDER BY s.SortOrder, s.SiteMapRoleId;
END //

-- A new site map role sorts after the others.
CREATE PROCEDURE dbo.spInsSiteMapRoleForWeb(OUT SiteMapRoleId INT, IN RoleName VARCHAR(256))
BEGIN
    INSERT INTO dbo.SiteMapRole (RoleName, SortOrder)
    SELECT RoleName, COALESCE(MAX(s.SortOrder), 0) + 1 FROM dbo.SiteMapRole s;
    SET SiteMapRoleId = LAST_INSERT_ID();
END //

CREATE PROCEDURE dbo.spUpdSiteMapRoleForWeb(IN SiteMapRoleId INT, IN RoleName VARCHAR(256), IN SortOrder INT)
BEGIN
    UPDATE dbo.SiteMapRole s SET s.RoleName = RoleName, s.SortOrder = SortOrder WHERE s.SiteMapRoleId = SiteMapRoleId;
END //

CREATE PROCEDURE dbo.spDelSiteMapRoleForWeb(IN SiteMapRoleId INT)
BEGIN
    DELETE FROM dbo.SiteMapRole WHERE dbo.SiteMapRole.SiteMapRoleId = SiteMapRoleId;
END //

DELIMITER ;
