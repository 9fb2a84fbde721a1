CREATE TABLE [ZP_PROPS](
  [_KEY] VARCHAR(64) PRIMARY KEY NOT NULL,
  [_BLOB] BLOB,
  [_INT] BIGINT,
  [_TEXT] TEXT,
  [_DATE] DATETIME);
CREATE TABLE [ByteArray](
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Value] BLOB);
CREATE TABLE [Person](
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [IsMember] BIT NOT NULL DEFAULT 1,
  [Relationship] INT NOT NULL DEFAULT 0,
  [Name] VARCHAR(20),
  [PuMing] VARCHAR(20) NOT NULL,
  [Gender] INT,
  [Ordinal] INT NOT NULL DEFAULT 0,
  [Status] INT NOT NULL DEFAULT 0,
  [BirthDateFmt] INT,
  [BirthDate] VARCHAR(50),
  [DeathDateFmt] INT,
  [DeathDate] VARCHAR(50),
  [Description] VARCHAR(1024),
  [Annotation] VARCHAR(255),
  [Appendix] VARCHAR(1024),
  [History] VARCHAR(1024),
  [AvatarId] INT,
  [UniqueId] TEXT,
  [Level] INT,
  [Options] INT,
  [Pendant] INT,
  [HangNo] INT,
  [HangName] VARCHAR(32),
  [BranchTitle] VARCHAR(100),
  [ChildSuffix] VARCHAR(255),
  [ParentId] INT,
  [MotherId] INT,
  [Village] VARCHAR(100),
  [OwnerId] INT);
CREATE INDEX [IX_Person_ParentId] ON [Person]([ParentId]);
CREATE INDEX [IX_Person_OwnerId] ON [Person]([OwnerId]);
CREATE TABLE [Photo](
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OwnerId] INT,
  [Name] VARCHAR(255) NOT NULL,
  [Memo] VARCHAR(255),
  [Created] DATETIME NOT NULL,
  [ContentId] INT NOT NULL);
CREATE INDEX [IX_Photo_OwnerId] ON [Photo]([OwnerId]);
-- The cascades mapped in GenealogyDbContext: deleting a person deletes its children and spouses,
-- all the way down, and their photos, and clears MotherId where it named one of them. Connections
-- run with foreign keys off, so a trigger does it. It stays on one line, because a line ending
-- in a semicolon ends a statement.
CREATE TRIGGER [Person_Delete] AFTER DELETE ON [Person] BEGIN UPDATE [Person] SET [MotherId]=NULL WHERE [MotherId] IN (WITH RECURSIVE [d]([Id]) AS (SELECT old.[Id] UNION SELECT [p].[Id] FROM [Person] [p], [d] WHERE [p].[ParentId]=[d].[Id] OR [p].[OwnerId]=[d].[Id]) SELECT [Id] FROM [d]); DELETE FROM [Photo] WHERE [OwnerId] IN (WITH RECURSIVE [d]([Id]) AS (SELECT old.[Id] UNION SELECT [p].[Id] FROM [Person] [p], [d] WHERE [p].[ParentId]=[d].[Id] OR [p].[OwnerId]=[d].[Id]) SELECT [Id] FROM [d]); DELETE FROM [Person] WHERE [Id] IN (WITH RECURSIVE [d]([Id]) AS (SELECT old.[Id] UNION SELECT [p].[Id] FROM [Person] [p], [d] WHERE [p].[ParentId]=[d].[Id] OR [p].[OwnerId]=[d].[Id]) SELECT [Id] FROM [d]); END;
