-- CertAuth database: the tables CertAuthContext maps, the procedures the data-access classes call,
-- and the lookup rows (TableMstr + TableDtl) the pages' drop-down lists ask for. Batches split by GO.

CREATE TABLE dbo.Users (
    UserID NVARCHAR(100) NOT NULL PRIMARY KEY,
    OID NVARCHAR(100) NULL,
    VendorKey INT NOT NULL DEFAULT 0,
    LastName NVARCHAR(50) NULL,
    FirstName NVARCHAR(50) NULL,
    UserType NVARCHAR(10) NULL,
    OrganizationID NVARCHAR(10) NULL,
    TagID NVARCHAR(50) NULL,
    PhotoBLOB NVARCHAR(MAX) NULL,
    EmployeeSecurity NVARCHAR(10) NULL,
    Passphrase NVARCHAR(100) NULL,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.VendorMstr (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VendorId NVARCHAR(20) NULL,
    VendorNbr NVARCHAR(20) NULL,
    VendorName NVARCHAR(100) NULL,
    VendorAddress1 NVARCHAR(100) NULL,
    VendorAddress2 NVARCHAR(100) NULL,
    VendorCity NVARCHAR(50) NULL,
    VendorState_Province NVARCHAR(10) NULL,
    VendorCountry NVARCHAR(10) NULL,
    VendorPostalCode NVARCHAR(20) NULL,
    VendorPhone1 NVARCHAR(30) NULL,
    VendorPhone2 NVARCHAR(30) NULL,
    VendorPhoneType1 NVARCHAR(10) NULL,
    VendorPhoneType2 NVARCHAR(10) NULL,
    VendorFax NVARCHAR(30) NULL,
    VendorContact NVARCHAR(100) NULL,
    CreditLimit DECIMAL(18,2) NOT NULL DEFAULT 0,
    CreditRating NVARCHAR(10) NULL,
    Status NVARCHAR(10) NULL,
    Comments NVARCHAR(500) NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.Collectors (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserKey NVARCHAR(100) NULL,
    CollectorFirstName NVARCHAR(50) NULL,
    CollectorLastName NVARCHAR(50) NULL,
    CollectorAddress1 NVARCHAR(100) NULL,
    CollectorAddress2 NVARCHAR(100) NULL,
    CollectorCity NVARCHAR(50) NULL,
    CollectorProvince NVARCHAR(10) NULL,
    CollectorCountry NVARCHAR(10) NULL,
    CollectorPostalCode NVARCHAR(20) NULL,
    EmailAddress NVARCHAR(100) NULL,
    CollectorPhone NVARCHAR(30) NULL,
    CollectorCellPhone NVARCHAR(30) NULL,
    DisplayName BIT NOT NULL DEFAULT 0,
    DisplayEmail BIT NOT NULL DEFAULT 0,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL,
    collectorDisplayName NVARCHAR(100) NULL
);
GO
CREATE TABLE dbo.RFIDTagMstr (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TagUID NVARCHAR(50) NOT NULL UNIQUE,
    TagSignature NVARCHAR(200) NULL,
    TagEncryption NVARCHAR(200) NULL,
    SoldToVendorKey INT NOT NULL DEFAULT 0,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.Items (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ItemType NVARCHAR(10) NULL,
    ItemSubType NVARCHAR(10) NULL,
    Category NVARCHAR(10) NULL,
    SubCategory NVARCHAR(10) NULL,
    League NVARCHAR(10) NULL,
    Team NVARCHAR(10) NULL,
    Entity NVARCHAR(100) NULL,
    ItemName NVARCHAR(100) NULL,
    Description NVARCHAR(500) NULL,
    InitialDate DATETIME2 NOT NULL,
    InitialVendorKey INT NULL,
    RFIDKey INT NULL,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.CollectorItems (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CollectorID INT NOT NULL,
    ItemID INT NOT NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.TableMstr (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableCode NVARCHAR(20) NOT NULL UNIQUE,
    TableDescShort NVARCHAR(50) NULL,
    TableDescLong NVARCHAR(200) NULL,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL
);
GO
CREATE TABLE dbo.TableDtl (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TableCode NVARCHAR(20) NOT NULL,
    DetailCode NVARCHAR(20) NOT NULL,
    CodeDescShort NVARCHAR(50) NULL,
    CodeDescLong NVARCHAR(200) NULL,
    Status NVARCHAR(10) NULL,
    TimeStamp DATETIME2 NOT NULL,
    UNIQUE (TableCode, DetailCode)
);
GO
INSERT INTO dbo.TableMstr (TableCode, TableDescShort, TableDescLong, Status, TimeStamp) VALUES
    (N'Status', N'Status', N'Status codes', N'A', '2026-01-01T00:00:00'),
    (N'UserType', N'User Type', N'User Type codes', N'A', '2026-01-01T00:00:00'),
    (N'Organization', N'Organization', N'Organization codes', N'A', '2026-01-01T00:00:00'),
    (N'EmpSecurity', N'Employee Security', N'Employee Security codes', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'State / Province', N'State / Province codes', N'A', '2026-01-01T00:00:00'),
    (N'Cntry', N'Country', N'Country codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemType', N'Item Type', N'Item Type codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubType', N'Item Sub-Type', N'Item Sub-Type codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemCategory', N'Item Category', N'Item Category codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubCategory', N'Item Sub-Category', N'Item Sub-Category codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemLeague', N'League', N'League codes', N'A', '2026-01-01T00:00:00'),
    (N'ItemTeam', N'Team', N'Team codes', N'A', '2026-01-01T00:00:00'),
    (N'phonetype', N'Phone Type', N'Phone Type codes', N'A', '2026-01-01T00:00:00'),
    (N'CR', N'Credit Rating', N'Credit Rating codes', N'A', '2026-01-01T00:00:00');
GO
INSERT INTO dbo.TableDtl (TableCode, DetailCode, CodeDescShort, CodeDescLong, Status, TimeStamp) VALUES
    (N'Status', N'A', N'Active', N'Active', N'A', '2026-01-01T00:00:00'),
    (N'Status', N'I', N'Inactive', N'Inactive', N'A', '2026-01-01T00:00:00'),
    (N'UserType', N'Usr', N'User', N'User', N'A', '2026-01-01T00:00:00'),
    (N'UserType', N'Vndr', N'Vendor', N'Vendor', N'A', '2026-01-01T00:00:00'),
    (N'UserType', N'Adm', N'Administrator', N'Administrator', N'A', '2026-01-01T00:00:00'),
    (N'Organization', N'HQ', N'Head Office', N'Head Office', N'A', '2026-01-01T00:00:00'),
    (N'Organization', N'FLD', N'Field Office', N'Field Office', N'A', '2026-01-01T00:00:00'),
    (N'EmpSecurity', N'0010', N'Contributor', N'Contributor', N'A', '2026-01-01T00:00:00'),
    (N'EmpSecurity', N'0050', N'Editor', N'Editor', N'A', '2026-01-01T00:00:00'),
    (N'EmpSecurity', N'0090', N'Administrator', N'Administrator', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'NY', N'New York', N'New York', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'CA', N'California', N'California', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'TX', N'Texas', N'Texas', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'ON', N'Ontario', N'Ontario', N'A', '2026-01-01T00:00:00'),
    (N'ST', N'QC', N'Quebec', N'Quebec', N'A', '2026-01-01T00:00:00'),
    (N'Cntry', N'US', N'United States', N'United States', N'A', '2026-01-01T00:00:00'),
    (N'Cntry', N'CA', N'Canada', N'Canada', N'A', '2026-01-01T00:00:00'),
    (N'ItemType', N'JRS', N'Jersey', N'Jersey', N'A', '2026-01-01T00:00:00'),
    (N'ItemType', N'BAT', N'Bat', N'Bat', N'A', '2026-01-01T00:00:00'),
    (N'ItemType', N'BAL', N'Ball', N'Ball', N'A', '2026-01-01T00:00:00'),
    (N'ItemType', N'CRD', N'Card', N'Card', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubType', N'GU', N'Game Used', N'Game Used', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubType', N'SG', N'Signed', N'Signed', N'A', '2026-01-01T00:00:00'),
    (N'ItemCategory', N'SPT', N'Sports', N'Sports', N'A', '2026-01-01T00:00:00'),
    (N'ItemCategory', N'MEM', N'Memorabilia', N'Memorabilia', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubCategory', N'BSB', N'Baseball', N'Baseball', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubCategory', N'HCK', N'Hockey', N'Hockey', N'A', '2026-01-01T00:00:00'),
    (N'ItemSubCategory', N'FTB', N'Football', N'Football', N'A', '2026-01-01T00:00:00'),
    (N'ItemLeague', N'MLB', N'Major League Baseball', N'Major League Baseball', N'A', '2026-01-01T00:00:00'),
    (N'ItemLeague', N'NHL', N'National Hockey League', N'National Hockey League', N'A', '2026-01-01T00:00:00'),
    (N'ItemLeague', N'NFL', N'National Football League', N'National Football League', N'A', '2026-01-01T00:00:00'),
    (N'ItemTeam', N'NYY', N'New York Yankees', N'New York Yankees', N'A', '2026-01-01T00:00:00'),
    (N'ItemTeam', N'TOR', N'Toronto Maple Leafs', N'Toronto Maple Leafs', N'A', '2026-01-01T00:00:00'),
    (N'ItemTeam', N'DAL', N'Dallas Cowboys', N'Dallas Cowboys', N'A', '2026-01-01T00:00:00'),
    (N'phonetype', N'W', N'Work', N'Work', N'A', '2026-01-01T00:00:00'),
    (N'phonetype', N'M', N'Mobile', N'Mobile', N'A', '2026-01-01T00:00:00'),
    (N'phonetype', N'H', N'Home', N'Home', N'A', '2026-01-01T00:00:00'),
    (N'phonetype', N'F', N'Fax', N'Fax', N'A', '2026-01-01T00:00:00'),
    (N'CR', N'A', N'Excellent', N'Excellent', N'A', '2026-01-01T00:00:00'),
    (N'CR', N'B', N'Good', N'Good', N'A', '2026-01-01T00:00:00'),
    (N'CR', N'C', N'Fair', N'Fair', N'A', '2026-01-01T00:00:00');
GO
CREATE PROCEDURE dbo.Users_GetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT UserID, LastName, FirstName, UserType, OrganizationID, TagID, PhotoBLOB, EmployeeSecurity,
           Passphrase, Status, TimeStamp
    FROM dbo.Users
    ORDER BY LastName, FirstName;
END
GO
CREATE PROCEDURE dbo.Users_GetAll_WD
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.UserID, u.LastName, u.FirstName, u.UserType, ut.CodeDescShort AS UsrTypeDesc,
           u.OrganizationID, o.CodeDescShort AS OrgDesc, u.TagID, u.PhotoBLOB, u.EmployeeSecurity,
           es.CodeDescShort AS SecurityDesc, u.Passphrase, u.Status, st.CodeDescShort AS StatusDesc, u.TimeStamp
    FROM dbo.Users u
    LEFT JOIN dbo.TableDtl ut ON ut.TableCode = N'UserType' AND ut.DetailCode = u.UserType
    LEFT JOIN dbo.TableDtl o ON o.TableCode = N'Organization' AND o.DetailCode = u.OrganizationID
    LEFT JOIN dbo.TableDtl es ON es.TableCode = N'EmpSecurity' AND es.DetailCode = u.EmployeeSecurity
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = u.Status
    ORDER BY u.LastName, u.FirstName;
END
GO
CREATE PROCEDURE dbo.Users_GetByUserID
    @UserID NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT UserID, OID, VendorKey, LastName, FirstName, UserType, OrganizationID, TagID, PhotoBLOB,
           EmployeeSecurity, Passphrase, Status, TimeStamp
    FROM dbo.Users
    WHERE UserID = @UserID;
END
GO
CREATE PROCEDURE dbo.Users_Insert
    @UserID NVARCHAR(100), @OID NVARCHAR(100), @VendorKey INT, @LastName NVARCHAR(50), @FirstName NVARCHAR(50),
    @UserType NVARCHAR(10), @OrganizationID NVARCHAR(10), @EmployeeSecurity NVARCHAR(10), @Status NVARCHAR(10),
    @TimeStamp DATETIME2, @TagID NVARCHAR(50), @PhotoBlob NVARCHAR(MAX), @PassPhrase NVARCHAR(100)
AS
BEGIN
    INSERT INTO dbo.Users (UserID, OID, VendorKey, LastName, FirstName, UserType, OrganizationID, TagID, PhotoBLOB,
                           EmployeeSecurity, Passphrase, Status, TimeStamp)
    VALUES (@UserID, @OID, @VendorKey, @LastName, @FirstName, @UserType, @OrganizationID, @TagID, @PhotoBlob,
            @EmployeeSecurity, @PassPhrase, @Status, @TimeStamp);
END
GO
CREATE PROCEDURE dbo.Users_Update
    @UserID NVARCHAR(100), @OID NVARCHAR(100), @VendorKey INT, @LastName NVARCHAR(50), @FirstName NVARCHAR(50),
    @UserType NVARCHAR(10), @OrganizationID NVARCHAR(10), @EmployeeSecurity NVARCHAR(10), @Status NVARCHAR(10),
    @TimeStamp DATETIME2, @TagID NVARCHAR(50), @PhotoBlob NVARCHAR(MAX), @PassPhrase NVARCHAR(100)
AS
BEGIN
    UPDATE dbo.Users
    SET OID = @OID, VendorKey = @VendorKey, LastName = @LastName, FirstName = @FirstName, UserType = @UserType,
        OrganizationID = @OrganizationID, TagID = @TagID, PhotoBLOB = @PhotoBlob, EmployeeSecurity = @EmployeeSecurity,
        Passphrase = @PassPhrase, Status = @Status, TimeStamp = @TimeStamp
    WHERE UserID = @UserID;
END
GO
CREATE PROCEDURE dbo.Collectors_GetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, UserKey, CollectorFirstName, CollectorLastName, CollectorAddress1, CollectorAddress2, CollectorCity,
           CollectorProvince, CollectorCountry, CollectorPostalCode, EmailAddress, CollectorPhone, CollectorCellPhone,
           DisplayName, DisplayEmail, Status, TimeStamp, collectorDisplayName
    FROM dbo.Collectors
    ORDER BY CollectorLastName, CollectorFirstName;
END
GO
CREATE PROCEDURE dbo.Collectors_ItemList_GetByCollectorID
    @CollectorID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.Id AS CollectorID, c.CollectorFirstName, c.CollectorLastName, c.collectorDisplayName, i.ItemName,
           i.ItemType, it.CodeDescShort AS ItemTypeDesc, i.ItemSubType, ist.CodeDescShort AS ItemSubTypeDesc,
           i.Category, ic.CodeDescShort AS CategoryDesc, i.SubCategory, isc.CodeDescShort AS SubCategoryDesc
    FROM dbo.CollectorItems ci
    INNER JOIN dbo.Collectors c ON c.Id = ci.CollectorID
    INNER JOIN dbo.Items i ON i.Id = ci.ItemID
    LEFT JOIN dbo.TableDtl it ON it.TableCode = N'ItemType' AND it.DetailCode = i.ItemType
    LEFT JOIN dbo.TableDtl ist ON ist.TableCode = N'ItemSubType' AND ist.DetailCode = i.ItemSubType
    LEFT JOIN dbo.TableDtl ic ON ic.TableCode = N'ItemCategory' AND ic.DetailCode = i.Category
    LEFT JOIN dbo.TableDtl isc ON isc.TableCode = N'ItemSubCategory' AND isc.DetailCode = i.SubCategory
    WHERE ci.CollectorID = @CollectorID
    ORDER BY i.ItemName;
END
GO
CREATE PROCEDURE dbo.Items_GetAllWD
AS
BEGIN
    SET NOCOUNT ON;
    SELECT i.Id, i.ItemType, i.ItemSubType, i.Category, i.SubCategory, i.League, i.Team, i.Entity, i.ItemName,
           i.Description, i.InitialDate, i.InitialVendorKey, v.VendorName AS InitialVendorName, i.RFIDKey,
           t.TagUID, i.Status, st.CodeDescShort AS StatusDesc, i.TimeStamp
    FROM dbo.Items i
    LEFT JOIN dbo.VendorMstr v ON v.Id = i.InitialVendorKey
    LEFT JOIN dbo.RFIDTagMstr t ON t.Id = i.RFIDKey
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = i.Status
    ORDER BY i.ItemName;
END
GO
CREATE PROCEDURE dbo.RFIDTagMstr_Insert
    @TagUID NVARCHAR(50), @TagSignature NVARCHAR(200), @TagEncryption NVARCHAR(200), @SoldToVendorKey INT,
    @Status NVARCHAR(10), @TimeStamp DATETIME2
AS
BEGIN
    INSERT INTO dbo.RFIDTagMstr (TagUID, TagSignature, TagEncryption, SoldToVendorKey, Status, TimeStamp)
    VALUES (@TagUID, @TagSignature, @TagEncryption, @SoldToVendorKey, @Status, @TimeStamp);
END
GO
CREATE PROCEDURE dbo.RFIDTagMstr_SelectAll_WD
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.Id, t.TagUID, t.TagSignature, t.SoldToVendorKey, v.VendorName, t.Status,
           st.CodeDescShort AS StatusDesc, t.TimeStamp
    FROM dbo.RFIDTagMstr t
    LEFT JOIN dbo.VendorMstr v ON v.Id = t.SoldToVendorKey
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = t.Status
    ORDER BY t.TagUID;
END
GO
CREATE PROCEDURE dbo.RFIDTagMstr_Select_Unassigned
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.Id, t.TagUID, i.RFIDKey, i.ItemName
    FROM dbo.RFIDTagMstr t
    LEFT JOIN dbo.Items i ON i.RFIDKey = t.Id
    WHERE i.Id IS NULL
    ORDER BY t.TagUID;
END
GO
CREATE PROCEDURE dbo.TableDtl_GetByTableCode
    @TableCode NVARCHAR(20), @Status NVARCHAR(10)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, TableCode, DetailCode, CodeDescShort, CodeDescLong, Status, TimeStamp
    FROM dbo.TableDtl
    WHERE TableCode = @TableCode AND (@Status = N'All' OR Status = @Status)
    ORDER BY DetailCode;
END
GO
CREATE PROCEDURE dbo.TableDtl_GetByTableCode_WD
    @TableCode NVARCHAR(20), @Status NVARCHAR(10)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.Id, d.TableCode, d.DetailCode, d.CodeDescShort, d.CodeDescLong, d.Status,
           st.CodeDescShort AS StatusDesc, d.TimeStamp
    FROM dbo.TableDtl d
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = d.Status
    WHERE d.TableCode = @TableCode AND (@Status = N'All' OR d.Status = @Status)
    ORDER BY d.DetailCode;
END
GO
CREATE PROCEDURE dbo.TableMstr_GetAll_WD
AS
BEGIN
    SET NOCOUNT ON;
    SELECT m.Id, m.TableCode, m.TableDescShort, m.TableDescLong, m.Status, st.CodeDescShort AS StatusDesc, m.TimeStamp
    FROM dbo.TableMstr m
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = m.Status
    ORDER BY m.TableCode;
END
GO
CREATE PROCEDURE dbo.VendorMstr_GetAllWD
AS
BEGIN
    SET NOCOUNT ON;
    SELECT v.Id, v.VendorId, v.VendorNbr, v.VendorName, v.VendorAddress1, v.VendorAddress2, v.VendorCity,
           v.VendorState_Province, s.CodeDescShort AS StateDesc, v.VendorCountry, c.CodeDescShort AS CountryDesc,
           v.VendorPostalCode, v.VendorPhone1, v.VendorPhone2, v.VendorPhoneType1, p1.CodeDescShort AS PhoneType1Desc,
           v.VendorPhoneType2, p2.CodeDescShort AS PhoneType2Desc, v.VendorFax, v.VendorContact, v.CreditLimit,
           v.CreditRating, cr.CodeDescShort AS CreditRatingDesc, v.Status, st.CodeDescShort AS StatusDesc,
           v.Comments, v.TimeStamp
    FROM dbo.VendorMstr v
    LEFT JOIN dbo.TableDtl s ON s.TableCode = N'ST' AND s.DetailCode = v.VendorState_Province
    LEFT JOIN dbo.TableDtl c ON c.TableCode = N'Cntry' AND c.DetailCode = v.VendorCountry
    LEFT JOIN dbo.TableDtl p1 ON p1.TableCode = N'phonetype' AND p1.DetailCode = v.VendorPhoneType1
    LEFT JOIN dbo.TableDtl p2 ON p2.TableCode = N'phonetype' AND p2.DetailCode = v.VendorPhoneType2
    LEFT JOIN dbo.TableDtl cr ON cr.TableCode = N'CR' AND cr.DetailCode = v.CreditRating
    LEFT JOIN dbo.TableDtl st ON st.TableCode = N'Status' AND st.DetailCode = v.Status
    ORDER BY v.VendorName;
END
GO
