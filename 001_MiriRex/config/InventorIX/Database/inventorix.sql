CREATE TABLE [items] ([id] int NOT NULL PRIMARY KEY, [name] nvarchar(100) NOT NULL, [quantity] int NULL)
INSERT INTO [items] ([id], [name], [quantity]) VALUES (1, 'Hammer', 3)
INSERT INTO [items] ([id], [name], [quantity]) VALUES (2, 'Screwdriver', 5)
