-- A small legacy AutoTraq 2 database in its Access form, for the import example:
--   sqlite3 examples/legacy.mdb < examples/legacy-access.sql
-- Dates are seconds after 2000-01-01 00:00. A KeyID is 8 little-endian bytes: key code (4),
-- fob type (1: route, 2: zone), key index, distributor number (2). A LockID's top byte 1 marks a
-- fob safe.
CREATE TABLE Users (UserID SMALLINT PRIMARY KEY, UserName TEXT, StartDate INT, EndDate INT,
  Deleted BIT, Address TEXT, City TEXT, Zip TEXT, Phone TEXT);
INSERT INTO Users VALUES (1, 'john smith', 8640000, 0, 0, '1 Main St', 'Springfield', '12345', '555-0100');
INSERT INTO Users VALUES (2, 'mary ann jones', 0, 34560000, 0, NULL, NULL, NULL, NULL);
INSERT INTO Users VALUES (3, 'bob', 0, 0, 1, '9 Elm St', 'Shelbyville', '54321', NULL);

CREATE TABLE Supervisors (SupervisorID SMALLINT PRIMARY KEY, SupervisorName TEXT, Password TEXT,
  Deleted BIT, KeyCatID INT, AddKey BIT, ModifyKey BIT, DelKey BIT, ModifyUser BIT, DelUser BIT,
  ImportBarCode TEXT, ModifyLock BIT, DelLock BIT, Opt1 INT);
INSERT INTO Supervisors VALUES (1, 'alice boss', 'secret', 0, 4, 1, 1, 0, 0, 1, '', 0, 0, 0);
INSERT INTO Supervisors VALUES (2, 'carl chief', 'secret', 1, 5, 0, 0, 0, 0, 0, '', 1, 1, 0);

CREATE TABLE KeyCategory (KeyCatID INT PRIMARY KEY, KeyCatName TEXT, CatDescription TEXT, Deleted BIT);
INSERT INTO KeyCategory VALUES (1, 'Route', 'Route keys', 0);
INSERT INTO KeyCategory VALUES (2, 'Zone', 'Zone keys', 0);
INSERT INTO KeyCategory VALUES (3, 'Service', NULL, 0);
INSERT INTO KeyCategory VALUES (4, 'Supervisor', 'Supervisor keys', 0);
INSERT INTO KeyCategory VALUES (5, 'Vendors', 'Added by a user', 0);
INSERT INTO KeyCategory VALUES (6, 'Retired', 'No longer used', 1);

CREATE TABLE Keys (KeyID BIGINT PRIMARY KEY, KeyCatID INT, UserID SMALLINT, SupervisorID SMALLINT,
  Route INT, AccessesPerDay INT, AccessesTotal INT, ValidDays INT, StartHour TINYINT, StopHour TINYINT,
  ValidDOW TINYINT, Changed BIT, LastRefresh INT, LastChanged INT, Deleted BIT, KVersion INT, LowBat INT);
-- Route key 1001, distributor 7, refreshed; zone key 2001 with 399 total accesses, never refreshed.
INSERT INTO Keys VALUES (1970329131942889, 1, 1, 1, 12, 5, 100, 30, 6, 18, 62, 0, 5000000, 4000000, 0, 3, 2);
INSERT INTO Keys VALUES (1971432938538961, 5, 2, 1, 3, 2, 399, 0, 0, 23, 127, 1, 0, 4500000, 0, 4, 0);

CREATE TABLE KeyHistory (KeyID BIGINT, UserID SMALLINT, SupervisorID SMALLINT, Route INT,
  AccessesPerDay INT, AccessesTotal INT, ValidDays INT, StartHour TINYINT, StopHour TINYINT,
  ValidDOW TINYINT, ChangedDate INT, Deleted BIT, KeyCatID INT);
INSERT INTO KeyHistory VALUES (1970329131942889, 1, 1, 11, 4, 100, 30, 6, 18, 62, 3000000, 0, 1);
INSERT INTO KeyHistory VALUES (1970329131942889, 1, 1, 12, 5, 100, 30, 6, 18, 62, 4000000, 1, 1);
INSERT INTO KeyHistory VALUES (1971432938538961, 2, 1, 3, 2, 399, 0, 0, 23, 127, 4500000, 0, 5);

CREATE TABLE Locks (LockID INT PRIMARY KEY, AssetNumber TEXT, CustomerNumber TEXT, RKey BIGINT,
  ZKey BIGINT, SalesRoute INT, ZoneRoute INT, Address TEXT, City TEXT, State TEXT, Location TEXT,
  Deleted BIT, DateInService INT);
-- A fob safe (its CustomerNumber is supervisor 1), an ordinary lock, a deleted lock.
INSERT INTO Locks VALUES (16777317, 'A-100', '1', 1970329131942889, 1971432938538961, 12, 3, '1 Main St', 'Springfield', 'IL', 'Back office', 0, 3000000);
INSERT INTO Locks VALUES (102, 'no asset', 'C-77', 1970329131942889, 0, 12, 0, '5 Oak Ave', 'Springfield', 'IL', 'Vending 7', 0, 3500000);
INSERT INTO Locks VALUES (103, 'A-103', '', 0, 0, 0, 0, NULL, NULL, NULL, NULL, 1, 0);

CREATE TABLE Stations (CradleID INT PRIMARY KEY, CradleLabel TEXT, SoftLabel TEXT, MachineID TEXT,
  StationName TEXT, PurgeStation BIT, TimeOffset INT, Unattended BIT, DisableDate INT,
  ArchivePath TEXT, DaysToPurge INT, AssignedSup SMALLINT, AutoPrint BIT);
INSERT INTO Stations VALUES (1, 'CR-1', 'SW 2.1', 'MACHINE-01', 'Front Office', 0, 0, 1, 0, 'C:\Archive', 30, 1, 0);
