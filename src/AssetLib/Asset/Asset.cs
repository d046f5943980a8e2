/*
 * Reads and writes asset records in Assets_AssetsInfo by building SQL text and running it through
 * the inherited DataSource. The results come back as DataTables, ReturnCodes or ints. Most list
 * queries share one shape: a fixed select that ends in "Where 1=1", then caller-supplied condition
 * text, then "Order By A.ID Desc". Several methods read HttpContext.Current.Session for UserID and
 * ManageDepartmentsID, so they need a live request with a session. Comma-separated ID lists pass
 * through ToIdList first. Lookups into a second database take that database's name from a system
 * parameter value.
 */
using System;
using System.Data;
using COSystemLib;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web;
using COSystemLib.Base;

namespace AssetLib.Asset
{
	/// <summary>
	/// Asset 的摘要说明。
	/// </summary>
	public class Asset:BusinessBase
	{
		/// <summary>
		/// Passes the table name Assets_AssetsInfo to BusinessBase. delete(int), update and Update
		/// build their statements through the base class's Parameters and submit instead of writing
		/// SQL here.
		/// </summary>
		public Asset():base("Assets_AssetsInfo")
		{
		}
		/// <summary>
		/// Condition is appended as is after "Where 1=1", so it must start with a connective and
		/// may only use alias A. For example, " And A.Status='1'" gives "... Where 1=1  And
		/// A.Status='1'  Order By A.ID Desc". A null Condition lists every row.
		/// </summary>
		public DataTable Query(string Condition)
		{
			string SQLStr = " Select A.*\n From Assets_AssetsInfo A \n Where 1=1 " ;
            if (Condition != null) SQLStr += Condition;
			SQLStr += " Order By A.ID Desc " ;

			DataTable Result = new DataTable();

			DataSource.Query(SQLStr,null,Result);

			return Result;
		}
		/// <summary>
		///		资产查询
		/// </summary>
		/// <param name="strWhere">查询条件</param>
		/// <returns></returns>
		public DataTable QueryAssets(string strWhere)
		{
			// StatusName is computed from Status codes '0' to '6'. Any other value, NULL included,
			// falls to the Else branch, which gives the same text as '0'.
			string SQLStr = " Select A.*,\n " +
				@" Case  
When A.Status='0' then '未使用' 
When A.Status='1' Then '使用中'
When A.Status='2' Then '已报废'
When A.Status='3' Then '已遗失'
When A.Status='4' Then '已出售'
When A.Status='5' Then '借用中'
When A.Status='6' Then '已抵押'
Else '未使用' 
End As StatusName " ;
            // Three aliases read System_Department through different keys: D uses DepartmentID, D1
            // uses ManageDepartmentID and M1 uses ManageCompanyId. U and U1 read System_Users
            // through DealUserID and ManagerUserID. Because every join is a Left Join, a missing
            // lookup row gives NULL names and never drops the asset.
            SQLStr += " , D.DepartmentName As DepartmentName, D.AncestorName As AncestorName, D1.DepartmentName As ManageDepartmentName,D1.AncestorName As ManageAncestorName, M1.DepartmentName As ManageCompanyName,M1.AncestorName As ManageCompanyAncestorName, U.UserName As DealUserName,U1.UserName As ManagerUserName,B.CatalogName As ClassName,p1.ParamValueName as TypeName, ";
            SQLStr += " A.SupplierName  As SupplierNameF";
            // C1 holds, for each asset whose current Status is 1, the latest OpDate among its
            // Assets_AssetsChange rows with the listed subject codes. That value is returned as
            // UserDate. Assets with another status, or with no such change row, get NULL.
            SQLStr += @", C1.OpDate As UserDate 
From Assets_AssetsInfo A 
Left Join Assets_AssetsCatalog B on A.CatalogID=B.ID 
Left Join System_Department D On A.DepartmentID=D.DepartmentID 
Left Join System_Department D1 On A.ManageDepartmentID=D1.DepartmentID 
Left Join System_Department M1 On A.ManageCompanyId=M1.DepartmentID 
Left Join System_Users U On A.DealUserID=U.UserID 
Left Join System_Users U1 On A.ManagerUserID=U1.UserID 
Left Join System_ParamValue p1 WITH(NOLOCK) On A.TypeID=p1.ParamValue and p1.ParamTypeID='10102003' " +
				@" Left Join System_ParamValue p2 WITH(NOLOCK) On A.Attribute=p2.ParamValue and p2.ParamTypeID='10102005' " +
				@"Left Join (Select AssetsID,Max(OpDate) As OpDate From Assets_AssetsChange 
	 Where AssetsID IN(Select ID From Assets_AssetsInfo Where Status IN(1) ) And SubjectCode IN('6002','6003','6013')  Group By AssetsID 
		) C1 On A.ID=C1.AssetsID 
Where 1=1 ";
			// strWhere goes in before the department filter and the Order By. It must therefore be
			// a complete " And ..." fragment and must not leave a clause open.
			if(strWhere !=null)
			{
				SQLStr += strWhere;
			}
            // The department filter is added only when the session key ManageDepartmentsID is
            // present and non-empty. Its value only switches the filter on; the allowed
            // departments come from System_UserDepartmentRight for the session UserID. If UserID
            // is missing from the session while the switch is set, ToString throws.
            if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Length > 0)
            {
                // The Union with "Select 0" also keeps assets whose ManageDepartmentID is NULL
                // (turned into 0 by IsNull) or 0. For example, a user with rights to departments 5
                // and 9 sees assets managed by 5, by 9, or by none.
                SQLStr += " And Exists(Select 1 From (Select 0 DepartmentID Union Select DepartmentID From System_UserDepartmentRight Where UserID=" + HttpContext.Current.Session["UserID"].ToString() + ") DR Where IsNull(A.ManageDepartmentID,0)=DR.DepartmentID  )\n";
            }
			SQLStr +=" Order By A.ID Desc " ;

			DataTable Result = new DataTable();

			DataSource.Query(SQLStr,null,Result);

