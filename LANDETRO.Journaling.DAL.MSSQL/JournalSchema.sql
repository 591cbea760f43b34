-- Journal schema for SQL Server: the tables the archiver journals into and every procedure
-- that SQLServerDAL calls. Batches are separated by GO; Global.DBSchemaAction runs them.
-- arc_add.type: 0 from, 1 to, 2 cc. arc_bodies.type: 1 text, 2 HTML.
-- MessagesSelect lists a thread newest first, so GetMessages meets each reply before the parent
-- whose removal takes the replies with it.
CREATE TABLE arc (
	id float NOT NULL PRIMARY KEY,
	parent_id float NULL,
	thread_id nvarchar(255) NULL,
	message_id nvarchar(255) NULL,
	[date] datetime NULL,
	full_subject nvarchar(255) NULL,
	clean_subject nvarchar(255) NULL,
	recipients nvarchar(max) NULL,
	[size] int NULL,
	inet_headers nvarchar(max) NULL,
	encrypted bit NOT NULL DEFAULT 0,
	signed bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE arc_add (
	id float NOT NULL,
	email nvarchar(255) NOT NULL,
	type int NOT NULL
)
GO
CREATE TABLE arc_att (
	id float NOT NULL,
	att_id int NOT NULL,
	FileName nvarchar(255) NULL,
	[size] int NULL,
	compressed bit NOT NULL DEFAULT 0,
	att_data varbinary(max) NULL,
	PRIMARY KEY (id, att_id)
)
GO
CREATE TABLE arc_bodies (
	id float NOT NULL CONSTRAINT PK_arc_bodies PRIMARY KEY,
	type int NOT NULL,
	ext nvarchar(8) NOT NULL DEFAULT '.txt',
	Body varbinary(max) NULL
)
GO
CREATE TABLE db_settings (
	name nvarchar(50) NOT NULL PRIMARY KEY,
	value int NOT NULL
)
GO
INSERT INTO db_settings (name, value) VALUES ('SchemaVersion', 1)
GO
INSERT INTO db_settings (name, value) VALUES ('BodySearch', 0)
GO
INSERT INTO db_settings (name, value) VALUES ('SubjectSearch', 0)
GO
CREATE PROCEDURE EmailsSelectAll
AS
SELECT email AS Email, COUNT(DISTINCT id) AS [Count] FROM arc_add GROUP BY email;
GO
CREATE PROCEDURE EmailsSelect @email nvarchar(255)
AS
SELECT email AS Email, COUNT(DISTINCT id) AS [Count] FROM arc_add WHERE email = @email GROUP BY email;
GO
CREATE PROCEDURE ThreadsSelectAll
AS
SELECT thread_id AS ThreadID, COUNT(*) AS [Count], MIN(clean_subject) AS Topic, MAX([date]) AS LastDate
FROM arc WHERE thread_id IS NOT NULL GROUP BY thread_id ORDER BY MAX([date]) DESC;
GO
CREATE PROCEDURE ThreadsSelectAllCount
AS
SELECT COUNT(DISTINCT thread_id) FROM arc;
GO
CREATE PROCEDURE ThreadsSelectCount @email nvarchar(255)
AS
SELECT COUNT(DISTINCT thread_id) FROM arc WHERE id IN (SELECT id FROM arc_add WHERE email = @email);
GO
CREATE PROCEDURE MessagesSelect @ThreadID nvarchar(255)
AS
SELECT arc.id AS ID, arc.parent_id AS ParentID, arc.thread_id AS ThreadID, arc.[date] AS DT,
	(SELECT MIN(email) FROM arc_add WHERE arc_add.id = arc.id AND arc_add.type = 0) AS [From],
	arc.recipients AS EmailRecipients, arc.full_subject AS Subject, arc.[size] AS [Size]
FROM arc WHERE arc.thread_id = @ThreadID ORDER BY arc.[date] DESC;
GO
CREATE PROCEDURE SingleMessageSelect @ID float
AS
SELECT arc.id AS ID, arc.parent_id AS ParentID, arc.thread_id AS ThreadID, arc.[date] AS DT,
	(SELECT MIN(email) FROM arc_add WHERE arc_add.id = arc.id AND arc_add.type = 0) AS [From],
	arc.recipients AS EmailRecipients, arc.full_subject AS Subject, arc.[size] AS [Size],
	arc.inet_headers AS InetHeaders, arc.encrypted AS Encrypted, arc.signed AS Signed
FROM arc WHERE arc.id = @ID;
GO
CREATE PROCEDURE MessageBodySelect @ID float
AS
SELECT id AS ID, Body AS BodyData, type AS Type FROM arc_bodies WHERE id = @ID;
GO
CREATE PROCEDURE MessageAttachmentSelect @ID float, @AttID int
AS
SELECT id AS ID, att_id AS AttID, FileName, [size] AS [Size], compressed AS Compressed, att_data AS AttData
FROM arc_att WHERE id = @ID AND att_id = @AttID;
GO
CREATE PROCEDURE MessageAllAttachmentsSelect @ID float
AS
SELECT id AS ID, att_id AS AttID, FileName, [size] AS [Size], compressed AS Compressed
FROM arc_att WHERE id = @ID ORDER BY att_id;
GO
CREATE PROCEDURE ContactsToSelect @ID float
AS
SELECT id AS ID, email AS Email FROM arc_add WHERE id = @ID AND type = 1;
GO
CREATE PROCEDURE ContactsCCSelect @ID float
AS
SELECT id AS ID, email AS Email FROM arc_add WHERE id = @ID AND type = 2;
GO
CREATE PROCEDURE Maintenance
AS
DELETE FROM arc_add WHERE id NOT IN (SELECT id FROM arc);
DELETE FROM arc_att WHERE id NOT IN (SELECT id FROM arc);
DELETE FROM arc_bodies WHERE id NOT IN (SELECT id FROM arc);
GO
CREATE PROCEDURE Paging_Cursor
	@Tables nvarchar(1000), @PK nvarchar(100), @Sort nvarchar(200) = NULL, @PageNumber int = 1,
	@PageSize int = 10, @Fields nvarchar(1000) = '*', @Filter nvarchar(4000) = NULL,
	@Group nvarchar(1000) = NULL, @SelectSpec nvarchar(100) = NULL
AS
DECLARE @Sql nvarchar(max);
SET @Sql = 'SELECT ' + ISNULL(@SelectSpec, '') + ' ' + @Fields + ' FROM ' + @Tables;
SET @Sql = @Sql + CASE WHEN ISNULL(@Filter, '') = '' THEN '' ELSE ' WHERE ' + @Filter END;
SET @Sql = @Sql + CASE WHEN ISNULL(@Group, '') = '' THEN '' ELSE ' GROUP BY ' + @Group END;
SET @Sql = @Sql + ' ORDER BY ' + ISNULL(@Sort, @PK) + ' OFFSET ' + CAST((@PageNumber - 1) * @PageSize AS nvarchar(20))
	+ ' ROWS FETCH NEXT ' + CAST(@PageSize AS nvarchar(20)) + ' ROWS ONLY';
EXEC (@Sql);
GO
CREATE PROCEDURE CheckFullTextSupport @Result int OUTPUT
AS
SET @Result = ISNULL(FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'), 0);
GO
CREATE PROCEDURE CheckBodySearch @Result int OUTPUT
AS
SET @Result = ISNULL((SELECT value FROM db_settings WHERE name = 'BodySearch'), 0);
GO
CREATE PROCEDURE CheckSubjectSearch @Result int OUTPUT
AS
SET @Result = ISNULL((SELECT value FROM db_settings WHERE name = 'SubjectSearch'), 0);
GO
CREATE PROCEDURE SetupBodySearch
AS
CREATE FULLTEXT CATALOG JournalCatalog AS DEFAULT;
CREATE FULLTEXT INDEX ON arc_bodies (Body TYPE COLUMN ext) KEY INDEX PK_arc_bodies;
UPDATE db_settings SET value = 1 WHERE name = 'BodySearch';
GO
