-- Schema of the MySQL script store (XQScriptStore.ScriptDocHelperSql) for MariaDB: three tables keyed by the script's ID
-- and the nine Spj_XS_* procedures the store calls; each Find procedure returns one result set with the columns in the order the store reads them.
-- Load it into the database that the config key SqlDB names, e.g.  mariadb XSUser < XSUser.sql

CREATE TABLE IF NOT EXISTS XS_Script (
    ID          VARCHAR(64) NOT NULL PRIMARY KEY,
    AppID       VARCHAR(64),
    UserID      VARCHAR(64),
    ScriptType  INT NOT NULL,
    Name        VARCHAR(255) NOT NULL,
    Folder      VARCHAR(1024),
    StatusMask  INT NOT NULL DEFAULT 0,
    XS          LONGTEXT,
    ExecType    INT NOT NULL DEFAULT 0,
    RetType     INT NOT NULL DEFAULT 0,
    Description TEXT,
    CreateTime  DATETIME NOT NULL,
    UpdateTime  DATETIME NOT NULL,
    KEY IX_XS_Script_Name (AppID, UserID, ScriptType, Name)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS XS_ScriptCompileStatus (
    ID                VARCHAR(64) NOT NULL PRIMARY KEY,
    CompileStatus     INT NOT NULL DEFAULT 0,
    CompileMsg        TEXT,
    LastCompileTime   DATETIME,
    LastCompileOKTime DATETIME,
    PlotList          LONGTEXT
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS XS_ScriptRefFunctionList (
    ID                 VARCHAR(64) NOT NULL PRIMARY KEY,
    ParamList          LONGTEXT,
    PresetFunctionList TEXT,
    UserFunctionList   TEXT,
    Extra              LONGTEXT
) DEFAULT CHARSET = utf8mb4;

DELIMITER //

CREATE OR REPLACE PROCEDURE Spj_XS_FindScriptByName(IN pAppID VARCHAR(64), IN pUserID VARCHAR(64), IN pName VARCHAR(255), IN pScriptType INT)
BEGIN
    SELECT s.ID, s.Folder, s.StatusMask, c.CompileStatus, s.UpdateTime, s.XS, s.ExecType, s.RetType
    FROM XS_Script s LEFT JOIN XS_ScriptCompileStatus c ON c.ID = s.ID
    WHERE s.AppID = pAppID AND s.UserID = pUserID AND s.Name = pName AND s.ScriptType = pScriptType;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_FindScriptByGUID(IN pID VARCHAR(64))
BEGIN
    SELECT s.Name, s.ScriptType, s.Folder, s.StatusMask, c.CompileStatus, s.UpdateTime, s.XS, s.ExecType, s.RetType
    FROM XS_Script s LEFT JOIN XS_ScriptCompileStatus c ON c.ID = s.ID
    WHERE s.ID = pID;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_FindScriptCompileStatus_ByGUID(IN pID VARCHAR(64))
BEGIN
    SELECT CompileStatus, CompileMsg, LastCompileTime, LastCompileOKTime, PlotList FROM XS_ScriptCompileStatus WHERE ID = pID;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_FindScriptRefFunctionList_ByGUID(IN pID VARCHAR(64))
BEGIN
    SELECT ParamList, PresetFunctionList, UserFunctionList, Extra FROM XS_ScriptRefFunctionList WHERE ID = pID;
END //

-- a new script gets its compile-status and function-list rows too
CREATE OR REPLACE PROCEDURE Spj_XS_AddScript(IN pAppID VARCHAR(64), IN pUserID VARCHAR(64), IN pID VARCHAR(64), IN pScriptType INT,
    IN pName VARCHAR(255), IN pFolder VARCHAR(1024), IN pXS LONGTEXT, IN pExecType INT, IN pRetType INT, IN pDescription TEXT,
    IN pParamList LONGTEXT, IN pPresetFunctionList TEXT, IN pUserFunctionList TEXT, IN pPlotList LONGTEXT, IN pExtra LONGTEXT)
BEGIN
    START TRANSACTION;
    INSERT INTO XS_Script (ID, AppID, UserID, ScriptType, Name, Folder, XS, ExecType, RetType, Description, CreateTime, UpdateTime)
        VALUES (pID, pAppID, pUserID, pScriptType, pName, pFolder, pXS, pExecType, pRetType, pDescription, NOW(), NOW());
    INSERT INTO XS_ScriptCompileStatus (ID, PlotList) VALUES (pID, pPlotList);
    INSERT INTO XS_ScriptRefFunctionList (ID, ParamList, PresetFunctionList, UserFunctionList, Extra)
        VALUES (pID, pParamList, pPresetFunctionList, pUserFunctionList, pExtra);
    COMMIT;
END //

-- UpdateTime is the time the source (XS) last changed
CREATE OR REPLACE PROCEDURE Spj_XS_UpdateScript(IN pAppID VARCHAR(64), IN pUserID VARCHAR(64), IN pID VARCHAR(64), IN pScriptType INT,
    IN pName VARCHAR(255), IN pFolder VARCHAR(1024), IN pStatusMask INT, IN pXS LONGTEXT, IN pExecType INT, IN pRetType INT, IN pDescription TEXT)
BEGIN
    UPDATE XS_Script SET UpdateTime = IF(XS <=> pXS, UpdateTime, NOW()), AppID = pAppID, UserID = pUserID, ScriptType = pScriptType,
        Name = pName, Folder = pFolder, StatusMask = pStatusMask, XS = pXS, ExecType = pExecType, RetType = pRetType, Description = pDescription
    WHERE ID = pID;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_UpdateCompileStatus(IN pID VARCHAR(64), IN pCompileStatus INT, IN pCompileMsg TEXT,
    IN pLastCompileTime DATETIME, IN pLastCompileOKTime DATETIME, IN pPlotList LONGTEXT)
BEGIN
    UPDATE XS_ScriptCompileStatus SET CompileStatus = pCompileStatus, CompileMsg = pCompileMsg, LastCompileTime = pLastCompileTime,
        LastCompileOKTime = pLastCompileOKTime, PlotList = pPlotList
    WHERE ID = pID;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_UpdateRefFunctionList(IN pID VARCHAR(64), IN pParamList LONGTEXT, IN pPresetFunctionList TEXT,
    IN pUserFunctionList TEXT, IN pExtra LONGTEXT)
BEGIN
    UPDATE XS_ScriptRefFunctionList SET ParamList = pParamList, PresetFunctionList = pPresetFunctionList,
        UserFunctionList = pUserFunctionList, Extra = pExtra
    WHERE ID = pID;
END //

CREATE OR REPLACE PROCEDURE Spj_XS_DelScript(IN pID VARCHAR(64))
BEGIN
    DELETE FROM XS_ScriptCompileStatus WHERE ID = pID;
    DELETE FROM XS_ScriptRefFunctionList WHERE ID = pID;
    DELETE FROM XS_Script WHERE ID = pID;
END //

DELIMITER ;
