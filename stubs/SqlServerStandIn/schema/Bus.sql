-- SQL Server stand-in for this machine: schema of the ERP account database (SQLite), as the code uses it.
-- Tables and columns that ExecuteSql creates or adds at start are left out: the program makes them through the stand-in.
CREATE TABLE CangKu (
  BYZD15 varchar(20) COLLATE NOCASE,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  CKDM varchar(20) COLLATE NOCASE,
  CKMC varchar(100) COLLATE NOCASE,
  DH1 varchar(100) COLLATE NOCASE,
  DtYjRq datetime,
  JGSD char(1) COLLATE NOCASE,
  LBDM varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  QYDM varchar(20) COLLATE NOCASE,
  SJ varchar(100) COLLATE NOCASE,
  TZSY char(1) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE,
  XZDM char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZJF varchar(20) COLLATE NOCASE,
  ZK numeric(18,6)
);

CREATE TABLE DanWei (
  DWDM varchar(20) COLLATE NOCASE,
  DWMC varchar(100) COLLATE NOCASE
);

CREATE TABLE DataPrecision (
  iCalKind int,
  iCalStation int,
  iListID int
);

CREATE TABLE DBJRD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  ys char(1) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE DBJRDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DDLX (
  DDDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD4 numeric(18,6),
  BYZD5 varchar(20) COLLATE NOCASE,
  DDMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE,
  XZDM char(1) COLLATE NOCASE,
  PRIMARY KEY (DDDM)
);

CREATE TABLE DianYuan (
  DYDM varchar(20) COLLATE NOCASE,
  DYMC varchar(100) COLLATE NOCASE,
  DYXB char(1) COLLATE NOCASE,
  JSDM varchar(20) COLLATE NOCASE,
  JSMC varchar(100) COLLATE NOCASE,
  JSZL char(1) COLLATE NOCASE,
  KHDM varchar(20) COLLATE NOCASE,
  Sex char(1) COLLATE NOCASE,
  XZDM char(1) COLLATE NOCASE,
  ZDZK numeric(18,6),
  PRIMARY KEY (DYDM)
);

