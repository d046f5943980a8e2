-- AssetLib 的存储过程 (SQL Server)

-- 资产领用/调拨: 记下原使用部门、使用人、保管人与新的, 把资产交给新使用人
Create Procedure Asset_Asset_Consuming
	@UserID bigint,
	@AssetsID bigint,
	@NowUserID bigint = NULL,
	@NowDepID varchar(20) = NULL,
	@Amount decimal(18,2) = NULL,
	@OpDate datetime = NULL,
	@CustodianID bigint = NULL,
	@DealUserID bigint = NULL,
	@Remark varchar(200) = NULL,
	@Place varchar(250) = NULL,
	@BackDate datetime = NULL,
	@Action varchar(20) = NULL,
	@FileId bigint = NULL
As
Begin
	Declare @Status int, @OrgDepartmentID bigint, @OrgUserID bigint, @OrgCustodianID bigint
	Declare @NowDepartmentID bigint, @SubjectCode varchar(20)
	Select @Status=IsNull(Status,0), @OrgDepartmentID=DepartmentID, @OrgUserID=ManagerUserID, @OrgCustodianID=CustodianID
	From Assets_AssetsInfo Where ID=@AssetsID
	If (@Status Is Null)
		RaisError('资产不存在', 16, 1)
	Else
	Begin
		Select @NowDepartmentID=DepartmentID From System_Users Where UserID=@NowUserID
		If (IsNull(@NowDepID,'')<>'') Set @NowDepartmentID=@NowDepID
		If (IsNull(@Action,'')<>'') Set @SubjectCode=@Action
		Else If (@Status=0) Set @SubjectCode='6002'
		Else Set @SubjectCode='6003'
		Insert Into Assets_AssetsChange(AssetsID,SubjectCode,OrgDepartmentID,OrgUserID,OrgCustodianID,NowDepartmentID,NowUserID,CustodianID,
			Amount,OpDate,BackDate,DealUserID,FileId,Remark,ActionUserID,ActionDate)
		Values(@AssetsID,@SubjectCode,@OrgDepartmentID,@OrgUserID,@OrgCustodianID,@NowDepartmentID,@NowUserID,@CustodianID,
			IsNull(@Amount,1),IsNull(@OpDate,GetDate()),@BackDate,@DealUserID,@FileId,@Remark,@UserID,GetDate())
		Update Assets_AssetsInfo Set DepartmentID=@NowDepartmentID,ManagerUserID=@NowUserID,CustodianID=@CustodianID,
			Place=Case When IsNull(@Place,'')='' Then Place Else @Place End,
			Status=Case When @SubjectCode='6013' Then 5 Else 1 End
		Where ID=@AssetsID
	End
End
GO
-- 资产归还/报废/遗失/出售等变更: 记下原使用人, 归还、报废、遗失、出售时收回资产
Create Procedure Asset_Asset_Action
	@UserID bigint,
	@AssetsID bigint,
	@SubjectCode varchar(20),
	@OpDate datetime = NULL,
	@DealUserID bigint = NULL,
	@Remark varchar(200) = NULL,
	@AmendsSum varchar(200) = NULL,
	@FileId bigint = NULL
As
Begin
	Declare @Status int, @OrgDepartmentID bigint, @OrgUserID bigint, @OrgCustodianID bigint
	Select @Status=IsNull(Status,0), @OrgDepartmentID=DepartmentID, @OrgUserID=ManagerUserID, @OrgCustodianID=CustodianID
	From Assets_AssetsInfo Where ID=@AssetsID
	If (@Status Is Null)
		RaisError('资产不存在', 16, 1)
	Else
	Begin
		Insert Into Assets_AssetsChange(AssetsID,SubjectCode,OrgDepartmentID,OrgUserID,OrgCustodianID,Amount,AmendsSum,
			OpDate,DealUserID,FileId,Remark,ActionUserID,ActionDate)
		Values(@AssetsID,@SubjectCode,@OrgDepartmentID,@OrgUserID,@OrgCustodianID,1,
			Case When IsNull(@AmendsSum,'')='' Then 0 Else Convert(decimal(18,2),@AmendsSum) End,
			IsNull(@OpDate,GetDate()),@DealUserID,@FileId,@Remark,@UserID,GetDate())
		If (@SubjectCode In ('6004','6009','6008','6011'))
			Update Assets_AssetsInfo Set DepartmentID=NULL,ManagerUserID=NULL,CustodianID=NULL,
				Status=Case @SubjectCode When '6004' Then 0 When '6009' Then 2 When '6008' Then 3 Else 4 End
			Where ID=@AssetsID
	End