			return Result;
		}


        /// <summary>
        /// 根据使用部门的管理级别控制条件的查询
        /// 提供给资产申请里面的 部门的资产使用者处理过程针对资产的查询控制
        /// </summary>
        /// <param name="strWhere">查询条件</param>
        /// <returns></returns>
        public DataTable QueryAssets2(string strWhere)
        {
            // Builds the same select, joins and C1 subquery as QueryAssets(string). The only
            // difference is the session-based filter below, which tests the using department
            // rather than the managing department.
            string SQLStr = " Select A.*,\n " +
                @" Case  
When A.Status='0' then '未使用' 
When A.Status='1' Then '使用中'
When A.Status='2' Then '已报废'
When A.Status='3' Then '已遗失'
When A.Status='4' Then '已出售'
When A.Status='5' Then '借用中'
When A.Status='6' Then '已抵押'
Else '未使用' 
End As StatusName ";
            SQLStr += " , D.DepartmentName As DepartmentName, D.AncestorName As AncestorName, D1.DepartmentName As ManageDepartmentName,D1.AncestorName As ManageAncestorName, M1.DepartmentName As ManageCompanyName,M1.AncestorName As ManageCompanyAncestorName, U.UserName As DealUserName,U1.UserName As ManagerUserName,B.CatalogName As ClassName,p1.ParamValueName as TypeName, ";
            SQLStr += " A.SupplierName  As SupplierNameF";
            SQLStr += @", C1.OpDate As UserDate 
From Assets_AssetsInfo A 
Left Join Assets_AssetsCatalog B on A.CatalogID=B.ID 
Left Join System_Department D On A.DepartmentID=D.DepartmentID 
Left Join System_Department D1 On A.ManageDepartmentID=D1.DepartmentID 
Left Join System_Department M1 On A.ManageCompanyId=M1.DepartmentID 
Left Join System_Users U On A.DealUserID=U.UserID 
Left Join System_Users U1 On A.ManagerUserID=U1.UserID 
Left Join System_ParamValue p1 WITH(NOLOCK) On A.TypeID=p1.ParamValue and p1.ParamTypeID='10102003' " +
                @" Left Join System_ParamValue p2 WITH(NOLOCK) On A.Attribute=p2.ParamValue and p2.ParamTypeID='10102005' " +
                @"Left Join (Select AssetsID,Max(OpDate) As OpDate From Assets_AssetsChange 
	 Where AssetsID IN(Select ID From Assets_AssetsInfo Where Status IN(1) ) And SubjectCode IN('6002','6003','6013')  Group By AssetsID 
		) C1 On A.ID=C1.AssetsID 
