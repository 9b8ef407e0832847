-- Added to the sample database (either form): a user whose name is missing (its row fails) followed by a
-- good one.
INSERT INTO Users VALUES (4, NULL, 0, 0, 0, NULL, NULL, NULL, NULL);
INSERT INTO Users VALUES (5, 'eve late', 0, 0, 0, NULL, NULL, NULL, NULL);
-- Rows that fail after their object is made: a user without a Deleted flag (in the Access form only; the
-- SQL Server form's column is NOT NULL, so the row is left out there), a key without a firmware version,
-- a history row without a route, a supervisor of an unknown category and a fob safe of an unknown
-- supervisor.
INSERT OR IGNORE INTO Users VALUES (6, 'frank', 0, 0, NULL, NULL, NULL, NULL, NULL);
INSERT INTO Keys VALUES (1970329131942890, 1, 1, 1, 12, 5, 100, 30, 6, 18, 62, 0, 5000000, 4000000, 0, NULL, 0);
INSERT INTO KeyHistory VALUES (1970329131942889, 1, 1, NULL, 5, 100, 30, 6, 18, 62, 3500000, 0, 1);
INSERT INTO Supervisors VALUES (3, 'dan gone', 'secret', 0, 9, 0, 0, 0, 0, 0, '', 0, 0, 0);
INSERT INTO Locks VALUES (16777318, 'A-101', '9', 0, 0, 12, 3, NULL, NULL, NULL, 'Gone', 0, 3000000);
