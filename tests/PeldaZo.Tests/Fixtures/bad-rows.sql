-- Added to the sample database (either form): a user whose name is missing (its row fails) followed by a
-- good one.
INSERT INTO Users VALUES (4, NULL, 0, 0, 0, NULL, NULL, NULL, NULL);
INSERT INTO Users VALUES (5, 'eve late', 0, 0, 0, NULL, NULL, NULL, NULL);
