-- Test data for SqlUtils2Tests, run on the SQL Server stand-in.
CREATE TABLE Checks (CheckID int IDENTITY(1,1) PRIMARY KEY, EmployeeID varchar(15), PayType smallint, Amount money,
                     CheckDate datetime, Memo varchar(50))
GO
INSERT INTO Checks (EmployeeID, PayType, Amount, CheckDate, Memo) VALUES ('E1', 1, 1250.50, '2020-03-31', 'regular')
INSERT INTO Checks (EmployeeID, PayType, Amount, CheckDate, Memo) VALUES ('E2', NULL, NULL, NULL, NULL)
GO
CREATE PROCEDURE GetChecks @FirstCheckID int, @EmployeeID varchar(15) = NULL AS
SET NOCOUNT ON
SELECT EmployeeID, Amount FROM Checks
WHERE CheckID >= @FirstCheckID AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID)
ORDER BY CheckID
