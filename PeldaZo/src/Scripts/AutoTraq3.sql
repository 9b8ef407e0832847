-- The AutoTraq 3 database as BrideTra administers it: instances with their default fob settings
-- and fob categories, administrators with their credentials, the primary administrator of each
-- instance (Guid.Empty for the global administrators) and the users' history.
-- Run it once, with Run Script, in an empty database.
CREATE TABLE Instances (
	InstanceID uniqueidentifier NOT NULL PRIMARY KEY,
	InstanceName nvarchar(100) NOT NULL,
	DateCreated datetimeoffset NOT NULL
)
GO
CREATE TABLE DefaultFobSettings (
	InstanceID uniqueidentifier NOT NULL PRIMARY KEY,
	ConstraintsMode nvarchar(20) NOT NULL,
	AccessesPerDay int NOT NULL,
	StartHour tinyint NOT NULL,
	StopHour tinyint NOT NULL,
	ValidDays int NOT NULL,
	ValidDOW tinyint NOT NULL
)
GO
CREATE TABLE FobCategories (
	InstanceID uniqueidentifier NOT NULL,
	CategoryID int NOT NULL,
	CategoryName nvarchar(50) NOT NULL,
	UserAdded bit NOT NULL,
	PRIMARY KEY (InstanceID, CategoryID)
)
GO
CREATE TABLE Users (
	UserID uniqueidentifier NOT NULL PRIMARY KEY,
	InstanceID uniqueidentifier NOT NULL,
	UserType int NOT NULL,
	FirstName nvarchar(50) NOT NULL,
	LastName nvarchar(50) NOT NULL,
	Email nvarchar(100) NOT NULL,
	Username nvarchar(50) NOT NULL,
	PasswordHash varbinary(64) NOT NULL,
	PasswordHashMode nvarchar(10) NOT NULL,
	PasswordHashSalt varbinary(64) NOT NULL,
	PasswordHashIterations int NOT NULL,
	RequiresPasswordChange bit NOT NULL,
	DateCreated datetimeoffset NOT NULL,
	DateDeleted datetimeoffset NULL
)
GO
CREATE TABLE PrimaryAdmins (
	InstanceID uniqueidentifier NOT NULL PRIMARY KEY,
	UserID uniqueidentifier NOT NULL
)
GO
CREATE TABLE UserHistory (
	HistoryID uniqueidentifier NOT NULL PRIMARY KEY,
	InstanceID uniqueidentifier NOT NULL,
	UserID uniqueidentifier NOT NULL,
	PasswordChanged bit NOT NULL,
	DetailsChanged bit NOT NULL,
	Deleted bit NOT NULL,
	Description nvarchar(200) NOT NULL,
	DateRecorded datetimeoffset NOT NULL
)
GO
