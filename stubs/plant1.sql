-- Sample rows for the first plant's stand-in.
INSERT INTO CopyParams (CopyParamsID, TableName, NeedProcess, UserName) VALUES (1, 'Orders', 0, NULL);
INSERT INTO CopyParams (CopyParamsID, TableName, NeedProcess, UserName) VALUES (2, 'Shipments', 1, 'alice');
INSERT INTO CopyParams (CopyParamsID, TableName, NeedProcess, UserName) VALUES (3, 'Inventory', 0, NULL);
