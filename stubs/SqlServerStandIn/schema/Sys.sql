-- SQL Server stand-in for this machine: schema of the ERP system database (SQLite), as the code uses it.
-- Tables and columns that ExecuteSql creates or adds at start are left out: the program makes them through the stand-in.
CREATE TABLE SM_Account (
  vActID varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_Authority (
  vRoleCode varchar(50) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_Message (
  dtDate datetime,
  iListID int,
  iMsgKind int,
  vAccepter varchar(50) COLLATE NOCASE,
  vContext varchar(50) COLLATE NOCASE,
  vDispatcher varchar(50) COLLATE NOCASE,
  vSubject varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_RoleFuncs (
  vFuncID varchar(50) COLLATE NOCASE,
  vRoleCode varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_USER (
  bAdmin bit,
  bStop bit,
  vPassword varchar(50) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE,
  vUserName varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_Work (
  dtSendDate datetime,
  iStatus int,
  iWorkKind int,
  vActID varchar(50) COLLATE NOCASE,
  vBillID varchar(50) COLLATE NOCASE,
  vDispatcher varchar(50) COLLATE NOCASE,
  vFuncID varchar(50) COLLATE NOCASE,
  vWorkID varchar(50) COLLATE NOCASE
);

CREATE TABLE SM_BillCodingRule (
  vListID varchar(50) COLLATE NOCASE,
  vModuleID varchar(50) COLLATE NOCASE,
  vFuncID varchar(50) COLLATE NOCASE,
  vPrefix varchar(20) COLLATE NOCASE,
  vDateFormat varchar(20) COLLATE NOCASE,
  iSerialLen int,
  iSerialNo int,
  vSerialDate varchar(20) COLLATE NOCASE,
  PRIMARY KEY (vListID, vModuleID, vFuncID)
);

-- bit columns take 'True'/'False' as 1/0, as on SQL Server
CREATE TRIGGER __bit_ins_SM_USER_bAdmin AFTER INSERT ON SM_USER WHEN typeof(NEW.bAdmin) = 'text' BEGIN UPDATE SM_USER SET bAdmin = CASE WHEN lower(trim(NEW.bAdmin)) = 'true' THEN 1 WHEN lower(trim(NEW.bAdmin)) IN ('false', '') THEN 0 ELSE NEW.bAdmin END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_SM_USER_bAdmin AFTER UPDATE OF bAdmin ON SM_USER WHEN typeof(NEW.bAdmin) = 'text' BEGIN UPDATE SM_USER SET bAdmin = CASE WHEN lower(trim(NEW.bAdmin)) = 'true' THEN 1 WHEN lower(trim(NEW.bAdmin)) IN ('false', '') THEN 0 ELSE NEW.bAdmin END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_SM_USER_bStop AFTER INSERT ON SM_USER WHEN typeof(NEW.bStop) = 'text' BEGIN UPDATE SM_USER SET bStop = CASE WHEN lower(trim(NEW.bStop)) = 'true' THEN 1 WHEN lower(trim(NEW.bStop)) IN ('false', '') THEN 0 ELSE NEW.bStop END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_SM_USER_bStop AFTER UPDATE OF bStop ON SM_USER WHEN typeof(NEW.bStop) = 'text' BEGIN UPDATE SM_USER SET bStop = CASE WHEN lower(trim(NEW.bStop)) = 'true' THEN 1 WHEN lower(trim(NEW.bStop)) IN ('false', '') THEN 0 ELSE NEW.bStop END WHERE rowid = NEW.rowid; END;
