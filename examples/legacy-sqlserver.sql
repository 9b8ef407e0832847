-- The sample legacy AutoTraq 2 database of legacy-access.sql in its SQL Server form (other column
-- names, SQL Server types), as a database file for the SQL Server stand-in:
--   sqlite3 data/AutoTraq2.db < examples/legacy-sqlserver.sql
CREATE TABLE Users (UserID smallint NOT NULL PRIMARY KEY, UserName nvarchar(50), StartDate int,
  EndDate int, Deleted tinyint NOT NULL, Address nvarchar(50), City nvarchar(50), Zip nvarchar(10), Phone nvarchar(20));
INSERT INTO Users VALUES (1, 'john smith', 8640000, 0, 0, '1 Main St', 'Springfield', '12345', '555-0100'),
  (2, 'mary ann jones', NULL, 34560000, 0, NULL, NULL, NULL, NULL),
  (3, 'bob', 0, NULL, 1, '9 Elm St', 'Shelbyville', '54321', NULL);

CREATE TABLE Supervisors (SupervisorID smallint NOT NULL PRIMARY KEY, SupervisorName nvarchar(50) NOT NULL,
  Password nvarchar(50) NOT NULL, Deleted tinyint NOT NULL, KeyCatID int, AddKey tinyint NOT NULL,
  ModifyKey tinyint NOT NULL, DelKey tinyint NOT NULL, ModifyUser tinyint NOT NULL, DelUser tinyint NOT NULL,
  ImportBarCode nvarchar(50), ModifyLock tinyint NOT NULL, DelLock tinyint NOT NULL, Opt1 int);
INSERT INTO Supervisors VALUES (1, 'alice boss', 'secret', 0, 4, 1, 1, 0, 0, 1, '', 0, 0, 0),
  (2, 'carl chief', 'secret', 1, 5, 0, 0, 0, 0, 0, '', 1, 1, 0);

CREATE TABLE KeyCategory (KeyCatID int NOT NULL PRIMARY KEY, CatName nvarchar(50) NOT NULL,
  CatDescription nvarchar(100), Deleted tinyint NOT NULL);
INSERT INTO KeyCategory VALUES (1, 'Route', 'Route keys', 0), (2, 'Zone', 'Zone keys', 0), (3, 'Service', NULL, 0),
  (4, 'Supervisor', 'Supervisor keys', 0), (5, 'Vendors', 'Added by a user', 0), (6, 'Retired', 'No longer used', 1);

CREATE TABLE Keys (KeyID bigint NOT NULL PRIMARY KEY, KeyCatID int, UserID smallint, SupervisorID smallint,
  Route int, AccessesPerDay int, AccessesTotal int, ValidDays int, StartHour tinyint, StopHour tinyint,
  ValidDOW tinyint NOT NULL, Changed tinyint, LastRefreshed int, LastChanged int, Deleted tinyint NOT NULL,
  KVersion int, LowBat int);
INSERT INTO Keys VALUES (1970329131942889, 1, 1, 1, 12, 5, 100, 30, 6, 18, 62, 0, 5000000, 4000000, 0, 3, 2),
  (1971432938538961, 5, 2, 1, 3, 2, 399, 0, 0, 23, 127, 1, 0, 4500000, 0, 4, 0);

CREATE TABLE KeyHistory (KeyID bigint NOT NULL, UserID smallint, SupervisorID smallint, Route int,
  AccessesPerDay int, AccessesTotal int, ValidDays int, StartHour tinyint, StopHour tinyint,
  ValidDOW tinyint NOT NULL, ChangedDate int, Deleted tinyint NOT NULL, KeyCatID int);
INSERT INTO KeyHistory VALUES (1970329131942889, 1, 1, 11, 4, 100, 30, 6, 18, 62, 3000000, 0, 1),
  (1970329131942889, 1, 1, 12, 5, 100, 30, 6, 18, 62, 4000000, 1, 1),
  (1971432938538961, 2, 1, 3, 2, 399, 0, 0, 23, 127, 4500000, 0, 5);

CREATE TABLE Locks (LockID int NOT NULL PRIMARY KEY, AssetNumber nvarchar(50), CustomerNumber nvarchar(50),
  RKey bigint, ZKey bigint, SalesRoute int, ZoneRoute int, Address nvarchar(50), City nvarchar(50),
  State nvarchar(20), Location nvarchar(50), Deleted tinyint, DateInService int);
INSERT INTO Locks VALUES (16777317, 'A-100', '1', 1970329131942889, 1971432938538961, 12, 3, '1 Main St', 'Springfield', 'IL', 'Back office', 0, 3000000),
  (102, NULL, 'C-77', 1970329131942889, NULL, 12, NULL, '5 Oak Ave', 'Springfield', 'IL', 'Vending 7', 0, 3500000),
  (103, 'A-103', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 1, NULL);

CREATE TABLE Stations (CradleID int NOT NULL PRIMARY KEY, CradleLabel nvarchar(20) NOT NULL, SoftLabel nvarchar(20) NOT NULL,
  MachineID nvarchar(50) NOT NULL, StationName nvarchar(50) NOT NULL, PurgeStation tinyint, TimeOffset int,
  Unattended tinyint, DisableDate int, ArchivePath nvarchar(260), DaysToPurge int, AssignedSup smallint, AutoPrint tinyint);
INSERT INTO Stations VALUES (1, 'CR-1', 'SW 2.1', 'MACHINE-01', 'Front Office', 0, 0, 1, 0, 'C:\Archive', 30, 1, 0);
