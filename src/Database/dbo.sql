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

CREATE PROCEDURE dbo.spSelPersonForWeb(IN PersonId INT, IN PeopleCodeId VARCHAR(33))
BEGIN
    SELECT p.PersonId, p.PeopleId, p.PeopleCodeId, p.Prefix, p.FirstName, p.MiddleName, p.LastNamePrefix, p.LastName,
           p.Suffix, p.Nickname, p.LegalName, p.DisplayName, p.Pronoun, p.GovernmentId,
           dbo.fnGetPrimaryEmailByPersonId(p.PersonId) AS Email
    FROM dbo.Person p WHERE p.PersonId = PersonId OR (PersonId IS NULL AND p.PeopleCodeId = PeopleCodeId);
END //

CREATE FUNCTION dbo.fnGetPrimaryEmailByPersonId(PersonId INT) RETURNS VARCHAR(256) READS SQL DATA
BEGIN
    RETURN (SELECT e.Email FROM dbo.EmailAddress e WHERE e.PersonId = PersonId AND e.IsPrimary LIMIT 1);
END //

CREATE FUNCTION dbo.fnGetAbtSetting(Area_Name VARCHAR(64), Section_Name VARCHAR(64), Label_Name VARCHAR(64))
RETURNS VARCHAR(1024) READS SQL DATA
BEGIN
    RETURN (SELECT s.Setting FROM dbo.InstitutionSetting s
            WHERE s.AreaName = Area_Name AND s.SectionName = Section_Name AND s.LabelName = Label_Name LIMIT 1);
END //

CREATE PROCEDURE dbo.spSelPeopleTypesForWeb(IN PeopleCodeId VARCHAR(33))
BEGIN
    SELECT t.PeopleType FROM dbo.PeopleType t JOIN dbo.Person p ON p.PersonId = t.PersonId
    WHERE p.PeopleCodeId = PeopleCodeId ORDER BY t.PeopleType;
END //

CREATE PROCEDURE dbo.spInsPersonUser(IN PersonId INT, IN UserName VARCHAR(256), IN UserStoreId INT, IN NonQualifiedUserName VARCHAR(256))
BEGIN
    INSERT INTO dbo.PersonUser (PersonId, UserName, UserStoreId, NonQualifiedUserName)
    VALUES (PersonId, UserName, UserStoreId, NonQualifiedUserName);
END //

CREATE PROCEDURE dbo.spDelPersonUserForWeb(IN UserName VARCHAR(256), OUT ReturnStatus INT)
BEGIN
    DELETE FROM dbo.PersonUser WHERE dbo.PersonUser.UserName = UserName;
    SET ReturnStatus = ROW_COUNT();
END //

CREATE PROCEDURE dbo.spGetPersonUserPersonId(IN UserName VARCHAR(256), OUT PersonId INT)
BEGIN
    SET PersonId = (SELECT u.PersonId FROM dbo.PersonUser u WHERE u.UserName = UserName);
END //

CREATE PROCEDURE dbo.spGetPersonUserUserName(IN PersonId INT, OUT UserName VARCHAR(256))
BEGIN
    SET UserName = (SELECT u.UserName FROM dbo.PersonUser u WHERE u.PersonId = PersonId);
END //

-- ReturnStatus is 0 when the person has no user or another person has the name.
CREATE PROCEDURE dbo.spUpdUserNameForWeb(IN PersonId INT, IN NewUserName VARCHAR(256), OUT ReturnStatus INT)
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.PersonUser u WHERE u.UserName = NewUserName AND u.PersonId <> PersonId) THEN
        SET ReturnStatus = 0;
    ELSE
        UPDATE dbo.PersonUser u SET u.UserName = NewUserName WHERE u.PersonId = PersonId;
        SET ReturnStatus = (SELECT COUNT(*) FROM dbo.PersonUser u WHERE u.PersonId = PersonId);
    END IF;
END //

-- Persons with a user name; each filter that is not NULL narrows the result, and Keyword matches
-- a person's names, user name or people id.
CREATE PROCEDURE dbo.spSelPersonUserSearchForWeb(IN Keyword VARCHAR(256), IN UserName VARCHAR(256), IN PeopleId VARCHAR(32),
    IN DisplayName VARCHAR(256), IN MiddleName VARCHAR(128), IN LastNamePrefix VARCHAR(32), IN LastName VARCHAR(128))