End
GO
-- 资产变动报表: 条件为 NULL 或 '' 时不限
Create Procedure Asset_Asset_ChangeReport
	@UserID bigint,
	@BeginDateStr varchar(20) = NULL,
	@EndDateStr varchar(20) = NULL,
	@AssetsID varchar(200) = NULL,
	@SubjectCode varchar(20) = NULL
As
Begin
	Select A.*, B.AssetsID As AssetsCode, B.AssetsName, S.SubjectName
	From Assets_AssetsChange A
	Left Join Assets_AssetsInfo B On A.AssetsID=B.ID
	Left Join Wygl_Charge_SysSubject S On A.SubjectCode=S.SubjectCode
	Where (IsNull(@BeginDateStr,'')='' Or Convert(varchar(10),A.OpDate,23)>=Convert(varchar(10),Convert(DateTime,@BeginDateStr),23))
		And (IsNull(@EndDateStr,'')='' Or Convert(varchar(10),A.OpDate,23)<=Convert(varchar(10),Convert(DateTime,@EndDateStr),23))
		And (IsNull(@AssetsID,'')='' Or B.AssetsID=@AssetsID)
		And (IsNull(@SubjectCode,'')='' Or A.SubjectCode=@SubjectCode)
	Order By A.OpDate, A.ID
End
GO
-- 复制资产: 新编号, 其余照抄, 未使用且无使用人
Create Procedure Asset_Asset_Copy
	@AssetsID varchar(200),
	@ID bigint,
	@UserID bigint
As
Begin
	If not exists(Select 1 From Assets_AssetsInfo Where ID=@ID)
		RaisError('资产不存在', 16, 1)
	Else
		Insert Into Assets_AssetsInfo(AssetsID,FixedAssetsID,AssetsName,CatalogID,Spec,Units,TypeID,Attribute,Brand,Amouts,OrgValue,Source,
			SupplierID,SupplierName,SupplierContacts,SupplierPhone,BuyDate,OpDate,FinanceDate,AccountMonth,AmendsMonth,DealUserID,Place,
			DepartmentID,ManagerUserID,CustodianID,ManageDepartmentID,ManageCompanyId,Status,IsCheck,BillCode,BuyAccount,
			DoupCompanyName,DoupCompanyID,DoupContacts,DoupPhone,DoupAdd,DoupBeginDate,DoupEndDate,DoupEvidence,
			NoTaxAmount,TaxRate,LinkTaskID,AssetOwnerName,Remark)
		Select @AssetsID,FixedAssetsID,AssetsName,CatalogID,Spec,Units,TypeID,Attribute,Brand,Amouts,OrgValue,Source,
			SupplierID,SupplierName,SupplierContacts,SupplierPhone,BuyDate,OpDate,FinanceDate,AccountMonth,AmendsMonth,DealUserID,Place,
			NULL,NULL,NULL,ManageDepartmentID,ManageCompanyId,0,IsCheck,BillCode,BuyAccount,
			DoupCompanyName,DoupCompanyID,DoupContacts,DoupPhone,DoupAdd,DoupBeginDate,DoupEndDate,DoupEvidence,
			NoTaxAmount,TaxRate,LinkTaskID,AssetOwnerName,Remark
		From Assets_AssetsInfo Where ID=@ID