Where 1=1 ";
            if (strWhere != null)
            {
                SQLStr += strWhere;
            }
            if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Length > 0)
            {
                // The filter compares IsNull(A.DepartmentID,0) with the user's allowed
                // departments, where QueryAssets(string) compares ManageDepartmentID. The same 0
                // row keeps assets that have no department.
                SQLStr += " And Exists(Select 1 From (Select 0 DepartmentID Union Select DepartmentID From System_UserDepartmentRight Where UserID=" + HttpContext.Current.Session["UserID"].ToString() + ") DR Where IsNull(A.DepartmentID,0)=DR.DepartmentID  )\n";
            }
            SQLStr += " Order By A.ID Desc ";

            DataTable Result = new DataTable();

            DataSource.Query(SQLStr, null, Result);

            return Result;
        }

        /// <summary>
        ///		资产查询
        /// </summary>
        /// <param name="strWhere">查询条件</param>
        /// <returns></returns>
        public DataTable QueryAssets(string strWhere, long assetID)
		{
			// C1 takes only the single newest Assets_AssetsChange row (Top 1 by ID Desc) for
			// assetID with the listed subject codes. Its NowUserID supplies NowUserName. C1 has at
			// most one row, so only the asset whose ID equals assetID can get a NowUserName; other
			// rows let through by strWhere get NULL. This overload applies no session department
			// filter.
			string SQLStr = " Select A.*,\n " +			
                            @" U.UserName As ManagerUserName,
                                U1.UserName As NowUserName 
                            From Assets_AssetsInfo A 
                            Left Join System_Users U On A.ManagerUserID=U.UserID 
                            Left Join (Select top 1 ID,AssetsID,OpDate,NowUserID  From Assets_AssetsChange 
		                            Where AssetsID IN(" + assetID + @") And SubjectCode IN('6002','6003','6004')  order by ID Desc  
	                            ) C1 On A.ID=C1.AssetsID 
                            Left Join System_Users U1 On C1.NowUserID = U1.UserID 
                            Where 1=1 ";
			if(strWhere !=null)
			{
				SQLStr += strWhere;
			}
			SQLStr +=" Order By A.ID Desc " ;

			DataTable Result = new DataTable();

			DataSource.Query(SQLStr,null,Result);

			return Result;
		}

        public DataTable GetUsedAssetsTable()
        {
            // The parameter value is used as a database-name prefix in "name..sysobjects", so it
            // must be a bare database name that can be placed directly into SQL text.
            string ywdmPath = new COSystemLib.Ado.SystemParamValue().getParamValue("100801", "2");
            string SQLStr = " DECLARE @SQL  VARCHAR(4000)  \n";
            SQLStr += " DECLARE @union1  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union2  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union3  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union4  VARCHAR(4000)=''  \n";
            // Each @unionN stays '' unless its table exists. The IF statements are joined together
            // without separators, which T-SQL accepts as consecutive statements in one batch.
            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_GB_实物资产更新报废遗失流程' and type = 'U')    set @union1='select 1 tb union '";
            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产审批流程子表' and type = 'U')    set @union2='select 2 tb union '";
            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产转移审批流程' and type = 'U')    set @union3='select 3 tb union '";
            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产转移申请流程子表' and type = 'U')    set @union4='select 4 tb union '";
            // The four fragments each end with "union", and the constant " select 0 tb" closes the
            // expression. This means the text is valid whatever combination of tables exists.
            SQLStr += " SELECT @SQL='select * from ('+@union1+@union2+@union3+@union4+' select 0 tb) as TM'";
            SQLStr += " exec(@SQL) ";
            
            DataTable Result = new DataTable();
            DataSource.Query(SQLStr, null, Result);

            return Result;
        }
		/// <summary>
		///		我的资产
		/// </summary>
		/// <param name="strWhere">查询条件</param>
		/// <returns></returns>
		public DataTable MyAssets(string strWhere)
		{
			// C is the newest Assets_AssetsChange row per asset, found by a self anti-join: a row
			// is kept only when no row for the same AssetsID has a larger ID. Its OpDate becomes
			// ChangeDate. Nothing here restricts rows to the current user; strWhere has to do
			// that.
			string SQLStr = " Select A.*,C.OpDate As ChangeDate,\n "+
				@" Case  
When A.Status='0' then '未使用' 
When A.Status='1' Then '使用中'
When A.Status='2' Then '已报废'
When A.Status='3' Then '已遗失'
When A.Status='4' Then '已出售'
When A.Status='5' Then '借用中'
When A.Status='6' Then '已抵押'
Else '未使用' 
End As StatusName "+ 
				@" , D.DepartmentName As DepartmentName, U.UserName As DealUserName,U1.UserName As ManagerUserName,B.CatalogName As ClassName
From Assets_AssetsInfo A 
Left Join Assets_AssetsCatalog B on A.CatalogID=B.ID 
Left Join System_Department D On A.DepartmentID=D.DepartmentID 
Left Join System_Users U On A.DealUserID=U.UserID 
Left Join System_Users U1 On A.ManagerUserID=U1.UserID 
Left Join (Select A.* From Assets_AssetsChange A 
Left Join Assets_AssetsChange B On A.AssetsID=B.AssetsID And A.ID <B.ID 
Where B.ID Is Null ) C On A.ID=C.AssetsID 
Where 1=1 ";
			if(strWhere !=null)
			{
				SQLStr += strWhere;
			}
			SQLStr +=" Order By A.ID Desc " ;

			DataTable Result = new DataTable();

			DataSource.Query(SQLStr,null,Result);

			return Result;
		}
        /// <summary>
        /// 盘点
        /// </summary>
        /// <param name="ids">资产ID列表</param>
        /// <returns></returns>
        public DataTable Check(string ids)
        {
            // ToIdList turns ids into a numeric list. Only rows still at IsCheck=0 change, and
            // @@ROWCOUNT is returned as the single-cell column RowNum. For example, ids "3, 7,x"
            // becomes "3,7"; if asset 3 was already checked, RowNum is 1. With no valid ids the
            // clause is "ID in (NULL)" and RowNum is 0.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("update Assets_AssetsInfo set IsCheck=1 where IsCheck=0 and  ID in ({0})", ToIdList(ids));
            sb.AppendLine(" select @@ROWCOUNT as RowNum");
            DataTable result = new DataTable();
            DataSource.Query(sb.ToString(), null, result);
            return result;
        }
        /// <summary>
        /// 撤销盘点
        /// </summary>
        /// <param name="ids">资产ID列表</param>
        /// <returns></returns>
        public DataTable UnCheck(string ids)
        {
            // Mirrors Check: only rows at IsCheck=1 are reset to 0, and RowNum counts just those
            // rows.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("update Assets_AssetsInfo set IsCheck=0 where IsCheck=1 and  ID in ({0})", ToIdList(ids));
            sb.AppendLine(" select @@ROWCOUNT as RowNum");
            DataTable result = new DataTable();
            DataSource.Query(sb.ToString(), null, result);
            return result;
        }
        /// <summary>
        /// Each Hashtable entry becomes a VarChar(2000) parameter named by its key and filled with
        /// the value's string form. The keys must therefore match what the stored procedure
        /// Asset_Assets_InventoryReport expects. A null value makes ToString throw. Every exception
        /// is swallowed, and whatever Result holds at that point, possibly nothing, is returned.
        /// </summary>
        public DataTable ReportLose(Hashtable ht)
        {
            DataTable Result = new DataTable();
            try
            {
                ParameterList paramList = new ParameterList();
                IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    paramList.addParameter(myEnumerator.Key.ToString(), System.Data.SqlDbType.VarChar, 2000, myEnumerator.Value.ToString());
                }
                DataSource.RunProc("Asset_Assets_InventoryReport", paramList, Result);
                // clareParameters runs only on the success path; when an exception occurs the list
                // is simply dropped.
                paramList.clareParameters();
                return Result;
            }
            catch
            {
                return Result;
            }
        }
        /// <summary>
        /// Returns the number of months from the account period of Date to the account period of
        /// today. Each period value from dbo.Wygl_Charge_GetAccountBook gets '01' appended and is
        /// converted to a date, so that function has to return a yyyyMM-style number for the
        /// conversion to work. A Date in an earlier period gives a positive result. The select
        /// always returns one row.
        /// </summary>
        public int GetAccountMonth(DateTime Date)
        {
            string queryString = "select DateDiff(Month, Convert(DateTime,Convert(varchar(20),dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),'" + Date.ToString("yyyyMMdd") + "',112)))+'01') \n"
                + ",  Convert(DateTime,Convert(varchar(20), dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),GetDate(),112))) +'01')) \n";
            DataTable Result = new DataTable();
            DataSource.Query(queryString, null, Result);
            return PublicFuction.CNullToInt(Result.Rows[0][0]);
        }
        /// <summary>
        /// Sums a remaining value over the assets matched by Condition, which is appended raw and
        /// uses alias A. Per asset: AmendsMonth NULL or 0 gives OrgValue. If AmendsMonth minus
        /// elapsed months is below 0, the result is 0. If elapsed is negative, it is OrgValue.
        /// Otherwise it is OrgValue/AmendsMonth*(AmendsMonth-elapsed). For example, OrgValue 1200,
        /// AmendsMonth 12 and 3 elapsed months give 1200/12*9 = 900. The total is rounded to 2
        /// places.
        /// </summary>
        public decimal GetAmendsSum(string Condition, DateTime LoseDate)
        {
            // @NowAccount is the account period of LoseDate. Its first day is the reference point
            // for the elapsed months counted from each asset's FinanceDate, or from the current
            // date when FinanceDate is NULL.
            string queryString = " Declare  @NowAccount bigint \nselect @NowAccount=dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),'" + LoseDate.ToString("yyyyMMdd") + "',112)) \n"
                + " Select convert(decimal(16,2),Round(sum(A.AmendsSum),2)) AmendsSum From ( \n"
                + " select AmendsMonth,OrgValue, \n"
                + " Case  When IsNull(A.AmendsMonth,0)=0 Then A.OrgValue \n"
                + "when IsNull(AmendsMonth,0)- \n"
                + "DateDiff(month,\n"
                + "IsNull(A.FinanceDate,GetDate()), \n"
                + "Convert(DateTime,convert(varchar(20),@NowAccount)+'01') \n"
                + ")<0 Then 0 \n"
                + " When DateDiff(month, \n"
                + " IsNull(A.FinanceDate,GetDate()),  \n"
                + "  Convert(DateTime,convert(varchar(20),@NowAccount)+'01')  \n"
                + "  )<0 Then A.OrgValue \n"
                + "Else  \n"
                + "OrgValue/AmendsMonth*( \n"
                + "IsNull(AmendsMonth,0)- \n"
                + "DateDiff(month, \n"
                + "IsNull(A.FinanceDate,GetDate()), \n"
                + "Convert(DateTime,convert(varchar(20),@NowAccount)+'01') \n"
                + ") ) End As AmendsSum \n"
                + "from Assets_AssetsInfo A \n"
                + " Where 1=1 " + Condition + " \n"
                + ")A \n";
            DataTable Result = new DataTable();
            DataSource.Query(queryString, null, Result);
            // A bare aggregate always produces one row (NULL when nothing matches). The 0 fallback
            // is therefore reached only if the query returned no rows at all.
            if (Result.Rows.Count > 0)
                return PublicFuction.CNullToDec(Result.Rows[0][0]);
            else return new decimal(0);
        }
        /// <summary>
        /// Fills the same stored procedure as ReportLose from named arguments. The two date strings
        /// are added only when non-empty, so the procedure then uses its own handling for them. The
        /// other seven are always passed, even when null. Any exception is swallowed and an empty
        /// table is returned.
        /// </summary>
        public DataTable AssetsList(string BeginDate, string EndDate, string AssetsID, string DepartmentID, string TypeID, string CatalogID,
            string ManagerUserID, string Source, string SubjectCode)
        {
            DataTable Result = new DataTable();
            try
            {
                ParameterList paramList = new ParameterList();
                if (BeginDate != null && !BeginDate.Equals("")) paramList.addParameter("@BeginDateStr", System.Data.SqlDbType.VarChar, 10, BeginDate);
                if (EndDate != null && !EndDate.Equals("")) paramList.addParameter("@EndDateStr", System.Data.SqlDbType.VarChar, 10, EndDate);
                paramList.addParameter("@AssetsID", System.Data.SqlDbType.VarChar, 20, AssetsID);
                paramList.addParameter("@DepartmentID", System.Data.SqlDbType.VarChar, 20, DepartmentID);
                paramList.addParameter("@TypeID", System.Data.SqlDbType.VarChar, 20, TypeID);
                paramList.addParameter("@CatalogID", System.Data.SqlDbType.VarChar, 20, CatalogID);
                paramList.addParameter("@ManagerUserID", System.Data.SqlDbType.VarChar, 20, ManagerUserID);
                paramList.addParameter("@Source", System.Data.SqlDbType.VarChar, 20, Source);
                paramList.addParameter("@SubjectCode", System.Data.SqlDbType.VarChar, 20, SubjectCode);
                DataSource.RunProc("Asset_Assets_InventoryReport", paramList, Result);
                paramList.clareParameters();
            }
            catch
            {
            }
            return Result;
        }
        /// <summary>
        /// Year, Month and the session UserID are passed as BigInt parameters from their string
        /// forms. A missing session UserID throws inside the try, so it silently yields an empty
        /// table, like any other failure here.
        /// </summary>
        public DataTable AssetsSum(string Year, string Month)
        {
            DataTable Result = new DataTable();
            try
            {
                ParameterList paramList = new ParameterList();
                paramList.addParameter("@Year", System.Data.SqlDbType.BigInt, 0, Year);
                paramList.addParameter("@Month", System.Data.SqlDbType.BigInt, 0, Month);
                paramList.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("Asset_Assets_DepartmentReport", paramList, Result);
                paramList.clareParameters();
            }
            catch
            {
            }
            return Result;
        }
        /// <summary>
        /// Returns true when some asset already uses the code AssetID, with single quotes doubled
        /// inside the literal. When OldAssetID is given, that code is excluded, so when an asset is
        /// edited it does not clash with its own current code. For example, AssetID "A2" with
        /// OldAssetID "A1" is true only if "A2" exists. When both are equal the result is always
        /// false. A null AssetID is compared as ''.
        /// </summary>
        public bool TestAssetID(string AssetID, string OldAssetID)
        {
            string SQLStr = " Select Top 1 AssetsID From Assets_AssetsInfo \n"
                        + " Where AssetsID In ('" + (AssetID ?? "").Replace("'", "''") + "') \n";
            if (OldAssetID != null && !OldAssetID.Equals(""))
            {
                SQLStr += " And AssetsID Not In('" + OldAssetID.Replace("'", "''") + "') \n ";
            }
            DataTable Result = new DataTable();
            DataSource.Query(SQLStr, null, Result);
            if (Result.Rows.Count > 0)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Like TestAssetID without the exclusion. The code is also searched in a column of a
        /// workflow table in the database named by the parameter value, so a code already entered
        /// in that workflow counts as taken. That table must exist, or the query fails.
        /// </summary>
        public bool TestAllAssetID(string AssetID)
        {
            string ywdmPath = new COSystemLib.Ado.SystemParamValue().getParamValue("100801", "2");
            string SQLStr = " Select Top 1 AssetsID From  \n"
                        + " ( select AssetsID From Assets_AssetsInfo(nolock)  union select 编号 AssetsID From " + ywdmPath + "..BPM_固定资产审批流程子表 with(nolock)  ) as AAI \n"
                        + " Where AAI.AssetsID In ('" + (AssetID ?? "").Replace("'", "''") + "') \n";
            DataTable Result = new DataTable();
            DataSource.Query(SQLStr, null, Result);
            if (Result.Rows.Count > 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Hands the copy to the stored procedure Asset_Asset_Copy with the new code, the source
        /// row ID and the static COSystemLib.Ado.SystemUsers.UserID. The procedure's ReturnCode is
        /// returned as it comes.
        /// </summary>
        public ReturnCode Copy(string AssetsID, long ID)
        {
            ReturnCode RCode = new ReturnCode();
            ParameterList paramList = new ParameterList();
            paramList.addParameter("@AssetsID", System.Data.SqlDbType.VarChar, 200, AssetsID);
            paramList.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            paramList.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, COSystemLib.Ado.SystemUsers.UserID);

            RCode = DataSource.RunProc("Asset_Asset_Copy", paramList);
            paramList.clare();
            return RCode;
        }
        /// <summary>
        /// Fills placeholders in the template Code from three lookups. Each placeholder is replaced
        /// in braced form first and then as a bare word, so both spellings work and no braces are
        /// left behind. For example, "{CatalogID}-{TypeID}-001" with SimpleCode "PC" and ParamValue
        /// "03" gives "PC-03-001". A Code of null throws when a lookup finds a row.
        /// </summary>
        public string GetCode(int CatalogID, int TypeID, string ManageCompanyId, string Code)
        {
            DataTable dt = new DataTable();
            DataSource.Query("Select SimpleCode From Assets_AssetsCatalog Where ID=" + CatalogID, null, dt);
            if (dt.Rows.Count > 0)
            {
                Code = Code.Replace("{CatalogID}", dt.Rows[0][0].ToString());
                // The bare-word replacement also changes the same letters anywhere else in the
                // template, including inside longer words.
                Code = Code.Replace("CatalogID", dt.Rows[0][0].ToString());
            }

            dt = new DataTable();
            DataSource.Query("Select ParamValue From System_ParamValue Where ParamTypeID='10102003' And ParamValueID=" + TypeID, null, dt);
            if (dt.Rows.Count > 0)
            {
                Code = Code.Replace("{TypeID}", dt.Rows[0][0].ToString());
                Code = Code.Replace("TypeID", dt.Rows[0][0].ToString());
            }

            dt = new DataTable();
            long companyId;
            // A ManageCompanyId that does not parse leaves companyId at 0. The lookup then uses
            // DepartmentID=0, and the company code is substituted only if it is non-empty.
            long.TryParse(ManageCompanyId, out companyId);
            DataSource.Query("Select DepartmentCode From System_Department Where DepartmentID=" + companyId, null, dt);
            if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0][0].ToString()))
            {
                Code = Code.Replace("{CompanyCode}", dt.Rows[0][0].ToString());
                Code = Code.Replace("CompanyCode", dt.Rows[0][0].ToString());
            }
            return Code;
        }
        /// <summary>
        /// Joins the array with commas and lets ToIdList keep only numeric entries. For example,
        /// {"4","x","9"} selects IDs 4 and 9. A null or empty array returns a DataTable with no
        /// columns and no rows, without querying.
        /// </summary>
        public DataTable GetAssetByIdList(string[] IdList)
        {
            DataTable result = new DataTable();
            if (IdList != null && IdList.Length > 0)
            {
                string strWhere = "";
                foreach (string id in IdList)
                {
                    strWhere += id + ",";
                }
                strWhere = strWhere.Remove(strWhere.Length - 1);
                string queryString = "SELECT ID,AssetsID,AssetsName,CatalogID FROM Assets_AssetsInfo WHERE ID IN (" + ToIdList(strWhere) + ")";
                DataSource.Query(queryString, null, result);
            }
            return result;
        }

        /// <summary>
        /// 根据部门ID查找资产
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public DataTable QueryDepartmentAsset(string DepartmentID, string strWhere)
        {
            // DepartmentID is quoted with its single quotes doubled. When it is null,
            // string.Format writes an empty string, so the test becomes ManageDepartmentID=''.
            // strWhere is appended raw after it and should start with a connective.
            string queryString = string.Format("SELECT * FROM Assets_AssetsInfo WHERE ManageDepartmentID='{0}' {1}", DepartmentID == null ? null : DepartmentID.Replace("'", "''"), strWhere);

            DataTable result = new DataTable();
            DataSource.Query(queryString, null, result);
            return result;
        }

        /// <summary>
        /// 获取资产流程的状态
        /// </summary>
        /// <param name="AssetsIDList">资产ID</param>
        /// <returns></returns>
        public DataTable GetActionState(string AssetsIDList)
        {
            // The ID list ends up inside a string literal that is itself run by exec, so it is
            // quoted for two levels. For example, "A1,A2" becomes "''A1'',''A2''" here, and
            // 'A1','A2' in the executed @SQL. Each single quote inside an ID is doubled twice for
            // the same reason. Commas always separate IDs, and a null list becomes one empty ID.
            AssetsIDList = "''" + (AssetsIDList ?? "").Replace("'", "''''") + "''";
            AssetsIDList = AssetsIDList.Replace(",", "'',''");
            // Like GetUsedAssetsTable, each workflow table is referenced only inside a dynamic
            // string that is built after its existence check. A database missing one of the tables
            // therefore still produces a runnable statement.
            string ywdmPath = new COSystemLib.Ado.SystemParamValue().getParamValue("100801", "2");
            string SQLStr = " DECLARE @SQL  VARCHAR(4000)  \n";
            SQLStr += " DECLARE @union1  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union2  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union3  VARCHAR(4000)=''  \n";
            SQLStr += " DECLARE @union4  VARCHAR(4000)=''  \n";

            // Each existing table contributes "select TaskID, <code column> AssetsID ... union".
            // The code column differs per table, and the alias gives all pieces the same two
            // column names.
            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_GB_实物资产更新报废遗失流程' and type = 'U')    set @union1='select TaskID, 资产编号 AssetsID from  " + ywdmPath + "..BPM_GB_实物资产更新报废遗失流程 with(nolock) where 资产编号 in (" + AssetsIDList + ") union '";

            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产审批流程子表' and type = 'U')    set @union2='select TaskID, 编号 AssetsID from  " + ywdmPath + "..BPM_固定资产审批流程子表 with(nolock) where 编号 in (" + AssetsIDList + ") union '";

            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产转移审批流程' and type = 'U')    set @union3='select TaskID, 资产编号 AssetsID from " + ywdmPath + "..BPM_固定资产转移审批流程 with(nolock) where 资产编号 in (" + AssetsIDList + ") union '";

            SQLStr += "IF exists (select 1 from " + ywdmPath + "..sysobjects where name = 'BPM_固定资产转移申请流程子表' and type = 'U')    set @union4='select TaskID, 设备编号 AssetsID from " + ywdmPath + "..BPM_固定资产转移申请流程子表 with(nolock) where 设备编号 in (" + AssetsIDList + ") union '";


            // The constant row with empty TaskID and AssetsID closes the union. The result is then
            // matched to BPMInstTasks rows in state Running by TaskID. The output is AssetsID,
            // SerialNum and TaskID for each listed asset with a running workflow. All of this,
            // including the ID list, must fit in the VARCHAR(4000) @SQL.
            SQLStr += " SELECT @SQL='select AssetsID,SerialNum,TM.TaskID from ('+@union1+@union2+@union3+@union4+' select '''' TaskID,'''' AssetsID) as TM , (select taskid, SerialNum from  " + ywdmPath + "..BPMInstTasks with(nolock) Where State=''Running'') BT Where TM.TaskID = BT.TaskID'";
            SQLStr += " exec(@SQL) ";

            DataTable Result = new DataTable();
            DataSource.Query(SQLStr, null, Result);

            return Result;
        }



        #region Add
        /// <summary>
        /// Packs the arguments into a Hashtable keyed by column name and inserts it through Add.
        /// Status defaults to "0" when empty. IsCheck and LinkTaskID go in as numbers and are
        /// turned into text by Add. The new row's ID comes back through MaxAssetsID and the
        /// ReturnCode's Code is returned. No FinanceDate key is added, so Add's AccountMonth step
        /// does not run on this path.
        /// </summary>
        public int add(string AssetsID, string FixedAssetsID, string AssetsName, string CatalogID, string Spec, string Units, string TypeID, string Source, string Brand, string Amouts,
            string OrgValue, string SupplierID, string SupplierName, string BuyDate, string OpDate, string DealUserID, string Place, string DepartmentID,
            string ManagerUserID, string Status, string BillCode, string BuyAccount, string SupplierContacts, string SupplierPhone, string DoupCompanyName, string DoupCompanyID, string DoupContacts, string DoupPhone, string DoupAdd, string DoupBeginDate,
            string DoupEndDate, string DoupEvidence, string Remark,
            string NoTaxAmount, string TaxRate, string ManageCompanyId, int IsCheck, long LinkTaskID, out long MaxAssetsID, string AssetOwnerName)
        {
            MaxAssetsID = 0;
            Hashtable ht = new Hashtable();
            ht.Add("AssetsID", AssetsID);
            ht.Add("FixedAssetsID", FixedAssetsID);
            ht.Add("AssetsName", AssetsName);
            ht.Add("CatalogID", CatalogID);
            ht.Add("Spec", Spec);
            ht.Add("Units", Units);
            ht.Add("TypeID", TypeID);
            ht.Add("Brand", Brand);
            ht.Add("Amouts", Amouts);
            ht.Add("OrgValue", OrgValue);
            ht.Add("Source", Source);
            ht.Add("SupplierID", SupplierID);
            ht.Add("SupplierName", SupplierName);
            ht.Add("BuyDate", BuyDate);
            ht.Add("OpDate", OpDate);
            ht.Add("DealUserID", DealUserID);
            ht.Add("Place", Place);
            ht.Add("DepartmentID", DepartmentID);
            ht.Add("ManagerUserID", ManagerUserID);
            if (Status != null && !Status.Equals(""))
                ht.Add("Status", Status);
            else ht.Add("Status", "0");
            ht.Add("BillCode", BillCode);
            ht.Add("BuyAccount", BuyAccount);
            ht.Add("SupplierContacts", SupplierContacts);
            ht.Add("SupplierPhone", SupplierPhone);
            ht.Add("DoupCompanyName", DoupCompanyName);
            ht.Add("DoupCompanyID", DoupCompanyID);
            ht.Add("DoupContacts", DoupContacts);
            ht.Add("DoupPhone", DoupPhone);
            ht.Add("DoupAdd", DoupAdd);
            ht.Add("DoupBeginDate", DoupBeginDate);
            ht.Add("DoupEndDate", DoupEndDate);
            ht.Add("DoupEvidence", DoupEvidence);
            ht.Add("Remark", Remark);
            ht.Add("NoTaxAmount", NoTaxAmount);
            ht.Add("TaxRate", TaxRate);
            ht.Add("ManageCompanyId", ManageCompanyId);
            ht.Add("IsCheck", IsCheck);
            ht.Add("LinkTaskID", LinkTaskID);
            ht.Add("AssetOwnerName", AssetOwnerName);
            COSystemLib.Base.ReturnCode rtn = Add(ht, out MaxAssetsID);
            return rtn.Code;
        }
        /// <summary>
        /// Each Hashtable key becomes a bracketed column name. Each value is passed through
        /// CStrToSqlStr, with double quotes changed to ’ and CR/LF removed, then single-quoted. A
        /// null or empty value becomes NULL. Columns and values are appended in the same loop, so
        /// they stay aligned even though the Hashtable order is arbitrary.
        /// </summary>
        public ReturnCode Add(Hashtable ht, out long ID)
        {
            ID = 0;
            ReturnCode Result = new ReturnCode();
            StringBuilder strField = new StringBuilder();
            StringBuilder strValue = new StringBuilder();
            StringBuilder SB = new StringBuilder();
            SB.Append("Begin Transaction \nInsert Into Assets_AssetsInfo\n(");
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                strField.Append("[" + PublicFuction.CStrToSqlStr(myEnumerator.Key.ToString()) + "],");
                if (myEnumerator.Value != null && !myEnumerator.Value.ToString().Equals(""))
                {
                    strValue.Append("'" + Regex.Replace(PublicFuction.CStrToSqlStr(myEnumerator.Value.ToString().Replace("\"", "’")), @"[\n\r]", "") + "',");
                }
                else
                {
                    strValue.Append("NULL,");
                }
            }
            // Substring drops the trailing comma left by the loop from both the column list and
            // the value list.
            if (!strField.ToString().Equals(""))
                SB.Append(strField.ToString().Substring(0, strField.ToString().Length - 1) + "\n)Values(\n" + strValue.ToString().Substring(0, strValue.ToString().Length - 1) + ")\n");
            // Selecting SCOPE_IDENTITY() returns the new row's ID as the first result set, which
            // is read into ID below.
            SB.Append(" Select SCOPE_IDENTITY()\n");

            if (ht["FinanceDate"] != null)
            {
                // Only when a FinanceDate key is present, AccountMonth is derived from the stored
                // FinanceDate. SCOPE_IDENTITY() still refers to the insert made earlier in this
                // batch.
                SB.Append(" Update Assets_AssetsInfo Set AccountMonth=dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),FinanceDate,112)) Where ID=SCOPE_IDENTITY() \n");
            }
            SB.Append("Commit Transaction");
            DataTable dt = new DataTable();
            Result = DataSource.Query(SB.ToString(), null, dt);
            // If no ID row came back, the returned ReturnCode's Code is set to -100 and ID stays
            // 0.
            if (dt.Rows.Count > 0)
            {
                ID = PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else Result.Code = -100;

            return Result;
        }
        #endregion

        /// <summary>
        /// 修改一条资产记录
        /// </summary>
        public ReturnCode Edit(Hashtable ht, long ID)
        {
            // Builds a SET list from the Hashtable, with single quotes in values doubled. A value
            // that is empty or only whitespace is written as Null, which clears the column. A null
            // value throws on ToString. Keys are used as column names unchanged, so they must be
            // exact column names.
            StringBuilder SB = new StringBuilder();
            string tmpStr = "Begin Transaction \nUpdate Assets_AssetsInfo Set ";
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                SB.Append("\n [" + myEnumerator.Key.ToString() + "]=");
                if (!myEnumerator.Value.ToString().Trim().Equals(""))
                {
                    SB.Append("'" + myEnumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else SB.Append("Null,");
            }
            if (!SB.ToString().Equals(""))
            {
                tmpStr += SB.ToString().Substring(0, SB.ToString().Length - 1) + " \n Where ID=" + ID + " \n";
            }
            // The AccountMonth recomputation runs after the SET in the same transaction, so it
            // reads the FinanceDate just written.
            if (ht["FinanceDate"] != null)
            {
                tmpStr += " Update Assets_AssetsInfo Set AccountMonth=dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),FinanceDate,112)) Where ID=" + ID + " \n";
            }
            tmpStr += "Commit Transaction";

            ReturnCode rc = DataSource.Execute(tmpStr, null);
            return rc;

        }
        #region Delete
        /// <summary>
        /// Adds an ID condition to the base class parameters and submits a delete through
        /// BusinessBase, returning submit's result.
        /// </summary>
        public int delete(int ID)
        {
            this.Parameters.addConditions("AND", "ID=" + ID.ToString());
            return this.submit(BusinessBase.OperatorType.Del);
        }
        /// <summary>
        /// Deletes only assets whose change history has no row with a SubjectCode other than
        /// '6001'. Their change rows and depreciation details go first. The count is taken before
        /// the asset rows are removed, so it equals the number of assets deleted. For example, with
        /// ids "5,6", where asset 6 has a change row under another code, Count is 1 and only 5 is
        /// deleted.
        /// </summary>
        public int delete(string ID)
        {
            //删除
            ID = ToIdList(ID);
            string queryString = @" --可以删除1.没有归还记录，2.在未使用状态的资产；并且删除日志。
Select AssetsID Into #AssetsInfo From Assets_AssetsChange Where AssetsID IN(" + ID + @") And SubjectCode Not In ('6001') --存在非购入记录
Delete Assets_AssetsChange Where AssetsID IN(" + ID + @") And AssetsID Not In (Select Convert(varchar(20),AssetsID) From #AssetsInfo) 
Delete Assets_DepreciateDetail Where AssetsID IN(" + ID + @") And AssetsID Not In (Select Convert(varchar(20),AssetsID) From #AssetsInfo) 
Select Count(*) As Count From  Assets_AssetsInfo Where  ID IN( " + ID + @") And ID Not In (Select Convert(varchar(20),AssetsID) From #AssetsInfo) 
Delete Assets_AssetsInfo Where  ID IN( " + ID + @") And ID Not In (Select Convert(varchar(20),AssetsID) From #AssetsInfo) 
Drop Table #AssetsInfo ";


            DataTable Result = new DataTable();

            DataSource.Query(queryString, null, Result);
            // "Select ... Into" returns no result set, so the first table row is the Count select.
            return PublicFuction.CNullToInt(Result.Rows[0][0]);
        }
        #endregion
        #region Update
        /// <summary>
        /// Sets the base class parameters for a modify of the row with ID id. Most optional fields
        /// are sent as null when empty, which clears the column. Amouts and OrgValue default to
        /// "0". Spec is cleaned the same way as in Add. NoTaxAmount maps "" to "0" and null to "".
        /// TaxRate null becomes "". Remark passes "" through unchanged. FixedAssetsID, AssetsName,
        /// CatalogID and ManageCompanyId are passed exactly as given.
        /// </summary>
        public int update(string AssetsID, string FixedAssetsID, string AssetsName, string CatalogID, string Spec, string Units, string TypeID, string Source, string Brand, string Amouts,
            string OrgValue, string SupplierID, string SupplierName, string BuyDate, string OpDate, string DealUserID, string Place, string DepartmentID,
            string ManagerUserID, string Status,
            string Remark, string BillCode, string BuyAccount, string SupplierContacts, string SupplierPhone, string DoupCompanyName, string DoupCompanyID, string DoupContacts, string DoupPhone, string DoupAdd, string DoupBeginDate,
            string DoupEndDate, string DoupEvidence,
            string NoTaxAmount, string TaxRate, string ManageCompanyId, long LinkTaskID, string id, string AssetOwnerName)
        {
            if (AssetsID != null && !AssetsID.Equals(""))
                this.Parameters.addParameter("@AssetsID", AssetsID);
            else this.Parameters.addParameter("@AssetsID", null);
            this.Parameters.addParameter("@FixedAssetsID", FixedAssetsID);
            this.Parameters.addParameter("@AssetsName", AssetsName);
            this.Parameters.addParameter("@CatalogID", CatalogID);
            if (Spec != null && !Spec.Equals(""))
                this.Parameters.addParameter("@Spec", Regex.Replace(PublicFuction.CStrToSqlStr(Spec.Replace("\"", "’")), @"[\n\r]", ""));
            else this.Parameters.addParameter("@Spec", null);
            if (TypeID != null && !TypeID.Equals(""))
                this.Parameters.addParameter("@TypeID", TypeID);
            else this.Parameters.addParameter("@TypeID", null);
            if (Brand != null && !Brand.Equals(""))
                this.Parameters.addParameter("@Brand", Brand);
            else this.Parameters.addParameter("@Brand", null);
            if (Source != null && !Source.Equals(""))
                this.Parameters.addParameter("@Source", Source);
            else this.Parameters.addParameter("@Source", null);
            if (Units != null && !Units.Equals(""))
                this.Parameters.addParameter("@Units", Units);
            else this.Parameters.addParameter("@Units", null);
            if (Amouts != null && !Amouts.Equals(""))
                this.Parameters.addParameter("@Amouts", Amouts);
            else this.Parameters.addParameter("@Amouts", "0");
            if (OrgValue != null && !OrgValue.Equals(""))
                this.Parameters.addParameter("@OrgValue", OrgValue);
            else this.Parameters.addParameter("@OrgValue", "0");

            if (SupplierID != null && !SupplierID.Equals(""))
                this.Parameters.addParameter("@SupplierID", SupplierID);
            else this.Parameters.addParameter("@SupplierID", null);
            if (SupplierName != null && !SupplierName.Equals(""))
                this.Parameters.addParameter("@SupplierName", SupplierName);
            else this.Parameters.addParameter("@SupplierName", null);

            if (BuyDate != null && !BuyDate.Equals(""))
                this.Parameters.addParameter("@BuyDate", BuyDate);
            else this.Parameters.addParameter("@BuyDate", null);
            if (OpDate != null && !OpDate.Equals(""))
                this.Parameters.addParameter("@OpDate", OpDate);
            else this.Parameters.addParameter("@OpDate", null);
            if (DealUserID != null && !DealUserID.Equals(""))
                this.Parameters.addParameter("@DealUserID", DealUserID);
            else this.Parameters.addParameter("@DealUserID", null);
            if (Place != null && !Place.Equals(""))
                this.Parameters.addParameter("@Place", Place);
            else this.Parameters.addParameter("@Place", null);
            if (BillCode != null && !BillCode.Equals(""))
                this.Parameters.addParameter("@BillCode", BillCode);
            else this.Parameters.addParameter("@BillCode", null);
            if (BuyAccount != null && !BuyAccount.Equals(""))
                this.Parameters.addParameter("@BuyAccount", BuyAccount);
            else this.Parameters.addParameter("@BuyAccount", null);
            if (SupplierContacts != null && !SupplierContacts.Equals(""))
                this.Parameters.addParameter("@SupplierContacts", SupplierContacts);
            else this.Parameters.addParameter("@SupplierContacts", null);
            if (SupplierPhone != null && !SupplierPhone.Equals(""))
                this.Parameters.addParameter("@SupplierPhone", SupplierPhone);
            else this.Parameters.addParameter("@SupplierPhone", null);
            if (DoupCompanyName != null && !DoupCompanyName.Equals(""))
                this.Parameters.addParameter("@DoupCompanyName", DoupCompanyName);
            else this.Parameters.addParameter("@DoupCompanyName", null);
            if (DoupCompanyID != null && !DoupCompanyID.Equals(""))
                this.Parameters.addParameter("@DoupCompanyID", DoupCompanyID);
            else this.Parameters.addParameter("@DoupCompanyID", null);
            if (DoupContacts != null && !DoupContacts.Equals(""))
                this.Parameters.addParameter("@DoupContacts", DoupContacts);
            else this.Parameters.addParameter("@DoupContacts", null);
            if (DoupPhone != null && !DoupPhone.Equals(""))
                this.Parameters.addParameter("@DoupPhone", DoupPhone);
            else this.Parameters.addParameter("@DoupPhone", null);
            if (DoupAdd != null && !DoupAdd.Equals(""))
                this.Parameters.addParameter("@DoupAdd", DoupAdd);
            else this.Parameters.addParameter("@DoupAdd", null);
            if (DoupBeginDate != null && !DoupBeginDate.Equals(""))
                this.Parameters.addParameter("@DoupBeginDate", DoupBeginDate);
            else this.Parameters.addParameter("@DoupBeginDate", null);
            if (DoupEndDate != null && !DoupEndDate.Equals(""))
                this.Parameters.addParameter("@DoupEndDate", DoupEndDate);
            else this.Parameters.addParameter("@DoupEndDate", null);
            if (DoupEvidence != null && !DoupEvidence.Equals(""))
                this.Parameters.addParameter("@DoupEvidence", DoupEvidence);
            else this.Parameters.addParameter("@DoupEvidence", null);
            if (Remark != null)
                this.Parameters.addParameter("@Remark", Remark);
            else this.Parameters.addParameter("@Remark", null);
            if (NoTaxAmount != null)
                this.Parameters.addParameter("@NoTaxAmount", NoTaxAmount == "" ? "0" : NoTaxAmount);
            else this.Parameters.addParameter("@NoTaxAmount", "");
            if (TaxRate != null)
                this.Parameters.addParameter("@TaxRate", TaxRate);
            else this.Parameters.addParameter("@TaxRate", "");
            // A LinkTaskID of 0 is sent as the text "0", so the column is set to 0 rather than
            // cleared.
            if (LinkTaskID != 0)
                this.Parameters.addParameter("@LinkTaskID", LinkTaskID.ToString());
            else this.Parameters.addParameter("@LinkTaskID", "0");
            if (AssetOwnerName != null && !AssetOwnerName.Equals(""))
                this.Parameters.addParameter("@AssetOwnerName", AssetOwnerName);
            else
                this.Parameters.addParameter("@AssetOwnerName", null);

            this.Parameters.addParameter("@ManageCompanyId", ManageCompanyId);
            // id is placed into the condition text unchanged, so it must be a plain numeric ID.
            this.Parameters.addConditions("AND", "ID=" + id);
            return this.submit(BusinessBase.OperatorType.Mod, BusinessBase.LoggerType.Common);
        }
        #endregion

        #region Update
        /// <summary>
        /// Changes only Place for the row with ID id; all other columns are left as they are.
        /// </summary>
        public int Update(string Place, string id)
        {
            this.Parameters.addParameter("@Place", Place);
            this.Parameters.addConditions("AND", "ID=" + id);
            return this.submit(BusinessBase.OperatorType.Mod, BusinessBase.LoggerType.Common);
        }
        #endregion

        /// <summary>
        /// Splits on commas, trims each part and keeps only parts that parse as long, rejoined with
        /// commas. For example, " 12, ab ,007" gives "12,7"; duplicates are kept. When nothing
        /// parses it returns "NULL", so callers' "IN (NULL)" matches no rows instead of producing
        /// invalid SQL.
        /// </summary>
        private static string ToIdList(string ids)
        {
            StringBuilder sb = new StringBuilder();
            if (ids != null)
            {
                foreach (string part in ids.Split(','))
                {
                    long value;
                    if (long.TryParse(part.Trim(), out value))
                    {
                        if (sb.Length > 0) sb.Append(",");
                        sb.Append(value);
                    }
                }
            }
            return sb.Length > 0 ? sb.ToString() : "NULL";
        }
    }
}