BEGIN
    SELECT p.PersonId, p.PeopleId, p.PeopleCodeId, p.Prefix, p.FirstName, p.MiddleName,
           p.LastNamePrefix, p.LastName, p.Suffix, p.DisplayName, p.Pronoun, u.UserName
    FROM dbo.Person p JOIN dbo.PersonUser u ON u.PersonId = p.PersonId
    WHERE (Keyword IS NULL OR CONCAT_WS(' ', p.FirstName, p.MiddleName, p.LastName, p.DisplayName, u.UserName, p.PeopleId)
                              LIKE CONCAT('%', Keyword, '%'))
      AND (UserName IS NULL OR u.UserName = UserName)
      AND (PeopleId IS NULL OR p.PeopleId = PeopleId)
      AND (DisplayName IS NULL OR CONCAT_WS(' ', p.FirstName, p.DisplayName) LIKE CONCAT('%', DisplayName, '%'))
      AND (MiddleName IS NULL OR p.MiddleName = MiddleName)
      AND (LastNamePrefix IS NULL OR p.LastNamePrefix = LastNamePrefix)
      AND (LastName IS NULL OR p.LastName = LastName)
    ORDER BY p.LastName, p.FirstName;
END //

CREATE PROCEDURE dbo.spSelTemporaryUserByUserNameForWeb(IN UserName VARCHAR(256))
BEGIN
    SELECT t.TemporaryUserId, t.UserName, t.FirstName, t.LastName, t.Email FROM dbo.TemporaryUser t WHERE t.UserName = UserName;
END //

-- Each filter that is not NULL narrows the result; Keyword matches the names and the user name.
CREATE PROCEDURE dbo.spSelTemporaryUserSearchForWeb(IN Keyword VARCHAR(256), IN UserName VARCHAR(256),
    IN FirstName VARCHAR(128), IN LastName VARCHAR(128))
BEGIN
    SELECT t.UserName, t.FirstName, t.LastName FROM dbo.TemporaryUser t
    WHERE (Keyword IS NULL OR CONCAT_WS(' ', t.FirstName, t.LastName, t.UserName) LIKE CONCAT('%', Keyword, '%'))
      AND (UserName IS NULL OR t.UserName = UserName)
      AND (FirstName IS NULL OR t.FirstName = FirstName)
      AND (LastName IS NULL OR t.LastName = LastName)
    ORDER BY t.LastName, t.FirstName;
END //

-- ReturnStatus is 0 when the old name is unknown or the new one is taken.
CREATE PROCEDURE dbo.spUpdTemporaryUserNameForWeb(IN OldUserName VARCHAR(256), IN NewUserName VARCHAR(256), OUT ReturnStatus INT)
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.TemporaryUser t WHERE t.UserName = NewUserName) THEN
        SET ReturnStatus = 0;
    ELSE
        UPDATE dbo.TemporaryUser t SET t.UserName = NewUserName WHERE t.UserName = OldUserName;
        SET ReturnStatus = ROW_COUNT();
    END IF;
END //

CREATE FUNCTION dbo.fnFacultyAssistantHasSectionAssigned(AssistantId INT) RETURNS BOOLEAN READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM dbo.SectionAssistant a WHERE a.AssistantId = AssistantId);
END //

-- The students that share access with the relative.
CREATE PROCEDURE dbo.spSelStudentsByRelativeForWeb(IN RelativeId INT)
BEGIN
    SELECT r.StudentId FROM dbo.Relative r WHERE r.RelativeId = RelativeId AND r.IsSharingAccess;
END //

CREATE PROCEDURE dbo.spSelPersonTypeRoleChanges(IN PersonId INT)
BEGIN
    SELECT c.PersonTypeRoleId, m.RoleName, c.IsCurrent, c.WasDeleted
    FROM dbo.PersonTypeRoleChange c LEFT JOIN dbo.PersonTypeRole m ON m.PersonTypeRoleId = c.PersonTypeRoleId
    WHERE c.PersonId = PersonId ORDER BY c.PersonTypeRoleChangeId;
END //

CREATE PROCEDURE dbo.spDelDeletedPersonTypes(IN PersonId INT)
BEGIN
    DELETE FROM dbo.PersonTypeRoleChange WHERE dbo.PersonTypeRoleChange.PersonId = PersonId AND WasDeleted;
END //