End
GO
-- 计提折旧: 当月已入账且未提完的资产按 原值/折旧月数 计提; 重算时替换当月记录
Create Procedure Asset_Asset_Depreciate
	@AccountMonth varchar(20),
	@UserID bigint
As
Begin
	Declare @MonthBegin datetime
	Set @MonthBegin=Convert(DateTime,@AccountMonth+'01')
	Begin Transaction
	Delete Assets_DepreciateDetail Where AccountMonth=@AccountMonth
	Delete Assets_DepreciateLog Where AccountMonth=@AccountMonth
	Insert Into Assets_DepreciateDetail(AccountMonth,AssetsID,DepreciateSum)
	Select @AccountMonth, ID, Convert(decimal(18,2),Round(OrgValue/AmendsMonth,2))
	From Assets_AssetsInfo
	Where IsNull(AmendsMonth,0)>0 And FinanceDate Is Not Null
		And DateDiff(Month,FinanceDate,@MonthBegin)>=0
		And DateDiff(Month,FinanceDate,@MonthBegin)<AmendsMonth
	Insert Into Assets_DepreciateLog(AccountMonth,UserID,ActionDate) Values(@AccountMonth,@UserID,GetDate())
	Commit Transaction
	Select A.*, B.AssetsID As AssetsCode, B.AssetsName
	From Assets_DepreciateDetail A Left Join Assets_AssetsInfo B On A.AssetsID=B.ID
	Where A.AccountMonth=@AccountMonth
	Order By B.AssetsID
End
GO
-- 资产清单: 条件为 NULL 或 '' 时不限
Create Procedure Asset_Assets_InventoryReport
	@BeginDateStr varchar(20) = NULL,
	@EndDateStr varchar(20) = NULL,
	@AssetsID varchar(200) = NULL,
	@DepartmentID varchar(20) = NULL,
	@TypeID varchar(20) = NULL,
	@CatalogID varchar(20) = NULL,
	@ManagerUserID varchar(20) = NULL,
	@Source varchar(50) = NULL,
	@SubjectCode varchar(20) = NULL
As
Begin
	Select A.*, B.CatalogName As ClassName, D.DepartmentName, U.UserName As ManagerUserName
	From Assets_AssetsInfo A
	Left Join Assets_AssetsCatalog B On A.CatalogID=B.ID
	Left Join System_Department D On A.DepartmentID=D.DepartmentID
	Left Join System_Users U On A.ManagerUserID=U.UserID
	Where (IsNull(@BeginDateStr,'')='' Or Convert(varchar(10),A.BuyDate,23)>=Convert(varchar(10),Convert(DateTime,@BeginDateStr),23))
		And (IsNull(@EndDateStr,'')='' Or Convert(varchar(10),A.BuyDate,23)<=Convert(varchar(10),Convert(DateTime,@EndDateStr),23))
		And (IsNull(@AssetsID,'')='' Or A.AssetsID=@AssetsID)
		And (IsNull(@DepartmentID,'')='' Or A.DepartmentID=@DepartmentID)
		And (IsNull(@TypeID,'')='' Or A.TypeID=@TypeID)
		And (IsNull(@CatalogID,'')='' Or A.CatalogID=@CatalogID)
		And (IsNull(@ManagerUserID,'')='' Or A.ManagerUserID=@ManagerUserID)
		And (IsNull(@Source,'')='' Or A.Source=@Source)
		And (IsNull(@SubjectCode,'')='' Or Exists(Select 1 From Assets_AssetsChange C Where C.AssetsID=A.ID And C.SubjectCode=@SubjectCode))
	Order By A.ID
End
GO
-- 部门资产汇总: 截至该月末购入的资产数与原值合计
Create Procedure Asset_Assets_DepartmentReport
	@Year bigint,
	@Month bigint,
	@UserID bigint
