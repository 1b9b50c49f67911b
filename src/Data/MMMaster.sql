-- Creates the MMMaster database that Variables.connectionString names, with the tables that
-- the Error Logs window (LogSystemErrors, SysLogMessagesReadWrite) reads.
-- Run against the instance: sqlcmd -S localhost\SQLEXPRESSMM -E -i src\Data\MMMaster.sql
IF DB_ID(N'MMMaster') IS NULL
    CREATE DATABASE [MMMaster];
GO

USE [MMMaster];
GO

CREATE TABLE [dbo].[RefApplication] (
    [ApplicationId]   smallint      NOT NULL PRIMARY KEY,
    [ApplicationName] nvarchar(100) NOT NULL
);

CREATE TABLE [dbo].[RefApplicationExecutable] (
    [ApplicationId]  smallint      NOT NULL,
    [ExecutableId]   smallint      NOT NULL,
    [ExecutableName] nvarchar(100) NOT NULL,
    PRIMARY KEY ([ApplicationId], [ExecutableId])
);

CREATE TABLE [dbo].[SysLogMessages] (
    [CompanyId]     int           NOT NULL,
    [ApplicationId] smallint      NOT NULL,
    [ExecutableId]  smallint      NOT NULL,
    [CreateDate]    datetime      NOT NULL,
    [RunSession]    datetime      NOT NULL,
    [Version]       nvarchar(20)  NOT NULL,
    [Location]      nvarchar(100) NOT NULL,
    [SubLocation]   nvarchar(100) NOT NULL,
    [Message]       nvarchar(max) NOT NULL,
    [ExceptionInd]  bit           NOT NULL,
    [SystemOnlyInd] bit           NOT NULL
);
GO