CREATE TABLE DKGZT (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD20 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FHJE numeric(18,6),
  JE numeric(18,6),
  JYJE numeric(18,6),
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SCQKJE numeric(18,6),
  SFKFS varchar(50) COLLATE NOCASE,
  SL numeric(18,6),
  SP char(1) COLLATE NOCASE,
  THJE numeric(18,6),
  YGDM varchar(20) COLLATE NOCASE,
  YKJE numeric(18,6),
  YS char(1) COLLATE NOCASE,
  YSJE numeric(18,6),
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE DKGZT_FH (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_2 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DKGZT_SK (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  JE numeric(18,6),
  KMDM varchar(20) COLLATE NOCASE,
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DKGZT_TH (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_2 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DSEND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  LL char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SP char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE DSENDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DTSND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  LL char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SP char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE DTSNDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE DTSQD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  ys char(1) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE DTSQDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE FHLX (
  LXDM varchar(20) COLLATE NOCASE,
  LXMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE FJSX1 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX10 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX2 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX3 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX4 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX5 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX6 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX7 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX8 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FJSX9 (
  SXDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  PRIMARY KEY (SXDM)
);

CREATE TABLE FPLX (
  FPDM varchar(20) COLLATE NOCASE,
  FPMC varchar(100) COLLATE NOCASE
);

CREATE TABLE FSEND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  SSJE numeric(18,6),
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE FSENDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE FTSND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6) DEFAULT 0,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  SSJE numeric(18,6),
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE FTSNDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE FTSQD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE FTSQDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE FYKM (
  KMDM varchar(20) COLLATE NOCASE,
  KMMC varchar(100) COLLATE NOCASE
);

CREATE TABLE GHSLB (
  LBDM varchar(20) COLLATE NOCASE,
  LBMC varchar(100) COLLATE NOCASE,
  vMemo varchar(50) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE GHSPP (
  GHSDM varchar(20) COLLATE NOCASE,
  PPDM varchar(20) COLLATE NOCASE
);

CREATE TABLE GHSSX (
  BZ varchar(100) COLLATE NOCASE,
  SXDM varchar(20) COLLATE NOCASE,
  SXLX char(1) COLLATE NOCASE,
  SXMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE GongHuoShang (
  GHSDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DH1 varchar(100) COLLATE NOCASE,
  DZ varchar(100) COLLATE NOCASE,
  GHSMC varchar(100) COLLATE NOCASE,
  JGSD char(1) COLLATE NOCASE,
  LBDM varchar(20) COLLATE NOCASE,
  LXR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  QYDM varchar(20) COLLATE NOCASE,
  SJ varchar(100) COLLATE NOCASE,
  TZSY char(1) COLLATE NOCASE,
  XZDM char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZJF varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  -- the other columns of the supplier model (Model.Supplier.cs) that SupplierApi.Edit writes
  ABC int,
  BYZD11 numeric(18,6),
  BYZD2 varchar(20) COLLATE NOCASE,
  CH varchar(50) COLLATE NOCASE,
  cDefine1 int,
  CZ varchar(100) COLLATE NOCASE,
  DH2 varchar(100) COLLATE NOCASE,
  DH3 varchar(100) COLLATE NOCASE,
  Email varchar(100) COLLATE NOCASE,
  FR varchar(20) COLLATE NOCASE,
  FZR varchar(100) COLLATE NOCASE,
  HJKM varchar(50) COLLATE NOCASE,
  HY varchar(50) COLLATE NOCASE,
  JDRQ datetime,
  KHH varchar(100) COLLATE NOCASE,
  SFZ varchar(50) COLLATE NOCASE,
  SH varchar(50) COLLATE NOCASE,
  SR datetime,
  vDefine10 varchar(50) COLLATE NOCASE,
  vDefine6 varchar(50) COLLATE NOCASE,
  vDefine7 varchar(50) COLLATE NOCASE,
  vDefine8 varchar(50) COLLATE NOCASE,
  vDefine9 varchar(50) COLLATE NOCASE,
  WEB varchar(100) COLLATE NOCASE,
  YB varchar(20) COLLATE NOCASE,
  ZH varchar(50) COLLATE NOCASE,
  PRIMARY KEY (GHSDM)
);

CREATE TABLE GPGG1 (
  GGDM varchar(20) COLLATE NOCASE,
  GPDM varchar(20) COLLATE NOCASE
);

CREATE TABLE GPGG2 (
  GGDM varchar(20) COLLATE NOCASE,
  GPDM varchar(20) COLLATE NOCASE
);

CREATE TABLE Group1 (
  GPDM varchar(20) COLLATE NOCASE,
  GPMC varchar(100) COLLATE NOCASE
);

CREATE TABLE Group2 (
  GPDM varchar(20) COLLATE NOCASE,
  GPMC varchar(100) COLLATE NOCASE
);

CREATE TABLE GuiGe1 (
  GGDM varchar(20) COLLATE NOCASE,
  GGMC varchar(100) COLLATE NOCASE
);

CREATE TABLE GuiGe2 (
  GGDM varchar(20) COLLATE NOCASE,
  GGMC varchar(100) COLLATE NOCASE,
  GGWZ1 int,
  GGWZ2 int,
  PRIMARY KEY (GGDM)
);

CREATE TABLE JHFKD (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JYJE numeric(18,6),
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  SJJE numeric(18,6),
  SYJY char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE JHFKDMX (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DJXZ varchar(4) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  LXDJ varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  RQ datetime
);

CREATE TABLE JHFKDMX1 (
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  KMDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE JHFYD (
  BZ varchar(100) COLLATE NOCASE,
  DAYS int,
  DJBH varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FFXZ char(1) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE JHFYDMX (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  KMDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE JORDER (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE JORDERMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE JSEND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE JSENDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE JTSND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE JTSNDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE JTSQD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE JTSQDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE KeHu (
  KHDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD14 datetime,
  BYZD15 datetime,
  BYZD16 datetime,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  cDefine7 varchar(50) COLLATE NOCASE,
  DH1 varchar(100) COLLATE NOCASE,
  DZ varchar(100) COLLATE NOCASE,
  JGSD char(1) COLLATE NOCASE,
  JSXZ char(1) COLLATE NOCASE,
  KHMC varchar(100) COLLATE NOCASE,
  LBDM varchar(20) COLLATE NOCASE,
  LXR varchar(100) COLLATE NOCASE,
  MRCK varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  QYDM varchar(20) COLLATE NOCASE,
  SFZ int,
  SJ varchar(100) COLLATE NOCASE,
  TZSY char(1) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE,
  XYJE numeric(18,6),
  XZDM char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YSJCKZ char(1) COLLATE NOCASE,
  ZJF varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (KHDM)
);

CREATE TABLE KHLB (
  LBDM varchar(20) COLLATE NOCASE,
  LBMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE LSTHD (
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  LL char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE LSTHDJS (
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  JSFS varchar(50) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE LSTHDMX (
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MXBH varchar(20) COLLATE NOCASE,
  SL numeric(18,6),
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6)
);

CREATE TABLE LSXHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6),
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  LL char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE LSXHDJS (
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  JSFS varchar(50) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE LSXHDMX (
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MXBH varchar(20) COLLATE NOCASE,
  SL numeric(18,6),
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6)
);

CREATE TABLE Main (
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  FJMC10 varchar(100) COLLATE NOCASE,
  FJMC5 varchar(100) COLLATE NOCASE,
  FJMC6 varchar(100) COLLATE NOCASE,
  FJMC7 varchar(100) COLLATE NOCASE,
  FJMC8 varchar(100) COLLATE NOCASE,
  FJMC9 varchar(100) COLLATE NOCASE,
  ID int,
  PICPATH varchar(100) COLLATE NOCASE,
  SPJMC1 varchar(100) COLLATE NOCASE,
  SPJMC2 varchar(100) COLLATE NOCASE,
  SPJMC3 varchar(100) COLLATE NOCASE,
  SPJMC4 varchar(100) COLLATE NOCASE,
  SPJMC5 varchar(100) COLLATE NOCASE,
  SPJMC6 varchar(100) COLLATE NOCASE,
  SPJMC7 varchar(100) COLLATE NOCASE,
  SPJMC8 varchar(100) COLLATE NOCASE
);

CREATE TABLE MAIN2 (
  BEIZ11 varchar(100) COLLATE NOCASE,
  BEIZ12 varchar(100) COLLATE NOCASE,
  BFLT3 numeric(18,6),
  BFLT5 numeric(18,6),
  FLAG10 int,
  FLAG11 int,
  FLAG22 int,
  FLAG28 int,
  FLAG31 int,
  FLAG6 int,
  FLAG7 int,
  FLAG8 int,
  ID int
);

CREATE TABLE PFJRD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PFJRDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PFTHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  YSJE numeric(18,6) NOT NULL DEFAULT 0,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PFTHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PFXHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  YSJE numeric(18,6) NOT NULL DEFAULT 0,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PFXHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PHJRD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PHJRDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PosJS (
  JSDM varchar(20) COLLATE NOCASE,
  JSMC varchar(100) COLLATE NOCASE,
  JSZL char(1) COLLATE NOCASE,
  XZDM char(1) COLLATE NOCASE
);

CREATE TABLE PSEND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  SSJE numeric(18,6),
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PSENDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PTSND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  SSJE numeric(18,6),
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PTSNDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE PTSQD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJB numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE PTSQDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE QDDBD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE QDDBDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE QDTHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM3 varchar(20) COLLATE NOCASE,
  DM3_1 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE QDTHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE QuDao (
  QDDM varchar(20) COLLATE NOCASE,
  DH2 varchar(100) COLLATE NOCASE,
  QDMC varchar(100) COLLATE NOCASE,
  QDXZ varchar(50) COLLATE NOCASE,
  QYDM varchar(20) COLLATE NOCASE,
  SJQD varchar(50) COLLATE NOCASE,
  PRIMARY KEY (QDDM)
);

CREATE TABLE QuYu (
  QYDM varchar(20) COLLATE NOCASE,
  QYMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE RKLX (
  LXDM varchar(20) COLLATE NOCASE,
  LXMC varchar(100) COLLATE NOCASE,
  XTMR char(1) COLLATE NOCASE
);

CREATE TABLE SDPHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  FYJE numeric(18,6),
  HXJE numeric(18,6),
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSJE numeric(18,6),
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZRJE numeric(18,6),
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE SDPHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE SDTHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BYZD9 numeric(18,6) DEFAULT 0,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DAYS int,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  FYJE numeric(18,6),
  HXJE numeric(18,6),
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  LYLX char(1) COLLATE NOCASE,
  OutTradeID varchar(50) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  TJ char(1) COLLATE NOCASE,
  XC char(1) COLLATE NOCASE,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSJE numeric(18,6),
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZRJE numeric(18,6),
  ZS char(1) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE SDTHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJ_3 numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  MIH int,
  MIH_1 int,
  MXH int,
  MXH_1 int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE SFKFS (
  FSDM varchar(20) COLLATE NOCASE,
  FSMC varchar(100) COLLATE NOCASE
);

CREATE TABLE ShangPin (
  SPDM varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 int,
  BYZD11 numeric(18,6),
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD14 datetime,
  BYZD15 datetime,
  BYZD16 varchar(20) COLLATE NOCASE,
  BYZD17 varchar(20) COLLATE NOCASE,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD8 int,
  BYZD9 int,
  BZDW varchar(100) COLLATE NOCASE,
  BZHU varchar(50) COLLATE NOCASE,
  BZJJ numeric(18,6),
  BZSJ numeric(18,6),
  BZSL int,
  CBJE numeric(18,6),
  cDefine1 varchar(50) COLLATE NOCASE,
  cDefine2 varchar(50) COLLATE NOCASE,
  dtDefine1 datetime,
  dtDefine2 datetime,
  DWMC varchar(100) COLLATE NOCASE,
  fDefine1 numeric(18,6),
  fDefine2 numeric(18,6),
  FJSX1 varchar(50) COLLATE NOCASE,
  FJSX10 varchar(50) COLLATE NOCASE,
  FJSX2 varchar(50) COLLATE NOCASE,
  FJSX3 varchar(50) COLLATE NOCASE,
  FJSX4 varchar(50) COLLATE NOCASE,
  FJSX5 varchar(50) COLLATE NOCASE,
  FJSX6 varchar(50) COLLATE NOCASE,
  FJSX7 varchar(50) COLLATE NOCASE,
  FJSX8 varchar(50) COLLATE NOCASE,
  FJSX9 varchar(50) COLLATE NOCASE,
  iDefine1 int,
  JJ1 numeric(18,6),
  JJ2 numeric(18,6),
  KCSL numeric(18,6),
  PIC varchar(100) COLLATE NOCASE,
  SJ1 numeric(18,6),
  SJ2 numeric(18,6),
  SJ3 numeric(18,6),
  SJ4 numeric(18,6),
  SJ5 numeric(18,6),
  SPBM varchar(20) COLLATE NOCASE,
  SPMC varchar(100) COLLATE NOCASE,
  SPTM varchar(20) COLLATE NOCASE,
  TZSY char(1) COLLATE NOCASE,
  vDefine1 varchar(50) COLLATE NOCASE,
  vDefine10 varchar(50) COLLATE NOCASE,
  vDefine2 varchar(50) COLLATE NOCASE,
  vDefine3 varchar(50) COLLATE NOCASE,
  vDefine5 varchar(50) COLLATE NOCASE,
  vDefine9 varchar(50) COLLATE NOCASE,
  ZJF varchar(20) COLLATE NOCASE,
  PRIMARY KEY (SPDM)
);

CREATE TABLE ShangPinTM (
  SPDM varchar(20) COLLATE NOCASE,
  TMID varchar(20) COLLATE NOCASE,
  bPrint bit,
  PRIMARY KEY (SPDM, TMID)
);

CREATE TABLE SPENCODESET (
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD11 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD13 varchar(20) COLLATE NOCASE,
  BYZD14 varchar(20) COLLATE NOCASE,
  BYZD15 varchar(20) COLLATE NOCASE,
  BYZD16 varchar(20) COLLATE NOCASE,
  BYZD17 varchar(20) COLLATE NOCASE,
  BYZD18 varchar(20) COLLATE NOCASE,
  BYZD19 varchar(20) COLLATE NOCASE,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD20 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BYZD7 varchar(20) COLLATE NOCASE,
  BYZD8 varchar(20) COLLATE NOCASE,
  BYZD9 varchar(20) COLLATE NOCASE,
  D1 varchar(100) COLLATE NOCASE,
  D2 varchar(100) COLLATE NOCASE,
  D3 varchar(100) COLLATE NOCASE,
  D4 varchar(100) COLLATE NOCASE,
  D5 varchar(100) COLLATE NOCASE,
  D6 varchar(100) COLLATE NOCASE,
  D7 varchar(100) COLLATE NOCASE,
  D8 varchar(100) COLLATE NOCASE,
  ID int,
  L1 int,
  L2 int,
  L3 int,
  L4 int,
  L5 int,
  L6 int,
  L7 int,
  L8 int,
  LSH int,
  QZF varchar(50) COLLATE NOCASE,
  SX1 varchar(50) COLLATE NOCASE,
  SX2 varchar(50) COLLATE NOCASE,
  SX3 varchar(50) COLLATE NOCASE,
  SX4 varchar(50) COLLATE NOCASE,
  SX7 varchar(50) COLLATE NOCASE,
  SX8 varchar(50) COLLATE NOCASE
);

CREATE TABLE SPEncodeSetLSH (
  BYZD1 float,
  LSH int,
  SX1 varchar(50) COLLATE NOCASE,
  SX2 varchar(50) COLLATE NOCASE,
  SX3 varchar(50) COLLATE NOCASE,
  SX4 varchar(50) COLLATE NOCASE,
  SX7 varchar(50) COLLATE NOCASE,
  SX8 varchar(50) COLLATE NOCASE
);

CREATE TABLE SPGG1 (
  GGDM varchar(20) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  PRIMARY KEY (GGDM, SPDM)
);

CREATE TABLE SPGG2 (
  GGDM varchar(20) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  PRIMARY KEY (GGDM, SPDM)
);

CREATE TABLE SPJHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE SPJHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE SPKCB (
  CKDM varchar(20) COLLATE NOCASE,
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SPDM varchar(20) COLLATE NOCASE
);

CREATE TABLE SPTHD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD13 numeric(18,6),
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD8 numeric(18,6),
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  JE_3 numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LLR varchar(100) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  YXRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  ZSR varchar(100) COLLATE NOCASE,
  PRIMARY KEY (DJBH)
);

CREATE TABLE SPTHDMX (
  DJBH varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  CKJ numeric(18,6),
  DJ numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  MIBH int,
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  PRIMARY KEY (DJBH, MXBH)
);

CREATE TABLE SPTPK (
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BYZD5 varchar(20) COLLATE NOCASE,
  BYZD6 varchar(20) COLLATE NOCASE,
  BZ1 varchar(100) COLLATE NOCASE,
  BZ2 varchar(100) COLLATE NOCASE,
  CJR varchar(100) COLLATE NOCASE,
  CJRQ datetime,
  GG1DM varchar(20) COLLATE NOCASE,
  ID int,
  LBDM varchar(20) COLLATE NOCASE,
  NAME varchar(100) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  XGR varchar(100) COLLATE NOCASE,
  XGRQ datetime
);

CREATE TABLE SPYCD (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SH char(1) COLLATE NOCASE,
  SHR varchar(100) COLLATE NOCASE,
  SHRQ datetime,
  SL numeric(18,6),
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  PRIMARY KEY (DJBH)
);

CREATE TABLE SPYCDMX (
  BZ varchar(100) COLLATE NOCASE,
  CKJ numeric(18,6),
  DJ numeric(18,6),
  DJBH varchar(20) COLLATE NOCASE,
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  JE numeric(18,6),
  SL numeric(18,6),
  SPDM varchar(20) COLLATE NOCASE,
  ZK numeric(18,6),
  MXBH varchar(20) COLLATE NOCASE,
  BZJE numeric(18,6)
);

CREATE TABLE SYS_ORGANIZATION (
  ORG_ID varchar(50) COLLATE NOCASE,
  ORG_UNUSED1 varchar(50) COLLATE NOCASE
);

CREATE TABLE TM (
  TMID varchar(20) COLLATE NOCASE,
  C1 varchar(100) COLLATE NOCASE,
  C2 varchar(100) COLLATE NOCASE,
  C3 varchar(100) COLLATE NOCASE,
  C4 varchar(100) COLLATE NOCASE,
  C5 varchar(100) COLLATE NOCASE,
  C6 varchar(100) COLLATE NOCASE,
  D1 varchar(100) COLLATE NOCASE,
  D2 varchar(100) COLLATE NOCASE,
  D3 varchar(100) COLLATE NOCASE,
  D4 varchar(100) COLLATE NOCASE,
  D5 varchar(100) COLLATE NOCASE,
  D6 varchar(100) COLLATE NOCASE,
  F1 varchar(100) COLLATE NOCASE,
  F2 varchar(100) COLLATE NOCASE,
  F3 varchar(100) COLLATE NOCASE,
  F4 varchar(100) COLLATE NOCASE,
  F5 varchar(100) COLLATE NOCASE,
  F6 varchar(100) COLLATE NOCASE,
  GRADE char(1) COLLATE NOCASE,
  L1 int,
  L2 int,
  L3 int,
  L4 int,
  L5 int,
  L6 int,
  LASTDEF varchar(100) COLLATE NOCASE,
  MAXLEN int,
  MINLEN int,
  MODE int,
  P1 int,
  P2 int,
  P3 int,
  P4 int,
  P5 int,
  P6 int,
  PROJECT char(1) COLLATE NOCASE,
  SEPA varchar(100) COLLATE NOCASE,
  STATE char(1) COLLATE NOCASE,
  PRIMARY KEY (TMID)
);

CREATE TABLE TMDZB (
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  SPTM varchar(20) COLLATE NOCASE
);

CREATE TABLE UR_USERS (
  USER_ACTIVE int,
  USER_ID varchar(50) COLLATE NOCASE,
  USER_LOGIN_NAME varchar(100) COLLATE NOCASE,
  USER_LOGIN_PASSWD varchar(50) COLLATE NOCASE,
  USER_NAME varchar(100) COLLATE NOCASE,
  USER_ORG_ID varchar(50) COLLATE NOCASE
);

CREATE TABLE UserAreas (
  QYDM varchar(20) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserBreeds (
  PPDM varchar(20) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserChannels (
  QDDM varchar(20) COLLATE NOCASE,
  VUSERCODE varchar(50) COLLATE NOCASE
);

CREATE TABLE UserCoop (
  USDM varchar(20) COLLATE NOCASE,
  VUSCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserCustomers (
  KHDM varchar(20) COLLATE NOCASE,
  VUSERCODE varchar(50) COLLATE NOCASE
);

CREATE TABLE UserParams (
  bAllAreas bit,
  bAllBreeds bit,
  bAllChannels bit,
  bAllCustomers bit,
  bAllStocks bit,
  bAllVendors bit,
  BYZD10 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  vDefine3 varchar(50) COLLATE NOCASE,
  vDefine9 varchar(50) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserPrice (
  bBZJJ bit,
  bBZSJ bit,
  bCBJ bit,
  bJJ1 bit,
  bJJ2 bit,
  bSJ1 bit,
  bSJ2 bit,
  bSJ3 bit,
  bSJ4 bit,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE USERSTOCKS (
  CKDM varchar(20) COLLATE NOCASE,
  IKIND int,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserStocksBrowse (
  CKDM varchar(20) COLLATE NOCASE,
  VUSERCODE varchar(50) COLLATE NOCASE
);

CREATE TABLE UserStocksBrowseAnalyse (
  CKDM varchar(20) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE UserVendors (
  GHSDM varchar(20) COLLATE NOCASE,
  vUserCode varchar(50) COLLATE NOCASE
);

CREATE TABLE XHFYD (
  BZ varchar(100) COLLATE NOCASE,
  DAYS int,
  DJBH varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FFXZ char(1) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LL char(1) COLLATE NOCASE,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE XHFYDMX (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  KMDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE XHSKD (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_3 numeric(18,6),
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  SJJE numeric(18,6),
  SYJY char(1) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE XHSKDMX (
  BYZD3 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  DJXZ varchar(4) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_2 numeric(18,6),
  LXDJ varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  RQ datetime
);

CREATE TABLE XHSKDMX1 (
  BZ varchar(100) COLLATE NOCASE,
  DJBH varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  KMDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE
);

CREATE TABLE YCJRD (
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0
);

CREATE TABLE YCJRDMX (
  DJBH varchar(20) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  CKJ numeric(18,6),
  ZK numeric(18,6),
  DJ numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  JE numeric(18,6),
  BZJE numeric(18,6),
  BZ varchar(100) COLLATE NOCASE
);

CREATE TABLE YFTZD (
  BZ varchar(100) COLLATE NOCASE,
  DAYS int,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_3 numeric(18,6),
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  YDJH varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE YHZH (
  ZHDM varchar(20) COLLATE NOCASE,
  ZHMC varchar(100) COLLATE NOCASE
);

CREATE TABLE YSEND (
  DJBH varchar(20) COLLATE NOCASE,
  BYZD1 varchar(20) COLLATE NOCASE,
  BYZD12 numeric(18,6),
  BYZD4 varchar(20) COLLATE NOCASE,
  BZ varchar(100) COLLATE NOCASE,
  BZJE numeric(18,6),
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  DM4 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JS char(1) COLLATE NOCASE,
  JSR varchar(100) COLLATE NOCASE,
  JSRQ datetime,
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  LXDJ varchar(20) COLLATE NOCASE,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_3 datetime,
  RQ_4 datetime,
  SL numeric(18,6),
  SL_1 numeric(18,6),
  SL_2 numeric(18,6),
  SL_3 numeric(18,6),
  SP char(1) COLLATE NOCASE,
  SPR varchar(100) COLLATE NOCASE,
  SPRQ datetime,
  YGDM varchar(20) COLLATE NOCASE,
  YS char(1) COLLATE NOCASE,
  YSR varchar(100) COLLATE NOCASE,
  YSRQ datetime,
  ZDR varchar(100) COLLATE NOCASE,
  BYZD9 numeric(18,6) DEFAULT 0,
  PRIMARY KEY (DJBH)
);

CREATE TABLE YSENDMX (
  DJBH varchar(20) COLLATE NOCASE,
  SPDM varchar(20) COLLATE NOCASE,
  MXBH varchar(20) COLLATE NOCASE,
  HH numeric(18,6),
  GG1DM varchar(20) COLLATE NOCASE,
  GG2DM varchar(20) COLLATE NOCASE,
  CKJ numeric(18,6),
  ZK numeric(18,6),
  DJ numeric(18,6),
  SL numeric(18,6),
  SL_1 numeric(18,6) DEFAULT 0,
  SL_2 numeric(18,6) DEFAULT 0,
  SL_3 numeric(18,6) DEFAULT 0,
  JE numeric(18,6),
  BZJE numeric(18,6),
  BZ varchar(100) COLLATE NOCASE
);

CREATE TABLE YSTZD (
  BZ varchar(100) COLLATE NOCASE,
  DAYS int,
  DJBH varchar(20) COLLATE NOCASE,
  DM1 varchar(20) COLLATE NOCASE,
  DM2 varchar(20) COLLATE NOCASE,
  FPLX char(1) COLLATE NOCASE,
  JE numeric(18,6),
  JE_1 numeric(18,6),
  JE_3 numeric(18,6),
  JZ char(1) COLLATE NOCASE,
  JZR varchar(100) COLLATE NOCASE,
  JZRQ datetime,
  QDDM varchar(20) COLLATE NOCASE,
  RQ datetime,
  RQ_4 datetime,
  YDJH varchar(20) COLLATE NOCASE,
  YGDM varchar(20) COLLATE NOCASE,
  ZDR varchar(100) COLLATE NOCASE
);

CREATE TABLE YSYF (
  DM varchar(20) COLLATE NOCASE,
  JE numeric(18,6),
  JE1 numeric(18,6),
  JE2 numeric(18,6),
  SFLX char(1) COLLATE NOCASE
);

CREATE TABLE YuanGong (
  bWorkMan bit,
  YGDM varchar(20) COLLATE NOCASE,
  YGMC varchar(100) COLLATE NOCASE
);

CREATE TABLE ZXMAIN (
  bflt4 numeric(18,6),
  BINT4 int,
  BINT5 int,
  BYZD2 varchar(20) COLLATE NOCASE,
  BYZD3 varchar(20) COLLATE NOCASE,
  BYZD4 varchar(20) COLLATE NOCASE,
  FLAG15 int,
  FLAG16 int,
  FLAG17 int,
  FLAG18 int,
  FLAG28 int,
  ID int
);

CREATE VIEW VW_PFXHMX AS
  SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '8' AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '9' AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, -M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM PFTHD H JOIN PFTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SDPHMX AS
  SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '2' AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '3' AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, -M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SPJHMX AS
  SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '0' AS djxz, H.DM1 AS DM1, H.dm2 AS dm2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, '1' AS djxz, H.DM1 AS DM1, H.dm2 AS dm2, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -M.JE AS JE, H.JZ AS jz, H.QDDM AS QDDM, H.RQ AS RQ, -M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_QDDBMX AS
  SELECT H.BZ AS BZ, M.DJ AS DJ, H.DJBH AS DJBH, H.DM1 AS DM1, M.JE AS JE, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, M.DJ AS DJ, H.DJBH AS DJBH, H.DM1 AS DM1, -M.JE AS JE, H.QDDM AS QDDM, H.RQ AS RQ, -M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS FROM QDTHD H JOIN QDTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SPYCMX AS
  SELECT M.DJ AS DJ, H.DJBH AS DJBH, H.dm1 AS dm1, H.dm2 AS dm2, M.JE AS JE, H.qddm AS qddm, H.RQ AS RQ, M.SL AS SL, M.SPDM AS SPDM, H.YGDM AS YGDM, H.YS AS YS FROM SPYCD H JOIN SPYCDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_PFXHD AS
  SELECT M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.RQ AS RQ, M.SPDM AS SPDM FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SPJHD AS
  SELECT H.RQ AS RQ, M.SPDM AS SPDM FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_DLLSDMX AS
  SELECT H.DM1 AS DM1, M.SL AS SL, M.SPDM AS SPDM FROM LSXHD H JOIN LSXHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_JHJXCMX AS
  SELECT '2' AS DJLX, M.SL AS SL3, 0 AS SL4, M.SPDM AS SPDM FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT '3' AS DJLX, 0 AS SL3, M.SL AS SL4, M.SPDM AS SPDM FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SDPHMX_A AS
  SELECT H.DM2 AS DM2, H.JE AS JE, H.QDDM AS QDDM, H.RQ AS RQ, H.SL AS SL FROM SDPHD H
  UNION ALL SELECT H.DM2 AS DM2, -(IFNULL(H.JE, 0)) AS JE, H.QDDM AS QDDM, H.RQ AS RQ, -(IFNULL(H.SL, 0)) AS SL FROM SDTHD H;

CREATE VIEW VW_PFJRDMX AS
  SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, 23 AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.JE AS JE, IFNULL(M.sl_1 * M.DJ, 0) AS JE_1, IFNULL(M.sl_2 * M.DJ, 0) AS JE_2, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_2 * M.DJ, 0)) AS JE_2N, IFNULL(M.sl_3 * M.DJ, 0) AS JE_3, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0)) AS JE_3N, NULL AS LXDM, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SL_1 AS SL_1, M.SL_2 AS SL_2, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_2, 0)) AS SL_2N, M.SL_3 AS SL_3, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0)) AS SL_3N, M.SPDM AS SPDM, NULL AS YDJH, H.YGDM AS YGDM, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM PFJRD H JOIN PFJRDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, 24 AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.JE AS JE, IFNULL(M.sl_1 * M.DJ, 0) AS JE_1, IFNULL(M.sl_2 * M.DJ, 0) AS JE_2, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_2 * M.DJ, 0)) AS JE_2N, IFNULL(M.sl_3 * M.DJ, 0) AS JE_3, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0)) AS JE_3N, NULL AS LXDM, H.QDDM AS QDDM, H.RQ AS RQ, M.SL AS SL, M.SL_1 AS SL_1, M.SL_2 AS SL_2, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_2, 0)) AS SL_2N, M.SL_3 AS SL_3, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0)) AS SL_3N, M.SPDM AS SPDM, NULL AS YDJH, H.YGDM AS YGDM, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM FTSQD H JOIN FTSQDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_SPORDER AS
  SELECT M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, 11 AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.JE AS JE, IFNULL(M.sl_1 * M.DJ, 0) AS JE_1, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_1 * M.DJ, 0)) AS JE_1N, IFNULL(M.sl_2 * M.DJ, 0) AS JE_2, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_2 * M.DJ, 0)) AS JE_2N, IFNULL(M.sl_3 * M.DJ, 0) AS JE_3, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0)) AS JE_3N, H.RQ AS RQ, H.RQ_4 AS RQ_4, M.SL AS SL, M.SL_1 AS SL_1, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_1, 0)) AS SL_1N, M.SL_2 AS SL_2, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_2, 0)) AS SL_2N, M.SL_3 AS SL_3, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0)) AS SL_3N, M.SPDM AS SPDM, NULL AS YDJH, H.YGDM AS YGDM, H.YXRQ AS YXRQ, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM JORDER H JOIN JORDERMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT M.CKJ AS CKJ, M.DJ AS DJ, H.DJBH AS DJBH, 12 AS DJXZ, H.DM1 AS DM1, H.DM2 AS DM2, M.JE AS JE, IFNULL(M.sl_1 * M.DJ, 0) AS JE_1, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_1 * M.DJ, 0)) AS JE_1N, IFNULL(M.sl_2 * M.DJ, 0) AS JE_2, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0) - IFNULL(M.sl_2 * M.DJ, 0)) AS JE_2N, IFNULL(M.sl_3 * M.DJ, 0) AS JE_3, (IFNULL(M.je, 0) - IFNULL(M.sl_3 * M.DJ, 0)) AS JE_3N, H.RQ AS RQ, H.RQ_4 AS RQ_4, M.SL AS SL, M.SL_1 AS SL_1, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_1, 0)) AS SL_1N, M.SL_2 AS SL_2, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0) - IFNULL(M.sl_2, 0)) AS SL_2N, M.SL_3 AS SL_3, (IFNULL(M.sl, 0) - IFNULL(M.sl_3, 0)) AS SL_3N, M.SPDM AS SPDM, NULL AS YDJH, H.YGDM AS YGDM, H.YXRQ AS YXRQ, H.ZDR AS ZDR, M.ZK AS ZK, NULL AS ZY FROM JTSQD H JOIN JTSQDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_CKJXCMX AS
  SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '0' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '1' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '8' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '9' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM PFTHD H JOIN PFTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '2' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '3' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS CKMC, '6' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM LSXHD H JOIN LSXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS CKMC, '7' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM LSTHD H JOIN LSTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS CKMC, '4' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS CKMC, '5' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS CKMC, 'A' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, H.YS AS QR, H.YSRQ AS qrrq, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM, H.YS AS ys FROM SPYCD H JOIN SPYCDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_DLCKJXCMX AS
  SELECT H.DM2 AS CKDM, '0' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '1' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '8' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '9' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFTHD H JOIN PFTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '2' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '3' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, '2' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, '3' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM2 AS CKDM, '4' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, '5' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, 'A' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPYCD H JOIN SPYCDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_JXCMX_CK_LS AS
  SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '商品进货单' AS DJMC, '0' AS DJXZ, H.DM1 AS DXDM, (SELECT GHSMC FROM GONGHUOSHANG WHERE GONGHUOSHANG.GHSDM = H.DM1) AS DXMC, (IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '商品退货单' AS DJMC, '1' AS DJXZ, H.DM1 AS DXDM, (SELECT GHSMC FROM GONGHUOSHANG WHERE GONGHUOSHANG.GHSDM = H.DM1) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '批发销货单' AS DJMC, '8' AS DJXZ, H.DM1 AS DXDM, (SELECT KHMC FROM KEHU WHERE KEHU.KHDM = H.DM1) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '批发退货单' AS DJMC, '9' AS DJXZ, H.DM1 AS DXDM, (SELECT KHMC FROM KEHU WHERE KEHU.KHDM = H.DM1) AS DXMC, (IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFTHD H JOIN PFTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '商店配货单' AS DJMC, '2' AS DJXZ, H.DM1 AS DXDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '商店退货单' AS DJMC, '3' AS DJXZ, H.DM1 AS DXDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS DXMC, (IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM1 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '零售销货单' AS DJMC, '6' AS DJXZ, H.DM2 AS DXDM, (SELECT KHMC FROM KEHU WHERE KEHU.KHDM = H.DM2) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSXHD H JOIN LSXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM1 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '零售退货单' AS DJMC, '7' AS DJXZ, H.DM2 AS DXDM, (SELECT KHMC FROM KEHU WHERE KEHU.KHDM = H.DM2) AS DXMC, (IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSTHD H JOIN LSTHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM2 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '渠道调拨单' AS DJMC, '4' AS DJXZ, H.DM1 AS DXDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM1) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM1 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '渠道调拨单' AS DJMC, '5' AS DJXZ, H.DM2 AS DXDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS DXMC, (IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.BZ AS BZ, H.DM1 AS ckdm, M.CKJ AS CKJ, H.DJBH AS DJBH, '商品移仓单' AS DJMC, 'A' AS DJXZ, H.DM2 AS DXDM, (SELECT CKMC FROM CangKu WHERE CangKu.CKDM = H.DM2) AS DXMC, -(IFNULL(M.JE, 0)) AS JE, H.YS AS qr, H.YSRQ AS QRRQ, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPYCD H JOIN SPYCDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_CKJXCMX_XP AS
  SELECT H.DM1 AS CKDM, '6' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSXHD H JOIN LSXHDMX M ON M.DJBH = H.DJBH
  UNION ALL SELECT H.DM1 AS CKDM, '7' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.JE, 0)) AS JE, H.RQ AS RQ, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSTHD H JOIN LSTHDMX M ON M.DJBH = H.DJBH;

CREATE VIEW VW_StorAlarm_Virtual AS
  SELECT H.CKDM AS CKDM, '-1' AS DJXZ, H.GG1DM AS GG1DM, H.GG2DM AS GG2DM, H.SL AS SL, H.SPDM AS SPDM FROM SPKCB H
  UNION ALL SELECT H.DM2 AS CKDM, '0' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPJHD H JOIN SPJHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '1' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPTHD H JOIN SPTHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '8' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFXHD H JOIN PFXHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '9' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM PFTHD H JOIN PFTHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '2' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDPHD H JOIN SDPHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '3' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SDTHD H JOIN SDTHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM1 AS CKDM, '6' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSXHD H JOIN LSXHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM1 AS CKDM, '7' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM LSTHD H JOIN LSTHDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM2 AS CKDM, '4' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM1 AS CKDM, '5' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, (IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM QDDBD H JOIN QDDBDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1'
  UNION ALL SELECT H.DM1 AS CKDM, 'A' AS DJXZ, M.GG1DM AS GG1DM, M.GG2DM AS GG2DM, -(IFNULL(M.SL, 0)) AS SL, M.SPDM AS SPDM FROM SPYCD H JOIN SPYCDMX M ON M.DJBH = H.DJBH WHERE IFNULL(H.YS, '0') <> '1';

CREATE VIEW VW_GHSYFMX AS
  SELECT H.DJBH AS DJBH, '0' AS DJXZ, H.FPLX AS FPLX, H.DM1 AS GHSDM, H.JE AS JE, H.JE AS JE1, 0 AS JE2, 0 AS JE3, H.RQ AS RQ, H.SL AS SL, H.YS AS YS FROM SPJHD H
  UNION ALL SELECT H.DJBH AS DJBH, '1' AS DJXZ, H.FPLX AS FPLX, H.DM1 AS GHSDM, -H.JE AS JE, -H.JE AS JE1, 0 AS JE2, 0 AS JE3, H.RQ AS RQ, -H.SL AS SL, H.YS AS YS FROM SPTHD H
  UNION ALL SELECT H.DJBH AS DJBH, 'A' AS DJXZ, H.FPLX AS FPLX, H.DM1 AS GHSDM, H.JE AS JE, H.JE AS JE1, 0 AS JE2, 0 AS JE3, H.RQ AS RQ, 0 AS SL, H.JZ AS YS FROM YFTZD H
  UNION ALL SELECT H.DJBH AS DJBH, 'B' AS DJXZ, H.FPLX AS FPLX, NULL AS GHSDM, H.JE AS JE, H.JE AS JE1, 0 AS JE2, 0 AS JE3, H.RQ AS RQ, 0 AS SL, H.JZ AS YS FROM JHFYD H
  UNION ALL SELECT H.DJBH AS DJBH, 'C' AS DJXZ, H.FPLX AS FPLX, H.DM1 AS GHSDM, H.JE AS JE, 0 AS JE1, H.JE AS JE2, 0 AS JE3, H.RQ AS RQ, 0 AS SL, '1' AS YS FROM JHFKD H;

CREATE VIEW VW_TM AS
  SELECT NULL AS BYZD1, H.PROJECT AS PROJECT, H.STATE AS STATE, H.TMID AS TMID FROM TM H;

-- Columns of tables that the program's start creates (ExecuteSql) but that the code also reads or writes (model
-- properties no start-up script adds): the stand-in adds them right after the program creates the table.
-- with WangPu_ParamSetting: AutoJZForYSK int NOT NULL DEFAULT 0
-- with WangPu_ParamSetting: VerifyCreditLine int NOT NULL DEFAULT 0
-- with WangPu_ParamSetting: UseFourCashier int NOT NULL DEFAULT 0
-- with WangPu_ParamSetting: AutoUpdate int NOT NULL DEFAULT 0
-- with WangPu_ParamSetting: FColorWidth int NOT NULL DEFAULT 0
-- with WangPu_ParamSetting: AlertSettlement int NOT NULL DEFAULT 0
-- with WangPu_PFTemplate: Describe varchar(100)

-- bit columns take 'True'/'False' as 1/0, as on SQL Server
CREATE TRIGGER __bit_ins_ShangPinTM_bPrint AFTER INSERT ON ShangPinTM WHEN typeof(NEW.bPrint) = 'text' BEGIN UPDATE ShangPinTM SET bPrint = CASE WHEN lower(trim(NEW.bPrint)) = 'true' THEN 1 WHEN lower(trim(NEW.bPrint)) IN ('false', '') THEN 0 ELSE NEW.bPrint END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_ShangPinTM_bPrint AFTER UPDATE OF bPrint ON ShangPinTM WHEN typeof(NEW.bPrint) = 'text' BEGIN UPDATE ShangPinTM SET bPrint = CASE WHEN lower(trim(NEW.bPrint)) = 'true' THEN 1 WHEN lower(trim(NEW.bPrint)) IN ('false', '') THEN 0 ELSE NEW.bPrint END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllAreas AFTER INSERT ON UserParams WHEN typeof(NEW.bAllAreas) = 'text' BEGIN UPDATE UserParams SET bAllAreas = CASE WHEN lower(trim(NEW.bAllAreas)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllAreas)) IN ('false', '') THEN 0 ELSE NEW.bAllAreas END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllAreas AFTER UPDATE OF bAllAreas ON UserParams WHEN typeof(NEW.bAllAreas) = 'text' BEGIN UPDATE UserParams SET bAllAreas = CASE WHEN lower(trim(NEW.bAllAreas)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllAreas)) IN ('false', '') THEN 0 ELSE NEW.bAllAreas END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllBreeds AFTER INSERT ON UserParams WHEN typeof(NEW.bAllBreeds) = 'text' BEGIN UPDATE UserParams SET bAllBreeds = CASE WHEN lower(trim(NEW.bAllBreeds)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllBreeds)) IN ('false', '') THEN 0 ELSE NEW.bAllBreeds END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllBreeds AFTER UPDATE OF bAllBreeds ON UserParams WHEN typeof(NEW.bAllBreeds) = 'text' BEGIN UPDATE UserParams SET bAllBreeds = CASE WHEN lower(trim(NEW.bAllBreeds)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllBreeds)) IN ('false', '') THEN 0 ELSE NEW.bAllBreeds END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllChannels AFTER INSERT ON UserParams WHEN typeof(NEW.bAllChannels) = 'text' BEGIN UPDATE UserParams SET bAllChannels = CASE WHEN lower(trim(NEW.bAllChannels)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllChannels)) IN ('false', '') THEN 0 ELSE NEW.bAllChannels END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllChannels AFTER UPDATE OF bAllChannels ON UserParams WHEN typeof(NEW.bAllChannels) = 'text' BEGIN UPDATE UserParams SET bAllChannels = CASE WHEN lower(trim(NEW.bAllChannels)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllChannels)) IN ('false', '') THEN 0 ELSE NEW.bAllChannels END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllCustomers AFTER INSERT ON UserParams WHEN typeof(NEW.bAllCustomers) = 'text' BEGIN UPDATE UserParams SET bAllCustomers = CASE WHEN lower(trim(NEW.bAllCustomers)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllCustomers)) IN ('false', '') THEN 0 ELSE NEW.bAllCustomers END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllCustomers AFTER UPDATE OF bAllCustomers ON UserParams WHEN typeof(NEW.bAllCustomers) = 'text' BEGIN UPDATE UserParams SET bAllCustomers = CASE WHEN lower(trim(NEW.bAllCustomers)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllCustomers)) IN ('false', '') THEN 0 ELSE NEW.bAllCustomers END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllStocks AFTER INSERT ON UserParams WHEN typeof(NEW.bAllStocks) = 'text' BEGIN UPDATE UserParams SET bAllStocks = CASE WHEN lower(trim(NEW.bAllStocks)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllStocks)) IN ('false', '') THEN 0 ELSE NEW.bAllStocks END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllStocks AFTER UPDATE OF bAllStocks ON UserParams WHEN typeof(NEW.bAllStocks) = 'text' BEGIN UPDATE UserParams SET bAllStocks = CASE WHEN lower(trim(NEW.bAllStocks)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllStocks)) IN ('false', '') THEN 0 ELSE NEW.bAllStocks END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserParams_bAllVendors AFTER INSERT ON UserParams WHEN typeof(NEW.bAllVendors) = 'text' BEGIN UPDATE UserParams SET bAllVendors = CASE WHEN lower(trim(NEW.bAllVendors)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllVendors)) IN ('false', '') THEN 0 ELSE NEW.bAllVendors END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserParams_bAllVendors AFTER UPDATE OF bAllVendors ON UserParams WHEN typeof(NEW.bAllVendors) = 'text' BEGIN UPDATE UserParams SET bAllVendors = CASE WHEN lower(trim(NEW.bAllVendors)) = 'true' THEN 1 WHEN lower(trim(NEW.bAllVendors)) IN ('false', '') THEN 0 ELSE NEW.bAllVendors END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bBZJJ AFTER INSERT ON UserPrice WHEN typeof(NEW.bBZJJ) = 'text' BEGIN UPDATE UserPrice SET bBZJJ = CASE WHEN lower(trim(NEW.bBZJJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bBZJJ)) IN ('false', '') THEN 0 ELSE NEW.bBZJJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bBZJJ AFTER UPDATE OF bBZJJ ON UserPrice WHEN typeof(NEW.bBZJJ) = 'text' BEGIN UPDATE UserPrice SET bBZJJ = CASE WHEN lower(trim(NEW.bBZJJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bBZJJ)) IN ('false', '') THEN 0 ELSE NEW.bBZJJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bBZSJ AFTER INSERT ON UserPrice WHEN typeof(NEW.bBZSJ) = 'text' BEGIN UPDATE UserPrice SET bBZSJ = CASE WHEN lower(trim(NEW.bBZSJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bBZSJ)) IN ('false', '') THEN 0 ELSE NEW.bBZSJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bBZSJ AFTER UPDATE OF bBZSJ ON UserPrice WHEN typeof(NEW.bBZSJ) = 'text' BEGIN UPDATE UserPrice SET bBZSJ = CASE WHEN lower(trim(NEW.bBZSJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bBZSJ)) IN ('false', '') THEN 0 ELSE NEW.bBZSJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bCBJ AFTER INSERT ON UserPrice WHEN typeof(NEW.bCBJ) = 'text' BEGIN UPDATE UserPrice SET bCBJ = CASE WHEN lower(trim(NEW.bCBJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bCBJ)) IN ('false', '') THEN 0 ELSE NEW.bCBJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bCBJ AFTER UPDATE OF bCBJ ON UserPrice WHEN typeof(NEW.bCBJ) = 'text' BEGIN UPDATE UserPrice SET bCBJ = CASE WHEN lower(trim(NEW.bCBJ)) = 'true' THEN 1 WHEN lower(trim(NEW.bCBJ)) IN ('false', '') THEN 0 ELSE NEW.bCBJ END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bJJ1 AFTER INSERT ON UserPrice WHEN typeof(NEW.bJJ1) = 'text' BEGIN UPDATE UserPrice SET bJJ1 = CASE WHEN lower(trim(NEW.bJJ1)) = 'true' THEN 1 WHEN lower(trim(NEW.bJJ1)) IN ('false', '') THEN 0 ELSE NEW.bJJ1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bJJ1 AFTER UPDATE OF bJJ1 ON UserPrice WHEN typeof(NEW.bJJ1) = 'text' BEGIN UPDATE UserPrice SET bJJ1 = CASE WHEN lower(trim(NEW.bJJ1)) = 'true' THEN 1 WHEN lower(trim(NEW.bJJ1)) IN ('false', '') THEN 0 ELSE NEW.bJJ1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bJJ2 AFTER INSERT ON UserPrice WHEN typeof(NEW.bJJ2) = 'text' BEGIN UPDATE UserPrice SET bJJ2 = CASE WHEN lower(trim(NEW.bJJ2)) = 'true' THEN 1 WHEN lower(trim(NEW.bJJ2)) IN ('false', '') THEN 0 ELSE NEW.bJJ2 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bJJ2 AFTER UPDATE OF bJJ2 ON UserPrice WHEN typeof(NEW.bJJ2) = 'text' BEGIN UPDATE UserPrice SET bJJ2 = CASE WHEN lower(trim(NEW.bJJ2)) = 'true' THEN 1 WHEN lower(trim(NEW.bJJ2)) IN ('false', '') THEN 0 ELSE NEW.bJJ2 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bSJ1 AFTER INSERT ON UserPrice WHEN typeof(NEW.bSJ1) = 'text' BEGIN UPDATE UserPrice SET bSJ1 = CASE WHEN lower(trim(NEW.bSJ1)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ1)) IN ('false', '') THEN 0 ELSE NEW.bSJ1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bSJ1 AFTER UPDATE OF bSJ1 ON UserPrice WHEN typeof(NEW.bSJ1) = 'text' BEGIN UPDATE UserPrice SET bSJ1 = CASE WHEN lower(trim(NEW.bSJ1)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ1)) IN ('false', '') THEN 0 ELSE NEW.bSJ1 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bSJ2 AFTER INSERT ON UserPrice WHEN typeof(NEW.bSJ2) = 'text' BEGIN UPDATE UserPrice SET bSJ2 = CASE WHEN lower(trim(NEW.bSJ2)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ2)) IN ('false', '') THEN 0 ELSE NEW.bSJ2 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bSJ2 AFTER UPDATE OF bSJ2 ON UserPrice WHEN typeof(NEW.bSJ2) = 'text' BEGIN UPDATE UserPrice SET bSJ2 = CASE WHEN lower(trim(NEW.bSJ2)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ2)) IN ('false', '') THEN 0 ELSE NEW.bSJ2 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bSJ3 AFTER INSERT ON UserPrice WHEN typeof(NEW.bSJ3) = 'text' BEGIN UPDATE UserPrice SET bSJ3 = CASE WHEN lower(trim(NEW.bSJ3)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ3)) IN ('false', '') THEN 0 ELSE NEW.bSJ3 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bSJ3 AFTER UPDATE OF bSJ3 ON UserPrice WHEN typeof(NEW.bSJ3) = 'text' BEGIN UPDATE UserPrice SET bSJ3 = CASE WHEN lower(trim(NEW.bSJ3)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ3)) IN ('false', '') THEN 0 ELSE NEW.bSJ3 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_UserPrice_bSJ4 AFTER INSERT ON UserPrice WHEN typeof(NEW.bSJ4) = 'text' BEGIN UPDATE UserPrice SET bSJ4 = CASE WHEN lower(trim(NEW.bSJ4)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ4)) IN ('false', '') THEN 0 ELSE NEW.bSJ4 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_UserPrice_bSJ4 AFTER UPDATE OF bSJ4 ON UserPrice WHEN typeof(NEW.bSJ4) = 'text' BEGIN UPDATE UserPrice SET bSJ4 = CASE WHEN lower(trim(NEW.bSJ4)) = 'true' THEN 1 WHEN lower(trim(NEW.bSJ4)) IN ('false', '') THEN 0 ELSE NEW.bSJ4 END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_ins_YuanGong_bWorkMan AFTER INSERT ON YuanGong WHEN typeof(NEW.bWorkMan) = 'text' BEGIN UPDATE YuanGong SET bWorkMan = CASE WHEN lower(trim(NEW.bWorkMan)) = 'true' THEN 1 WHEN lower(trim(NEW.bWorkMan)) IN ('false', '') THEN 0 ELSE NEW.bWorkMan END WHERE rowid = NEW.rowid; END;
CREATE TRIGGER __bit_upd_YuanGong_bWorkMan AFTER UPDATE OF bWorkMan ON YuanGong WHEN typeof(NEW.bWorkMan) = 'text' BEGIN UPDATE YuanGong SET bWorkMan = CASE WHEN lower(trim(NEW.bWorkMan)) = 'true' THEN 1 WHEN lower(trim(NEW.bWorkMan)) IN ('false', '') THEN 0 ELSE NEW.bWorkMan END WHERE rowid = NEW.rowid; END;
