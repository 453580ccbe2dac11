-- The table behind PWCUser: each user's session key, reset key and recovery address, keyed by SID (MariaDB)
CREATE TABLE IF NOT EXISTS PWCUser (
    SID VARCHAR(184) NOT NULL PRIMARY KEY,
    PrincipalName VARCHAR(256) NULL,
    AltEmail VARCHAR(256) NULL,
    SessionKey CHAR(36) NULL,
    SessionKeyCreated DATETIME NULL,
    ResetKey CHAR(36) NULL,
    ResetKeyCreated DATETIME NULL
);