CREATE PROCEDURE dbo.spSelRoleQueueByPersonForWeb(IN PersonId INT)
BEGIN
    SELECT q.RoleQueueId, q.SectionName, q.Action, q.Status FROM dbo.RoleQueue q WHERE q.PersonId = PersonId ORDER BY q.RoleQueueId;
END //

CREATE PROCEDURE dbo.spUpdRoleQueueForWeb(IN RoleQueueId INT, IN Status VARCHAR(32), IN RevisionById VARCHAR(32))
BEGIN
    UPDATE dbo.RoleQueue q SET q.Status = Status, q.RevisionById = RevisionById, q.RevisionDatetime = NOW()
    WHERE q.RoleQueueId = RoleQueueId;
END //

-- IsAssigned counts the option's role rows (through CHAR(9), so that it comes back as INT and not
-- as COUNT's BIGINT); a new option is custom and sorts after the others.
CREATE PROCEDURE dbo.spSelSiteMapOptionsForWeb()
BEGIN
    SELECT o.SiteMapOptionId, o.LinkId, o.ExternalLink, o.IsCustom, o.SortOrder,
           CAST(CAST((SELECT COUNT(*) FROM dbo.SiteMapOptionRole r WHERE r.SiteMapOptionId = o.SiteMapOptionId) AS CHAR(9)) AS INT) AS IsAssigned
    FROM dbo.SiteMapOption o ORDER BY o.SortOrder, o.SiteMapOptionId;
END //

CREATE PROCEDURE dbo.spInsSiteMapOptionForWeb(OUT SiteMapOptionId INT, IN LinkId VARCHAR(128), IN ExternalLink VARCHAR(512))
BEGIN
    INSERT INTO dbo.SiteMapOption (LinkId, ExternalLink, IsCustom, SortOrder)
    SELECT LinkId, ExternalLink, TRUE, COALESCE(MAX(o.SortOrder), 0) + 1 FROM dbo.SiteMapOption o;
    SET SiteMapOptionId = LAST_INSERT_ID();
END //

CREATE PROCEDURE dbo.spUpdSiteMapOptionForWeb(IN SiteMapOptionId INT, IN LinkId VARCHAR(128), IN ExternalLink VARCHAR(512))
BEGIN
    UPDATE dbo.SiteMapOption o SET o.LinkId = LinkId, o.ExternalLink = ExternalLink WHERE o.SiteMapOptionId = SiteMapOptionId;
END //

CREATE PROCEDURE dbo.spUpdSiteMapOptionSortForWeb(IN SiteMapOptionId INT, IN SortOrder INT)
BEGIN
    UPDATE dbo.SiteMapOption o SET o.SortOrder = SortOrder WHERE o.SiteMapOptionId = SiteMapOptionId;
END //

CREATE PROCEDURE dbo.spDelSiteMapOptionForWeb(IN SiteMapOptionId INT)
BEGIN
    DELETE FROM dbo.SiteMapOption WHERE dbo.SiteMapOption.SiteMapOptionId = SiteMapOptionId;
END //

CREATE PROCEDURE dbo.spSelSiteMapOptionDetailsForWeb()
BEGIN
    SELECT d.SiteMapOptionDetailId, d.SiteMapOptionId, d.LinkId, d.ExternalLink, d.IsCustom, d.NameFormatCategoryId, d.SortOrder,
           CAST(CAST((SELECT COUNT(*) FROM dbo.SiteMapOptionDetailRole r WHERE r.SiteMapOptionDetailId = d.SiteMapOptionDetailId) AS CHAR(9)) AS INT) AS IsAssigned
    FROM dbo.SiteMapOptionDetail d ORDER BY d.SiteMapOptionId, d.SortOrder, d.SiteMapOptionDetailId;
END //

CREATE PROCEDURE dbo.spInsSiteMapOptionDetailForWeb(OUT SiteMapOptionDetailId INT, IN SiteMapOptionId INT,
    IN LinkId VARCHAR(128), IN ExternalLink VARCHAR(512))
BEGIN
    INSERT INTO dbo.SiteMapOptionDetail (SiteMapOptionId, LinkId, ExternalLink, IsCustom, SortOrder)
    SELECT SiteMapOptionId, LinkId, ExternalLink, TRUE, COALESCE(MAX(d.SortOrder), 0) + 1
    FROM dbo.SiteMapOptionDetail d WHERE d.SiteMapOptionId = SiteMapOptionId;
    SET SiteMapOptionDetailId = LAST_INSERT_ID();
