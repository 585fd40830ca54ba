CREATE TABLE MWConfig (Name nvarchar(255) NOT NULL PRIMARY KEY, Value nvarchar(4000));
CREATE TABLE Device (DeviceID int NOT NULL PRIMARY KEY, DeviceGuid uniqueidentifier);
