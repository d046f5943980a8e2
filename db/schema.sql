-- AssetLib 的表 (SQL Server)
Create Table Assets_AssetsCatalog(
	ID bigint identity(1,1) primary key,
	SimpleCode varchar(50),
	CatalogName varchar(100),
	FatherID bigint,
	Layer int,
	AncestorID varchar(500),
	AncestorName varchar(1000),
	OrderID int,
	OrderStr varchar(100),
	Remark varchar(500)
)
GO
Create Table Assets_AssetsInfo(
	ID bigint identity(1,1) primary key,
	AssetsID varchar(200),
	FixedAssetsID varchar(200),
	AssetsName varchar(200),
	CatalogID bigint,
	Spec varchar(500),
	Units varchar(50),
	TypeID int,
	Attribute int,
	Brand varchar(100),
	Amouts decimal(18,2),
	OrgValue decimal(18,2),
	Source varchar(50),
	SupplierID bigint,
	SupplierName varchar(200),
	SupplierContacts varchar(100),
	SupplierPhone varchar(100),
	BuyDate datetime,
	OpDate datetime,
	FinanceDate datetime,
	AccountMonth bigint,
	AmendsMonth int,
	DealUserID bigint,
	Place varchar(250),
	DepartmentID bigint,
	ManagerUserID bigint,
	CustodianID bigint,
	ManageDepartmentID bigint,
	ManageCompanyId bigint,
	Status int default 0,
	IsCheck int default 0,
	BillCode varchar(100),
	BuyAccount varchar(100),
	DoupCompanyName varchar(200),
	DoupCompanyID varchar(100),
	DoupContacts varchar(100),
	DoupPhone varchar(100),
	DoupAdd varchar(200),
	DoupBeginDate datetime,
	DoupEndDate datetime,
	DoupEvidence varchar(200),
	NoTaxAmount decimal(18,2),
	TaxRate decimal(18,4),
	LinkTaskID bigint,
	AssetOwnerName varchar(100),
	Remark varchar(1000)
)
GO
Create Table Assets_AssetsChange(
	ID bigint identity(1,1) primary key,
	AssetsID bigint,
	SubjectCode varchar(20),
	OrgDepartmentID bigint,
	OrgUserID bigint,
	OrgCustodianID bigint,
	NowDepartmentID bigint,
	NowUserID bigint,
	CustodianID bigint,
	Amount decimal(18,2),
	AmendsSum decimal(18,2),
	OpDate datetime,
	BackDate datetime,
	DealUserID bigint,
	FileId bigint,
	Remark varchar(500),
	ActionUserID bigint,
	ActionDate datetime
)
GO
Create Table Assets_ConsumablesCatalog(
	ID bigint identity(1,1) primary key,
	CatalogName varchar(100),
	FatherID bigint,
	Layer int,
	AncestorID varchar(500),
	AncestorName varchar(1000),
	OrderID int,
	Remark varchar(500)
)
GO
Create Table Assets_ConsumablesInfo(
	ID bigint identity(1,1) primary key,
	ConsumablesID varchar(200),
	ConsumablesName varchar(200),
	CatalogID bigint,
	Spec varchar(500),
	Units varchar(50),
	Amouts decimal(18,2),
	NowAmouts decimal(18,2),
	OrgValue decimal(18,2),
	SupplierID bigint,
	BuyDate datetime,
	OpDate datetime,
	DealUserID bigint,
	Place varchar(250),
	DepartmentID bigint,
	ManagerUserID bigint,
	Status int default 0,
	Remark varchar(1000)
)
GO
Create Table Assets_ConsumablesChange(
	ID bigint identity(1,1) primary key,
	ConsumablesID bigint,
	SubjectCode varchar(20),
	OrgDepartmentID bigint,
	OrgUserID bigint,
	NowDepartmentID bigint,
	NowUserID bigint,
	Amount decimal(18,2),
	NowAmount decimal(18,2),
	OpDate datetime,
	DealUserID bigint,
	Remark varchar(500),
	ActionUserID bigint,
	ActionDate datetime
)
GO
Create Table Assets_Inventory(
	ID bigint identity(1,1) primary key,
	DepartmentID varchar(16),
	BeginDate datetime,
	EndDate datetime,
	UserID bigint,
	Status int,
	Remark varchar(500),
	AssetesType varchar(100)
)
GO
Create Table Assets_InventoryDetail(
	ID bigint identity(1,1) primary key,
	InventoryID bigint,
	AssetsID bigint,
	Status int,
	MobileInventory int,
	CreateTime datetime,
	Result int,
	Remark varchar(500),
	UserID bigint,
	FileId bigint
)
GO
Create Table Assets_DepreciateDetail(
	ID bigint identity(1,1) primary key,
	AccountMonth bigint,
	AssetsID bigint,
	DepreciateSum decimal(18,2)
)
GO
Create Table Assets_DepreciateLog(
	ID bigint identity(1,1) primary key,
	AccountMonth bigint,
	UserID bigint,
	ActionDate datetime
)
GO
