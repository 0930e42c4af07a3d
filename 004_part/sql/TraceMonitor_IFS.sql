-- TraceMonitor_IFS: the sessions, features and exceptions that TraceMonitor records.
IF DB_ID('TraceMonitor_IFS') IS NULL
    CREATE DATABASE TraceMonitor_IFS;
GO
USE TraceMonitor_IFS;
GO

CREATE TABLE TrackUser (
    ID                     int IDENTITY(1,1) PRIMARY KEY,
    ProductName            varchar(255) NULL,
    ProductVersion         varchar(255) NULL,
    CompanyName            varchar(255) NULL,
    FittingSoftwareName    varchar(255) NULL,
    NoahModule             bit NULL,
    OSVersion              varchar(255) NULL,
    PrimaryMonitorSize     varchar(255) NULL,
    MonitorCount           int NULL,
    Is64BitOperatingSystem bit NULL,
    UserName               varchar(255) NULL,
    MachineName            varchar(255) NULL,
    ProcessorCount         int NULL,
    SystemPageSize         int NULL,
    TotalPhysicalMemory    int NULL,
    Network                int NULL,
    MouseButtonsSwapped    bit NULL,
    HasShutdownStarted     bit NULL,
    InstalledUICulture     varchar(255) NULL,
    CurrentUICulture       varchar(255) NULL,
    CurrentCulture         varchar(255) NULL,
    SessionStart           datetime NULL,
    SessionStop            datetime NULL
);
GO

CREATE TABLE TrackFeature (
    ID      int IDENTITY(1,1) PRIMARY KEY,
    UserID  int NOT NULL,
    Capture varchar(255) NULL,
    Feature varchar(255) NULL,
    Value   varchar(max) NULL
);
GO

CREATE TABLE TrackException (
    ID             int IDENTITY(1,1) PRIMARY KEY,
    UserID         int NOT NULL,
    HResult        int NULL,
    Message        varchar(max) NULL,
    Source         varchar(max) NULL,
    TargetSite     varchar(max) NULL,
    StackTrace     varchar(max) NULL,
    InnerException varchar(max) NULL
);
GO

CREATE PROCEDURE sp_InsTrackUser
    @ProductName varchar(255), @ProductVersion varchar(255), @CompanyName varchar(255),
    @FittingSoftwareName varchar(255), @NoahModule bit, @OSVersion varchar(255),
    @PrimaryMonitorSize varchar(255), @MonitorCount int, @Is64BitOperatingSystem bit,
    @UserName varchar(255), @MachineName varchar(255), @ProcessorCount int, @SystemPageSize int,
    @TotalPhysicalMemory int, @Network int, @MouseButtonsSwapped bit, @HasShutdownStarted bit,
    @InstalledUICulture varchar(255), @CurrentUICulture varchar(255), @CurrentCulture varchar(255),
    @SessionStart datetime
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO TrackUser (ProductName, ProductVersion, CompanyName, FittingSoftwareName, NoahModule,
        OSVersion, PrimaryMonitorSize, MonitorCount, Is64BitOperatingSystem, UserName, MachineName,
        ProcessorCount, SystemPageSize, TotalPhysicalMemory, Network, MouseButtonsSwapped,
        HasShutdownStarted, InstalledUICulture, CurrentUICulture, CurrentCulture, SessionStart)
    VALUES (@ProductName, @ProductVersion, @CompanyName, @FittingSoftwareName, @NoahModule,
        @OSVersion, @PrimaryMonitorSize, @MonitorCount, @Is64BitOperatingSystem, @UserName, @MachineName,
        @ProcessorCount, @SystemPageSize, @TotalPhysicalMemory, @Network, @MouseButtonsSwapped,
        @HasShutdownStarted, @InstalledUICulture, @CurrentUICulture, @CurrentCulture, @SessionStart);
    SELECT CAST(SCOPE_IDENTITY() AS int) AS IdentityID;
END
GO

CREATE PROCEDURE sp_UpdTrackUser
    @ID int, @SessionStop datetime
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE TrackUser SET SessionStop = @SessionStop WHERE ID = @ID;
END
GO

CREATE PROCEDURE sp_InsTrackFeature
    @UserID int, @Capture varchar(255), @Feature varchar(255), @Value varchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO TrackFeature (UserID, Capture, Feature, Value)
    VALUES (@UserID, @Capture, @Feature, @Value);
END
GO

CREATE PROCEDURE sp_InsTrackException
    @UserID int, @HResult int, @Message varchar(max), @Source varchar(max),
    @TargetSite varchar(max), @StackTrace varchar(max), @InnerException varchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO TrackException (UserID, HResult, Message, Source, TargetSite, StackTrace, InnerException)
    VALUES (@UserID, @HResult, @Message, @Source, @TargetSite, @StackTrace, @InnerException);
END
GO
