-- Sample rows for the second plant's stand-in.
INSERT INTO CopyParams (CopyParamsID, TableName, NeedProcess, UserName) VALUES (10, 'Batches', 0, NULL);
INSERT INTO CopyParams (CopyParamsID, TableName, NeedProcess, UserName) VALUES (11, 'QualityChecks', 0, NULL);
