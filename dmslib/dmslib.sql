-- Tables of the DMS database (run by dmslib.DB in the database named by MainData.SQLDatabaseName).
-- One batch, safe to run again: creates what is missing and returns how many objects it created.
-- Data tables (one per job and unit: Id, DateTime, [channel], [channel_1]) are created by the code.
DECLARE @changed INT = 0;

IF OBJECT_ID('dbo.JobList', 'U') IS NULL
BEGIN
    CREATE TABLE dbo.JobList (
        Id INT IDENTITY(1,1) PRIMARY KEY,
        Identifier NVARCHAR(15) NOT NULL UNIQUE,
        Name NVARCHAR(255) NULL,
        StartJob DATETIME NULL,
        StopJob DATETIME NULL,
        JobType INT NOT NULL DEFAULT 0,
        DataSize FLOAT NULL);
    SET @changed += 1;
END
IF COL_LENGTH('dbo.JobList', 'JobType') IS NULL
BEGIN
    ALTER TABLE dbo.JobList ADD JobType INT NOT NULL DEFAULT 0;
    SET @changed += 1;
END
IF COL_LENGTH('dbo.JobList', 'DataSize') IS NULL
BEGIN
    ALTER TABLE dbo.JobList ADD DataSize FLOAT NULL;
    SET @changed += 1;
END

IF OBJECT_ID('dbo.JobUnits', 'U') IS NULL
BEGIN
    CREATE TABLE dbo.JobUnits (
        Id INT IDENTITY(1,1) PRIMARY KEY,
        Identifier NVARCHAR(15) NOT NULL,
        Connection NVARCHAR(100) NOT NULL,
        Name NVARCHAR(255) NULL,
        NameUser NVARCHAR(255) NULL,
        Manufacturer NVARCHAR(255) NULL,
        ConnectionType NVARCHAR(100) NULL);
    SET @changed += 1;
END

IF OBJECT_ID('dbo.JobChannels', 'U') IS NULL
BEGIN
    CREATE TABLE dbo.JobChannels (
        Id INT IDENTITY(1,1) PRIMARY KEY,
        Identifier NVARCHAR(15) NOT NULL,
        UnitConnection NVARCHAR(100) NOT NULL,
        Name NVARCHAR(126) NOT NULL,
        NameUser NVARCHAR(255) NULL,
        Translations NVARCHAR(MAX) NULL,
        Unit NVARCHAR(50) NULL,
        Parameters NVARCHAR(MAX) NULL);
    SET @changed += 1;
END

IF OBJECT_ID('dbo.JobEvents', 'U') IS NULL
BEGIN
    CREATE TABLE dbo.JobEvents (
        Id INT IDENTITY(1,1) PRIMARY KEY,
        Identifier NVARCHAR(15) NOT NULL,
        Datetime DATETIME NOT NULL,
        ModificationDateTimeUTC DATETIME NOT NULL,
        Text NVARCHAR(MAX) NULL,
        SenderName NVARCHAR(255) NULL,
        TypeOfEvent INT NOT NULL DEFAULT 0,
        EventState INT NOT NULL DEFAULT 0,
        Deleted BIT NOT NULL DEFAULT 0,
        IsReadOnly BIT NOT NULL DEFAULT 0);
    SET @changed += 1;
END

IF OBJECT_ID('dbo.JobProperties', 'U') IS NULL
BEGIN
    CREATE TABLE dbo.JobProperties (
        ID INT IDENTITY(1,1) PRIMARY KEY,
        Identifier NVARCHAR(15) NOT NULL,
        PropertyName NVARCHAR(255) NOT NULL,
        PropertyValue NVARCHAR(MAX) NULL,
        PropertyKey NVARCHAR(255) NULL,
        ModificationDateTimeUTC DATETIME NOT NULL DEFAULT GETUTCDATE());
    SET @changed += 1;
END

SELECT @changed;