END //

-- IsCustom arrives as the text 'True' or 'False'.
CREATE PROCEDURE dbo.spUpdSiteMapOptionDetailForWeb(IN SiteMapOptionDetailId INT, IN LinkId VARCHAR(128),
    IN ExternalLink VARCHAR(512), IN IsCustom VARCHAR(5), IN NameFormatCategoryId INT)
BEGIN
    UPDATE dbo.SiteMapOptionDetail d SET d.LinkId = LinkId, d.ExternalLink = ExternalLink, d.IsCustom = (IsCustom = 'True'),
        d.NameFormatCategoryId = NameFormatCategoryId
    WHERE d.SiteMapOptionDetailId = SiteMapOptionDetailId;
END //

CREATE PROCEDURE dbo.spUpdSiteMapOptionDetailSortForWeb(IN SiteMapOptionDetailId INT, IN SortOrder INT)
BEGIN
    UPDATE dbo.SiteMapOptionDetail d SET d.SortOrder = SortOrder WHERE d.SiteMapOptionDetailId = SiteMapOptionDetailId;
END //

CREATE PROCEDURE dbo.spDelSiteMapOptionDetailForWeb(IN SiteMapOptionDetailId INT)
BEGIN
    DELETE FROM dbo.SiteMapOptionDetail WHERE dbo.SiteMapOptionDetail.SiteMapOptionDetailId = SiteMapOptionDetailId;
END //

-- IsVisible arrives as the text 'True' or 'False'.
CREATE PROCEDURE dbo.spInsSiteMapOptionRoleForWeb(OUT SiteMapOptionRoleId INT, IN SiteMapOptionId INT, IN SiteMapRoleId INT, IN IsVisible VARCHAR(5))
BEGIN
    INSERT INTO dbo.SiteMapOptionRole (SiteMapOptionId, SiteMapRoleId, IsVisible) VALUES (SiteMapOptionId, SiteMapRoleId, IsVisible = 'True');
    SET SiteMapOptionRoleId = LAST_INSERT_ID();
END //

CREATE PROCEDURE dbo.spInsSiteMapOptionDetailRoleForWeb(OUT SiteMapOptionDetailRoleId INT, IN SiteMapOptionDetailId INT,
    IN SiteMapRoleId INT, IN IsVisible VARCHAR(5))
BEGIN
    INSERT INTO dbo.SiteMapOptionDetailRole (SiteMapOptionDetailId, SiteMapRoleId, IsVisible)
    VALUES (SiteMapOptionDetailId, SiteMapRoleId, IsVisible = 'True');
    SET SiteMapOptionDetailRoleId = LAST_INSERT_ID();
END //

CREATE PROCEDURE dbo.spDelSiteMapOptionRoleForWeb(IN SiteMapOptionRoleId INT)
BEGIN
    DELETE FROM dbo.SiteMapOptionRole WHERE dbo.SiteMapOptionRole.SiteMapOptionRoleId = SiteMapOptionRoleId;
END //

CREATE PROCEDURE dbo.spDelSiteMapOptionDetailRoleForWeb(IN SiteMapOptionDetailRoleId INT)
BEGIN
    DELETE FROM dbo.SiteMapOptionDetailRole WHERE dbo.SiteMapOptionDetailRole.SiteMapOptionDetailRoleId = SiteMapOptionDetailRoleId;
END //

-- Every option, with the role's row where there is one.
CREATE PROCEDURE dbo.spSelSiteMapOptionsByRoleForWeb(IN SiteMapRoleId INT)
BEGIN
    SELECT o.SiteMapOptionId, o.LinkId, o.IsCustom, r.SiteMapOptionRoleId, r.IsVisible,
           CASE WHEN r.SiteMapOptionRoleId IS NULL THEN 0 ELSE 1 END AS IsInclude
    FROM dbo.SiteMapOption o
    LEFT JOIN dbo.SiteMapOptionRole r ON r.SiteMapOptionId = o.SiteMapOptionId AND r.SiteMapRoleId = SiteMapRoleId
    ORDER BY o.SortOrder, o.SiteMapOptionId;
END //

