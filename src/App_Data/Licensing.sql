-- SQLite schema standing in for the SQL Server database of the site.
CREATE TABLE tblAdmin(ID INTEGER PRIMARY KEY, Firstname TEXT, Name TEXT, Email TEXT UNIQUE, Password TEXT);
CREATE TABLE tblCompany(ID INTEGER PRIMARY KEY, Name TEXT, Email TEXT UNIQUE, Password TEXT, Code TEXT, CreateAt DATETIME);
CREATE TABLE tblCompanyUser(ID INTEGER PRIMARY KEY, CompanyID INT REFERENCES tblCompany(ID));
CREATE TABLE tblKeyGenesis(ID INTEGER PRIMARY KEY, KeyGenerator TEXT);
CREATE TABLE tblLicenseType(ID INTEGER PRIMARY KEY, Name TEXT, Type TEXT, Code TEXT, Hash TEXT DEFAULT (hex(randomblob(32))));
CREATE TABLE tblSubscriptionPack(ID INTEGER PRIMARY KEY, Name TEXT, LicenseTypeID INT REFERENCES tblLicenseType(ID));
CREATE TABLE tblLicense(ID INTEGER PRIMARY KEY, CompanyID INT REFERENCES tblCompany(ID), LicenseTypeID INT REFERENCES tblLicenseType(ID), SubscriptionPackID INT REFERENCES tblSubscriptionPack(ID), SubscriptionDate DATETIME, ExpirationDate DATETIME, NumberUsers INT, NumberActiveUsers INT, KeyLicense TEXT);
INSERT INTO tblKeyGenesis VALUES(1, hex(randomblob(32)));