As
Begin
	Declare @End datetime
	Set @End=DateAdd(Month,1,Convert(DateTime,Convert(varchar(8),@Year*10000+@Month*100+1)))
	Select A.DepartmentID, D.DepartmentName, Count(*) As Amount, Sum(IsNull(A.OrgValue,0)) As OrgValue
	From Assets_AssetsInfo A
	Left Join System_Department D On A.DepartmentID=D.DepartmentID
	Where Convert(varchar(10),A.BuyDate,23)<Convert(varchar(10),@End,23)
	Group By A.DepartmentID, D.DepartmentName
	Order By A.DepartmentID
End
GO
-- 易耗品入库(6001)、领用(6002)、报废(6009): 改库存并记下操作
Create Procedure Asset_Consumables_Action
	@UserID bigint,
	@AssetsID bigint,
	@SubjectCode varchar(20),
	@OpDate datetime = NULL,
	@DealUserID bigint = NULL,
	@Amount decimal(18,2) = NULL,
	@Remark varchar(200) = NULL,
	@NowUserID bigint = NULL,
	@SumAmount decimal(18,2) = NULL,
	@SupplierID bigint = NULL
As
Begin
	Declare @NowAmount decimal(18,2), @NowDepartmentID bigint
	Select @NowAmount=IsNull(NowAmouts,0) From Assets_ConsumablesInfo Where ID=@AssetsID
	If (@NowAmount Is Null)
		RaisError('易耗品不存在', 16, 1)
	Else
	Begin
		If (@SubjectCode='6001')
		Begin
			Set @NowAmount=@NowAmount+IsNull(@Amount,0)
			Update Assets_ConsumablesInfo Set NowAmouts=@NowAmount,Amouts=IsNull(Amouts,0)+IsNull(@Amount,0) Where ID=@AssetsID
			If (IsNull(@SupplierID,0)<>0) Update Assets_ConsumablesInfo Set SupplierID=@SupplierID Where ID=@AssetsID
		End
		Else If (@SubjectCode In ('6002','6009'))
		Begin
			Set @NowAmount=@NowAmount-IsNull(@Amount,0)
			Update Assets_ConsumablesInfo Set NowAmouts=@NowAmount Where ID=@AssetsID
		End
		Select @NowDepartmentID=DepartmentID From System_Users Where UserID=@NowUserID
		Insert Into Assets_ConsumablesChange(ConsumablesID,SubjectCode,NowDepartmentID,NowUserID,Amount,NowAmount,OpDate,DealUserID,Remark,ActionUserID,ActionDate)
		Values(@AssetsID,@SubjectCode,@NowDepartmentID,@NowUserID,@Amount,@NowAmount,IsNull(@OpDate,GetDate()),@DealUserID,@Remark,@UserID,GetDate())
	End
End
GO
-- 易耗品库存报表: 期间内入库、出库与现有库存
Create Procedure Asset_Consumables_InventoryReport
	@BeginDateStr varchar(20) = NULL,
	@EndDateStr varchar(20) = NULL
As
Begin
	Select C.ConsumablesID As ID, C.SubjectCode, C.Amount
	Into #Period
	From Assets_ConsumablesChange C
	Where (IsNull(@BeginDateStr,'')='' Or Convert(varchar(10),C.OpDate,23)>=Convert(varchar(10),Convert(DateTime,@BeginDateStr),23))
		And (IsNull(@EndDateStr,'')='' Or Convert(varchar(10),C.OpDate,23)<=Convert(varchar(10),Convert(DateTime,@EndDateStr),23))
	Select A.ID, A.ConsumablesID, A.ConsumablesName, B.CatalogName As ClassName,
		IsNull((Select Sum(P.Amount) From #Period P Where P.ID=A.ID And P.SubjectCode='6001'),0) As InAmount,
		IsNull((Select Sum(P.Amount) From #Period P Where P.ID=A.ID And P.SubjectCode In ('6002','6009')),0) As OutAmount,
		IsNull(A.NowAmouts,0) As NowAmount
	From Assets_ConsumablesInfo A
	Left Join Assets_ConsumablesCatalog B On A.CatalogID=B.ID
	Order By A.ID
	Drop Table #Period
End
GO
