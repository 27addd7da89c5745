--$[SCRIPTID][Customers]
--$[SCRIPTVERSION][1.0.0]
--#[CREATE][1.0.0]
CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT)
GO
INSERT INTO Customers (Id, Name) VALUES (1, 'Alpha')
GO
INSERT INTO Customers (Id, Name) VALUES (2, 'Beta')
--#
