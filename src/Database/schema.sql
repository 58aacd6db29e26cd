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