-- Every detail of the option, with the role's row where there is one.
CREATE PROCEDURE dbo.spSelSiteMapOptionDetailsByRoleForWeb(IN SiteMapRoleId INT, IN SiteMapOptionId INT)
BEGIN
    SELECT d.SiteMapOptionDetailId, d.LinkId, d.IsCustom, r.SiteMapOptionDetailRoleId, r.IsVisible,
           CASE WHEN r.SiteMapOptionDetailRoleId IS NULL THEN 0 ELSE 1 END AS IsInclude
    FROM dbo.SiteMapOptionDetail d
    LEFT JOIN dbo.SiteMapOptionDetailRole r ON r.SiteMapOptionDetailId = d.SiteMapOptionDetailId AND r.SiteMapRoleId = SiteMapRoleId
    WHERE d.SiteMapOptionId = SiteMapOptionId
    ORDER BY d.SortOrder, d.SiteMapOptionDetailId;
END //

CREATE PROCEDURE dbo.spSelNameFormatCategoryForWeb()
BEGIN
    SELECT c.NameFormatCategoryId, c.Category FROM dbo.NameFormatCategory c ORDER BY c.NameFormatCategoryId;
END //

-- A NULL filter matches any.
CREATE PROCEDURE dbo.spSelInstitutionSetting(IN AreaName VARCHAR(64), IN SectionName VARCHAR(64), IN LabelName VARCHAR(64))
BEGIN
    SELECT s.AreaName, s.SectionName, s.LabelName, s.Setting, s.PersonId, s.CreateDatetime, s.RevisionDatetime
    FROM dbo.InstitutionSetting s
    WHERE (AreaName IS NULL OR s.AreaName = AreaName) AND (SectionName IS NULL OR s.SectionName = SectionName)
      AND (LabelName IS NULL OR s.LabelName = LabelName)
    ORDER BY s.AreaName, s.SectionName, s.LabelName;
END //

-- Updates the setting with the same area, section and label, or inserts it.
CREATE PROCEDURE dbo.spUpdInstitutionSetting(IN AreaName VARCHAR(64), IN SectionName VARCHAR(64), IN LabelName VARCHAR(64),
    IN Setting VARCHAR(1024), IN PersonId INT)
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.InstitutionSetting s
               WHERE s.AreaName = AreaName AND s.SectionName <=> SectionName AND s.LabelName = LabelName) THEN
        UPDATE dbo.InstitutionSetting s SET s.Setting = Setting, s.PersonId = PersonId, s.RevisionDatetime = NOW()
        WHERE s.AreaName = AreaName AND s.SectionName <=> SectionName AND s.LabelName = LabelName;
    ELSE
        INSERT INTO dbo.InstitutionSetting (AreaName, SectionName, LabelName, Setting, PersonId, CreateDatetime, RevisionDatetime)
        VALUES (AreaName, SectionName, LabelName, Setting, PersonId, NOW(), NOW());
    END IF;
END //

CREATE PROCEDURE dbo.spSelUserAccountProvision()
BEGIN
    SELECT * FROM dbo.vwUserAccountProvision p ORDER BY p.Area, p.UserAccountProvisionId;
END //

CREATE PROCEDURE dbo.spSelUserAccountProvisionById(IN UserAccountProvisionId INT)
BEGIN
    SELECT * FROM dbo.vwUserAccountProvision p WHERE p.UserAccountProvisionId = UserAccountProvisionId;
END //

CREATE PROCEDURE dbo.spSelUserAccountProvisionByArea(IN Area INT)
BEGIN
    SELECT * FROM dbo.vwUserAccountProvision p WHERE p.Area = Area ORDER BY p.UserAccountProvisionId;
END //

CREATE PROCEDURE dbo.spUpdUserAccountProvision(IN UserAccountProvisionId INT, IN UserStoreNameAuth VARCHAR(256),
    IN UserStoreNameCreation VARCHAR(256), IN AccountFormatJson VARCHAR(1024), IN RoleId INT, IN RevisionPersonId INT)
BEGIN
    UPDATE dbo.UserAccountProvision p SET p.UserStoreNameAuth = UserStoreNameAuth, p.UserStoreNameCreation = UserStoreNameCreation,
        p.AccountFormatJson = AccountFormatJson, p.RoleId = RoleId, p.RevisionPersonId = RevisionPersonId, p.RevisionDatetime = NOW()
    WHERE p.UserAccountProvisionId = UserAccountProvisionId;
END //

DELIMITER ;
