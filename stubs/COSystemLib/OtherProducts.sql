-- Stand-in for the databases of the other products of the wider system (SQL Server stand-in of COSystemLib):
-- the tables that AssetLib's queries join, with the columns it names, empty but for the one
-- System_ParamValue row that names the BPM workflow database (attached beside the main one as BPMDB).
Create Table System_Users(UserID bigint primary key, UserName varchar(50), DepartmentID bigint)
Create Table System_Department(DepartmentID bigint primary key, DepartmentName varchar(100), DepartmentCode varchar(50), AncestorID varchar(500), AncestorName varchar(500))
Create Table System_UserDepartmentRight(UserID bigint, DepartmentID bigint)
Create Table System_ParamValue(ParamValueID bigint, ParamTypeID varchar(20), ParamValue varchar(100), ParamValueName varchar(100))
Create Table System_File(FileID bigint, FileName varchar(200))
Create Table Wygl_Charge_SysSubject(SubjectCode varchar(20), SubjectName varchar(100))
Create Table CRM_PurveyCompany(ID bigint primary key, CompanyName varchar(200))
Insert Into System_ParamValue(ParamValueID, ParamTypeID, ParamValue, ParamValueName) Values(2, '100801', 'BPMDB', 'BPM')
GO
Create Table BPMDB..sysobjects(name varchar(128), type varchar(2))
Create Table BPMDB..BPMInstTasks(TaskID bigint, SerialNum varchar(50), State varchar(20))
Create Table BPMDB..BPM_GB_实物资产更新报废遗失流程(TaskID bigint, 资产编号 varchar(50))
Create Table BPMDB..BPM_固定资产审批流程子表(TaskID bigint, 编号 varchar(50))
Create Table BPMDB..BPM_固定资产转移审批流程(TaskID bigint, 资产编号 varchar(50))
Create Table BPMDB..BPM_固定资产转移申请流程子表(TaskID bigint, 设备编号 varchar(50))
Insert Into BPMDB..sysobjects Values('BPMInstTasks', 'U'), ('BPM_GB_实物资产更新报废遗失流程', 'U'), ('BPM_固定资产审批流程子表', 'U'),
    ('BPM_固定资产转移审批流程', 'U'), ('BPM_固定资产转移申请流程子表', 'U')
