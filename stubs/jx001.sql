-- Stand-in schema of the teaching system's user and department tables (workUser, dept), with the columns Role/UserImported.cs reads and no rows.
CREATE TABLE workUser (
	userID INT NOT NULL PRIMARY KEY,
	userName NVARCHAR(50) NOT NULL DEFAULT '',
	truename NVARCHAR(50) NOT NULL DEFAULT '',
	idNumber NVARCHAR(50) NOT NULL DEFAULT '',
	myDuty NVARCHAR(50) NOT NULL DEFAULT '',
	regTime DATETIME NULL DEFAULT GETDATE(),
	regIP NVARCHAR(50) NOT NULL DEFAULT '',
	deptId INT NOT NULL DEFAULT 0
);
GO
CREATE TABLE dept (
	deptId INT NOT NULL PRIMARY KEY,
	deptName NVARCHAR(100) NOT NULL DEFAULT ''
);
GO
