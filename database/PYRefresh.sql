-- PYRefresh schema for each plant's database: the rows to copy and whether each needs processing.
CREATE TABLE CopyParams
(
    CopyParamsID BIGINT NOT NULL PRIMARY KEY,
    TableName NVARCHAR(128) NOT NULL,
    NeedProcess BIT NOT NULL DEFAULT 0,
    UserName NVARCHAR(128) NULL
)
GO
CREATE PROCEDURE usp_PYRefreshSelect
AS
SELECT CopyParamsID, TableName, NeedProcess, UserName FROM CopyParams ORDER BY CopyParamsID
GO
CREATE PROCEDURE usp_PYRefreshUpdate @CopyParamsID BIGINT, @NeedProcess BIT, @userName NVARCHAR(128)
AS
UPDATE CopyParams SET NeedProcess = @NeedProcess, UserName = @userName WHERE CopyParamsID = @CopyParamsID
GO
