--$[SCRIPTID][CustomerOrders]
--$[SCRIPTVERSION][1.0.0]
--#[CREATE][1.0.0]
CREATE VIEW CustomerOrders AS
SELECT c.Name, o.Id AS OrderId FROM Customers c JOIN Orders o ON o.CustomerId = c.Id
--#
