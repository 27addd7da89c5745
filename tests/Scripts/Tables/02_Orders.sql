--$[SCRIPTID][Orders]
--$[SCRIPTVERSION][1.0.0]
--#[CREATE][1.0.0]
/*
  Runs after 01_Customers, whose rows it copies.
*/
CREATE TABLE Orders (Id INTEGER PRIMARY KEY, CustomerId INTEGER)
go
-- one order for each customer
INSERT INTO Orders (CustomerId)
SELECT Id FROM Customers
--#
