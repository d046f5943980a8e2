/*
 * Keeps the history of operations on consumables in Assets_ConsumablesChange and mirrors each
 * operation onto the consumable's row in Assets_ConsumablesInfo. Queries build SQL text and read
 * it through DataSource.Query. Consuming and the three Action overloads pass typed parameters to
 * stored procedures through DataSource.RunProc. ActionUpdate and ActionCancel send one T-SQL batch
 * that edits the change row and the consumable row together. add, update, delete and Delete fill
 * the inherited Parameters collection and call submit on the base class, which the constructor
 * binds to the change table. Numeric ids spliced into SQL text first pass through SqlLong or
 * SqlLongList.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using System.Web;
namespace AssetLib.Consumables
{
	/// <summary>
	/// 易耗品操作记录类
	/// </summary>
	public class Change: COSystemLib.BusinessBase
	{
		#region " 构造函数 "
		/// <summary>
		/// Binds the inherited Parameters and submit machinery to Assets_ConsumablesChange, so add,
		/// update, delete and Delete act on that table.
		/// </summary>
		public Change():base("Assets_ConsumablesChange"){}
		#endregion

		/// <summary>
		/// 转换为安全的整数SQL值,无效时为NULL
		/// </summary>
		private static string SqlLong(string value)
		{
			// Parses the trimmed text as a 64-bit integer and writes it back as plain digits, so "
			// 42 " becomes 42. Null, "", "abc" or a number beyond long range all become the SQL
			// literal NULL.
			long result;
			if(value!=null && long.TryParse(value.Trim(),out result)) return result.ToString();
			return "NULL";
		}

		/// <summary>
		/// 转换为安全的整数列表SQL值,无效时为NULL
		/// </summary>
		private static string SqlLongList(string values)
		{
			// Keeps each comma-separated part that parses as a long and drops the rest, so "3, x
			// ,5" gives "3,5" and a list with no valid part gives NULL. Split is called directly,
			// so the input must not be null; GetLastChangeDate, the only caller, checks that
			// first.
			System.Collections.Generic.List<string> list=new System.Collections.Generic.List<string>();
			foreach(string part in values.Split(','))
			{
				long result;
				if(long.TryParse(part.Trim(),out result)) list.Add(result.ToString());
			}
			return list.Count>0?string.Join(",",list.ToArray()):"NULL";
		}

		/// <summary>
		/// 易耗品操作记录类--查询功能
		/// </summary>
		/// <param name="strWhere">查询条件</param>
		/// <returns>操作记录数据表</returns>
		public DataTable QueryChange(string strWhere)
		{
			// The self-join to A1 matches any later record of the same consumable, meaning one
			// with an equal or later OpDate and a higher ID. IsLast is '1' only when no such row
			// exists. For example, with records 7 and 9 of one consumable, where 9 is dated no
			// earlier than 7, row 7 finds 9 and gets '0', while row 9 finds nothing and gets '1'.
			// No A1 columns are selected, so DISTINCT folds the repeats that arise when several
			// later rows match. OurAmount is Amount minus NowAmount with nulls read as 0, so 10
			// and 4 give 6.
			string sql=" Select DISTINCT A.*,"+ 
                        " Case "+ 
                        " When A1.ID Is Null Then '1' "+ 
                        " Else '0' "+ 
                        " End As IsLast, "+
                        " IsNull(A.Amount,0)-IsNull(A.NowAmount,0) As OurAmount,"+
                        " B.OrgValue,U.UserName As DealUserName,B.ConsumablesName As ConsumablesName,C.CatalogName As ClassName,S.SubjectName ,"+
                        " ND.DepartmentName As NowDepartmentName,NU.UserName As NowUserName, "+
                        " OD.DepartmentName As OrgDepartmentName,OU.UserName As OrgUserName "+
                        " From Assets_ConsumablesChange A "+ 
                        " Left Join Assets_ConsumablesInfo B on A.ConsumablesID=B.ID "+ 
                        " Left Join Assets_ConsumablesCatalog C on B.CatalogID=C.ID "+ 
                        " Left Join Wygl_Charge_SysSubject S On A.SubjectCode=S.SubjectCode "+ 
                        " Left Join System_Department ND On A.NowDepartmentID=ND.DepartmentID "+ 
                        " Left Join System_Users NU On A.NowUserID=NU.UserID "+ 
                        " Left Join System_Department OD On A.OrgDepartmentID=OD.DepartmentID "+ 
                        " Left Join System_Users OU On A.OrgUserID=OU.UserID "+ 
                        " Left Join System_Users U On A.DealUserID=U.UserID "+ 
                        " Left Join Assets_ConsumablesChange A1 On A.ConsumablesID=A1.ConsumablesID And A.OpDate<=A1.OpDate And A.ID<A1.ID " + 
                        " Where 1=1 ";
			// strWhere is appended right after "Where 1=1", so it must begin with a connective
			// such as " And " and may use the aliases A, B, C, S, ND, NU, OD, OU and U. Null adds
			// no filter.
			if(strWhere!=null) sql+=strWhere; 
			  // Newest operation first; ID orders records that share an OpDate.
			  sql+=" Order By A.OpDate Desc ,A.ID Desc ";
            DataTable myTable = new DataTable();
            DataSource.Query(sql, null, myTable);
            return myTable;
		}
		/// <summary>
		/// 获得当前资产上一次的领用日期
		/// </summary>
		/// <param name="AssetsID">资产ID</param>
		/// <param name="ID">要查的记录之外的任何记录ID</param>
		/// <returns>领用日期</returns>
        public DateTime GetLastChangeDate(string AssetsID, string ID)
		{
			// Takes the latest OpDate among one consumable's records, leaving out the record ids
			// given in ID. An aggregate without GROUP BY returns one row even when nothing
			// matches, so Rows[0] always exists and holds NULL in that case before CNullToDate
			// converts it.
			string strSql=" Select Max(OpDate) As OpDate "+ 
						  " From Assets_ConsumablesChange A "+ 
						  "";
			// Without a consumable id no query runs and DateTime.MinValue is returned.
			if(AssetsID!=null)
				strSql+=" Where ConsumablesID=" + SqlLong(AssetsID);
			else
				return System.DateTime.MinValue;
			// ID may be a comma-separated list; parts that are not integers are dropped by
			// SqlLongList.
			if(ID!=null)
				strSql+=" And ID Not IN(" + SqlLongList(ID) +") ";
			strSql+=" Order By OpDate Desc  ";
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            return PublicFuction.CNullToDate(dt.Rows[0][0]);
		}

		#region "保存信息(调用 Asset_Asset_Consuming 存储过程)"
		/// <summary>
		/// 保存信息(调用 Asset_Asset_Consuming 存储过程)
		/// </summary>
		/// <param name="AssetsID">资产ID</param>
		/// <param name="NowUserID">当前领用人ID,当编辑领用信息时为空</param>
		/// <param name="Amount">领用数量</param>
		/// <param name="OpDate">领用日期</param>
		/// <param name="DealUserID">经办人ID</param>
		/// <param name="Remark">备注信息</param>
		/// <returns></returns>
		public COSystemLib.Base.ReturnCode Consuming(string AssetsID,string NowUserID,string Amount,string OpDate,string DealUserID,string Remark)
		{
			// The session read sits inside the try, so a missing session or UserID ends in the
			// catch like any other failure. The caller gets Code -999 and a Summary made from the
			// exception message by GetReplacedMessage, and no exception escapes.
			COSystemLib.Base.ReturnCode ret=new COSystemLib.Base.ReturnCode();
			try
			{
				COSystemLib.Base.ParameterList myParams=new COSystemLib.Base.ParameterList();
                myParams.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
				myParams.addParameter("@AssetsID",System.Data.SqlDbType.BigInt,0,AssetsID);
				myParams.addParameter("@NowUserID",System.Data.SqlDbType.BigInt,10,NowUserID);
				myParams.addParameter("@Amount",System.Data.SqlDbType.Decimal,0,Amount);
				// OpDate goes to this procedure typed DateTime, whereas the Action overloads send
				// it as VarChar(20).
				myParams.addParameter("@OpDate",System.Data.SqlDbType.DateTime,0,OpDate);
				myParams.addParameter("@DealUserID",System.Data.SqlDbType.BigInt,0,DealUserID);
				myParams.addParameter("@Remark",System.Data.SqlDbType.VarChar,200,Remark);

                // The procedure's ReturnCode replaces the one created above; clareParameters is
                // reached only when RunProc returns without throwing.
                ret = COSystemLib.DataSource.RunProc("Asset_Asset_Consuming", myParams);
				myParams.clareParameters();
			}
			catch(System.Exception err)
			{
				ret.Summary=new COSystemLib.PublicFrame().GetReplacedMessage(err.Message);
				ret.Code=-999;
			}
			return ret;
		}
		#endregion

		#region "根据不同业务保存信息(调用 Asset_Consumables_Action 存储过程)"
		/// <summary>
		/// 根据不同业务保存信息(调用 Asset_Consumables_Action 存储过程)
		/// </summary>
		/// <param name="AssetsID">资产ID</param>
		/// <param name="SubjectCode">科目代码</param>
		/// <param name="OpDate">操作日期</param>
		/// <param name="DealUserID">经办人ID</param>
		/// <param name="Remark">备注信息</param>
		/// <param name="Amount">操做数量</param>
		/// <param name="NowUserID">领用人ID</param>
		/// <returns></returns>
		public COSystemLib.Base.ReturnCode Action(string AssetsID,string SubjectCode,
			string OpDate,string DealUserID,string Remark,string Amount,string NowUserID)
		{
			// Follows the same pattern as Consuming, but calls Asset_Consumables_Action with a
			// subject code and the receiving user @NowUserID. The other Action overloads send this
			// procedure the same core set, either without @NowUserID or with @SumAmount and
			// @SupplierID added.
			COSystemLib.Base.ReturnCode ret=new COSystemLib.Base.ReturnCode();
			try
			{
				COSystemLib.Base.ParameterList myParams=new COSystemLib.Base.ParameterList();
                myParams.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
				myParams.addParameter("@AssetsID",System.Data.SqlDbType.BigInt,0,AssetsID);
				myParams.addParameter("@SubjectCode",System.Data.SqlDbType.VarChar,20,SubjectCode);
				myParams.addParameter("@OpDate",System.Data.SqlDbType.VarChar,20,OpDate);
				myParams.addParameter("@DealUserID",System.Data.SqlDbType.BigInt,0,DealUserID);
				myParams.addParameter("@Amount",System.Data.SqlDbType.Decimal,0,Amount);
				myParams.addParameter("@Remark",System.Data.SqlDbType.VarChar,200,Remark);
				myParams.addParameter("@NowUserID",System.Data.SqlDbType.BigInt,0,NowUserID);

                ret = COSystemLib.DataSource.RunProc("Asset_Consumables_Action", myParams);
				myParams.clareParameters();
			}
			catch(System.Exception err)
			{
				ret.Summary=new COSystemLib.PublicFrame().GetReplacedMessage(err.Message);
				ret.Code=-999;
			}
			return ret;
		}
		#endregion
		#region "保存信息(调用带参数 Asset_Consumables_Action 存储过程)"
		/// <summary>
		/// 保存信息(调用 Asset_Consumables_Action 存储过程)
		/// </summary>
		/// <param name="AssetsID">资产ID</param>
		/// <param name="SubjectCode">科目代码</param>
		/// <param name="OpDate">操作日期</param>
		/// <param name="DealUserID">经办人ID</param>
		/// <param name="Remark">备注信息</param>
		/// <param name="Amount">操做数量</param>
		/// <returns></returns>
		public COSystemLib.Base.ReturnCode Action(string AssetsID,string SubjectCode,
			string OpDate,string DealUserID,string Remark,string Amount)
		{
			// Unlike the seven-argument overload, sends no @NowUserID.
			COSystemLib.Base.ReturnCode ret=new COSystemLib.Base.ReturnCode();
			try
			{
				COSystemLib.Base.ParameterList myParams=new COSystemLib.Base.ParameterList();
                myParams.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
				myParams.addParameter("@AssetsID",System.Data.SqlDbType.BigInt,0,AssetsID);
				myParams.addParameter("@SubjectCode",System.Data.SqlDbType.VarChar,20,SubjectCode);
				myParams.addParameter("@OpDate",System.Data.SqlDbType.VarChar,20,OpDate);
				myParams.addParameter("@DealUserID",System.Data.SqlDbType.BigInt,0,DealUserID);
				myParams.addParameter("@Amount",System.Data.SqlDbType.Decimal,0,Amount);
				myParams.addParameter("@Remark",System.Data.SqlDbType.VarChar,200,Remark);

                ret = COSystemLib.DataSource.RunProc("Asset_Consumables_Action", myParams);
                myParams.clareParameters();
            }
            catch (System.Exception err)
            {
                ret.Summary = new COSystemLib.PublicFrame().GetReplacedMessage(err.Message);
                ret.Code = -999;
            }
			return ret;
		}
		#endregion

        #region "保存信息(调用带参数 Asset_Consumables_Action 存储过程)"
        /// <summary>
        /// 保存信息(调用带参数 @SupplierID 的 Asset_Consumables_Action 存储过程)
        /// </summary>
        /// <param name="AssetsID">资产ID</param>
        /// <param name="SubjectCode">科目代码</param>
        /// <param name="OpDate">操作日期</param>
        /// <param name="DealUserID">经办人ID</param>
		/// <param name="Remark">备注信息</param>
		/// <param name="Amount">操做数量</param>
        /// <param name="SumAmount">入库总数</param>
        /// <param name="SupplierID">供应商ID</param>
		/// <returns></returns>
        public COSystemLib.Base.ReturnCode Action(string AssetsID, string SubjectCode,
            string OpDate, string DealUserID, string Remark, string Amount, string SumAmount,string SupplierID)
        {
            COSystemLib.Base.ReturnCode ret = new COSystemLib.Base.ReturnCode();
            try
            {
                COSystemLib.Base.ParameterList myParams = new COSystemLib.Base.ParameterList();
                myParams.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                myParams.addParameter("@AssetsID", System.Data.SqlDbType.BigInt, 0, AssetsID);
                myParams.addParameter("@SubjectCode", System.Data.SqlDbType.VarChar, 20, SubjectCode);
                myParams.addParameter("@OpDate", System.Data.SqlDbType.VarChar, 20, OpDate);
                myParams.addParameter("@DealUserID", System.Data.SqlDbType.BigInt, 0, DealUserID);
                myParams.addParameter("@Remark", System.Data.SqlDbType.VarChar, 200, Remark);
                myParams.addParameter("@Amount", System.Data.SqlDbType.Decimal, 0, Amount);
                myParams.addParameter("@SumAmount", System.Data.SqlDbType.Decimal, 0, SumAmount);
                // @SumAmount and @SupplierID are both typed Decimal, like @Amount.
                myParams.addParameter("@SupplierID", System.Data.SqlDbType.Decimal, 0, SupplierID);
                ret = COSystemLib.DataSource.RunProc("Asset_Consumables_Action", myParams);
                myParams.clareParameters();
            }
            catch (System.Exception err)
            {
                ret.Summary = new COSystemLib.PublicFrame().GetReplacedMessage(err.Message);
                ret.Code = -999;
            }
            return ret;
        }
        #endregion

		/// <summary>
		/// 易耗品操作记录更新操作
		/// </summary>
		/// <param name="id">操作记录ID</param>
		/// <returns>100=成功,-1=失败</returns>
		public int ActionUpdate(string NowUserID,string Amount,string OpDate,string DealUserID,string Remark,string id)
		{
			try
			{
				// A null or empty NowUserID becomes the text NULL. SqlLong cannot parse that text,
				// so it emits NULL, as it does for any non-numeric value.
				NowUserID=(NowUserID!=null && !NowUserID.Equals(""))?NowUserID:"NULL";

				// One batch keyed by change record @ID. It reads the consumable id and subject
				// code from that record and takes the department of the new holder from
				// System_Users. Under subject 6001 it sets BuyDate to the new date. It then moves
				// the consumable to the new department and holder, and rewrites the change record,
				// stamping ActionUserID and GetDate(). With no holder, @NowUserID>0 is not true,
				// so both department and holder become NULL. If @ID matches no record, @AssetsID
				// stays NULL and neither consumable update touches a row.
				string sql=" Declare @NowUserID		bigint "+//--当前使用人ID
							" Set @NowUserID="+SqlLong(NowUserID)+
							" Declare @OpDate			DateTime "+ //--操作日期
							" Set @OpDate='"+(OpDate!=null?OpDate.Replace("'","''"):"")+"'"+
							" Declare @DealUserID		bigint "+//--经办人ID
							" Set @DealUserID="+SqlLong(DealUserID)+
							" Declare @Remark			varchar(200) "+//--备注信息
							" set @Remark='"+PublicFuction.CStrToSqlStr(Remark)+"'"+
							" Declare @UserID			bigint "+//--操作员ID
							" Set @UserID="+HttpContext.Current.Session["UserID"].ToString()+
							" Declare @ID				bigint "+//--操作记录ID
							" Set @ID="+SqlLong(id)+
							" Declare @NowDepartmentID Bigint "+//--当前所属部门ID ,根据当前使用人拿
							" Declare @AssetsID	bigint "+					//--资产ID
							" Declare @SubjectCode	varchar(20) "+				//--科目代码
								" Select @AssetsID=ConsumablesID ,@SubjectCode=SubjectCode From Assets_ConsumablesChange Where ID=@ID "+
							" if(@NowUserID>0) "+
							" Begin "+
							"	Select @NowDepartmentID=DepartmentID From System_Users Where UserID=@NowUserID	"+
							" End "+
							" Else "+
							" Begin "+
							"	Set @NowDepartmentID=null "+
							" End "+
							" IF (@SubjectCode='6001') "+ //--6001 表示购入
							" Begin "+
							" Update Assets_ConsumablesInfo  "+
							"	Set BuyDate=@OpDate "+
							"	Where ID=@AssetsID "+
							" End "+
							" Update Assets_ConsumablesInfo  "+
							"	Set DepartmentID=@NowDepartmentID,ManagerUserID=@NowUserID "+
							"	Where ID=@AssetsID "+
							" Update Assets_ConsumablesChange  "+
							"	Set NowDepartmentID=@NowDepartmentID,NowUserID=@NowUserID, "+
							"	DealUserID=@DealUserID,OpDate=@OpDate,Remark=@Remark, "+
							"	ActionUserID=@UserID,ActionDate=GetDate() "+
							"	Where ID=@ID "+
							" \n";
                // Returns 100 once the batch runs. Any exception, including a missing session
                // UserID, returns -1 and is not rethrown.
                COSystemLib.DataSource.Execute(sql, null);
                return 100;
			}
			catch
			{
				return -1;
			}
		}
		/// <summary>
		/// 易耗品操作记录作废
		/// </summary>
		/// <param name="ID">ID</param>
		/// <returns>100=成功,-1=失败</returns>
		public int ActionCancel(string ID)
		{
			try
			{
				// Undoes the effect of change record @ID on its consumable, then deletes the
				// record. Subject 6002 clears department and holder and sets Status '0'. Subject
				// 6003 restores the record's OrgDepartmentID and OrgUserID. Subject 6004 restores
				// them and sets Status 1. Subject 6009 restores them with Status '1' when the
				// record has an OrgUserID, and otherwise clears them with Status '0'. Any other
				// subject code only deletes the record. The consumable updates must run before the
				// Delete, because they read Org fields from the row it removes.
				string sql= " Declare @ID				bigint "+//--操作记录ID
							" Set @ID="+SqlLong(ID)+
							" Declare @AssetsID	bigint "+					//--资产ID
							" Declare @SubjectCode	varchar(20) "+				//--科目代码
							" Select @AssetsID=ConsumablesID ,@SubjectCode=SubjectCode From Assets_ConsumablesChange Where ID=@ID "+
							" if(@SubjectCode='6002') --领取\n"+//--6002 表示领用
							" Begin "+
							" Update Assets_ConsumablesInfo  "+
							"	Set DepartmentID=null,ManagerUserID=null,Status='0'"+ 
							"	Where ID=@AssetsID "+
							" End "+
							" if(@SubjectCode='6003') --调拨\n"+//--6003 表示调拨
							" Begin "+
							" Update Assets_ConsumablesInfo  "+//--取此次领用记录对应的上一次记录
							"	Set DepartmentID=B.OrgDepartmentID,ManagerUserID=B.OrgUserID "+
							"	From Assets_ConsumablesInfo A Left Join Assets_ConsumablesChange B "+ 
							"	On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "+
							" End "+
							" if(@SubjectCode='6004') --归还\n"+//--6004 表示归还
							" Begin "+
							" Update Assets_ConsumablesInfo  "+
							"	Set DepartmentID=B.OrgDepartmentID,ManagerUserID=B.OrgUserID,Status=Convert(bigint,'1') "+
							"	From Assets_ConsumablesInfo A Left Join Assets_ConsumablesChange B "+ 
							"	On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "+
							" End "+ 
							" if(@SubjectCode='6009') --报废\n"+//--6009 表示报废
							" Begin "+
							" if exists(Select 1 From Assets_ConsumablesChange Where ID=@ID And OrgUserID Is Not Null )"+//--报废前是使用中
							"	Begin "+
							" Update Assets_ConsumablesInfo  "+
							"	Set DepartmentID=B.OrgDepartmentID,ManagerUserID=B.OrgUserID,Status='1' "+
							"	From Assets_ConsumablesInfo A Left Join Assets_ConsumablesChange B "+ 
							"	On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "+
							"	End "+
							"	Else "+
							"	Begin "+//--报废前是未使用 "+
							" Update Assets_ConsumablesInfo  "+
							"	Set DepartmentID=null,ManagerUserID=null,Status='0' "+
							"	From Assets_ConsumablesInfo A Left Join Assets_ConsumablesChange B "+ 
							"	On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "+
							"	End "+ 
							" End "+
							" Delete Assets_ConsumablesChange Where ID=@ID "+
							" \n";
                // Uses the same convention as ActionUpdate: 100 when the batch runs, -1 when it
                // throws.
                COSystemLib.DataSource.Execute(sql, null);
                return 100;
			}
			catch
			{
				return -1;
			}
		}	

		/// <summary>
		/// 易耗品操作记录添加操作
		/// </summary>
		/// <param name="ConsumablesID">资产ID</param>
		/// <param name="SubjectCode">科目代码</param>
		/// <param name="OrgDepartmentID">原使用部门ID</param>
		/// <param name="OrgUserID">原使用人ID</param>
		/// <param name="NowDepartmentID">现使用部门ID</param>
		/// <param name="NowUserID">现使用人ID</param>
		/// <param name="Amount">数量</param>
		/// <param name="OpDate">操作日期</param>
		/// <param name="DealUserID">经办人</param>
		/// <param name="Remark">备注</param>
		/// <returns>1=成功,其它=失败</returns>
		public int add(string ConsumablesID,string SubjectCode,string OrgDepartmentID,string OrgUserID,
			string NowDepartmentID,string NowUserID,string Amount,string OpDate,string DealUserID,string Remark)
		{
			// Each of the four optional department and user ids is sent as null when it is null or
			// empty, so "" and null are stored alike. ConsumablesID, Amount, OpDate and DealUserID
			// go in as given.
			Parameters.addParameter("@ConsumablesID",ConsumablesID);		
			Parameters.addParameter("@SubjectCode",SubjectCode);
			if(OrgDepartmentID!=null && !OrgDepartmentID.Equals("")) Parameters.addParameter("@OrgDepartmentID",OrgDepartmentID);
			else Parameters.addParameter("@OrgDepartmentID",null);
			if(OrgUserID!=null && !OrgUserID.Equals("")) Parameters.addParameter("@OrgUserID",OrgUserID);
			else  Parameters.addParameter("@OrgUserID",null);
			if(NowDepartmentID!=null && !NowDepartmentID.Equals("")) Parameters.addParameter("@NowDepartmentID",NowDepartmentID);
			else Parameters.addParameter("@NowDepartmentID",null);
			if(NowUserID!=null && !NowUserID.Equals("")) Parameters.addParameter("@NowUserID",NowUserID);
			else Parameters.addParameter("@NowUserID",null);
			Parameters.addParameter("@Amount",Amount);
			Parameters.addParameter("@OpDate",OpDate);
			Parameters.addParameter("@DealUserID",DealUserID);
			// Remark joins the parameter list only when it is not null.
			if(Remark!=null)  Parameters.addParameter("@Remark",Remark);
			// ActionDate is the server's local time formatted as text by the current culture;
			// ActionUserID comes from the session.
			Parameters.addParameter("@ActionDate",System.DateTime.Now.ToLocalTime().ToString());
			Parameters.addParameter("@ActionUserID",HttpContext.Current.Session["UserID"].ToString());
			return submit(COSystemLib.BusinessBase.OperatorType.Add,COSystemLib.BusinessBase.LoggerType.Add);
		}

		/// <summary>
		/// 删除易耗品操作记录
		/// </summary>
		/// <param name="ID">记录ID</param>
		/// <returns>1=成功,其它=失败</returns>
		public int  delete(int ID)
		{
			// The int id is formatted straight into the condition, for example ID=12.
			Parameters.addConditions("AND", "ID="+ID.ToString());
			return submit(COSystemLib.BusinessBase.OperatorType.Delete);
		}

		/// <summary>
		/// 删除易耗品操作记录
		/// </summary>
		/// <param name="AssetsID">资产ID</param>
		/// <returns>1=成功,其它=失败</returns>
		public int  Delete(string AssetsID)
		{
			// Removes every change record of one consumable. A non-numeric AssetsID gives
			// ConsumablesID=NULL, which matches no row under standard SQL null comparison.
			Parameters.addConditions("AND", "ConsumablesID="+SqlLong(AssetsID));
			return submit(COSystemLib.BusinessBase.OperatorType.Delete);
		}



		/// <summary>
		/// 易耗品操作记录更新操作
		/// </summary>
		/// <param name="id">id</param>
		/// <param name="ConsumablesID">资产ID</param>
		/// <param name="SubjectCode">科目代码</param>
		/// <param name="OrgDepartmentID">原使用部门ID</param>
		/// <param name="OrgUserID">原使用人ID</param>
		/// <param name="NowDepartmentID">现使用部门ID</param>
		/// <param name="NowUserID">现使用人ID</param>
		/// <param name="Amount">数量</param>
		/// <param name="OpDate">操作日期</param>
		/// <param name="DealUserID">经办人</param>
		/// <param name="Remark">备注</param>
		/// <returns>1=成功,其它=失败</returns>
		public int update(string ConsumablesID,string SubjectCode,string OrgDepartmentID,string OrgUserID,
			string NowDepartmentID,string NowUserID,string Amount,string OpDate,string DealUserID,string Remark,string id)
		{
			// ConsumablesID and SubjectCode are left out when null; the four optional ids follow
			// the same null-or-empty-to-null rule as add.
			if(ConsumablesID!=null)	Parameters.addParameter("@ConsumablesID",ConsumablesID);	
			if(SubjectCode!=null)   Parameters.addParameter("@SubjectCode",SubjectCode);
            if (OrgDepartmentID != null && !OrgDepartmentID.Equals("")) Parameters.addParameter("@OrgDepartmentID", OrgDepartmentID);
            else Parameters.addParameter("@OrgDepartmentID", null);
            if (OrgUserID != null && !OrgUserID.Equals("")) Parameters.addParameter("@OrgUserID", OrgUserID);
            else Parameters.addParameter("@OrgUserID", null);
            if (NowDepartmentID != null && !NowDepartmentID.Equals("")) Parameters.addParameter("@NowDepartmentID", NowDepartmentID);
            else Parameters.addParameter("@NowDepartmentID", null);
            if (NowUserID != null && !NowUserID.Equals("")) Parameters.addParameter("@NowUserID", NowUserID);
            else Parameters.addParameter("@NowUserID", null);
			Parameters.addParameter("@Amount",Amount);
			Parameters.addParameter("@OpDate",OpDate);
			Parameters.addParameter("@DealUserID",DealUserID);
			Parameters.addParameter("@ActionDate",System.DateTime.Now.ToLocalTime().ToString());
			Parameters.addParameter("@ActionUserID",HttpContext.Current.Session["UserID"].ToString());
			if(Remark!=null)  Parameters.addParameter("@Remark",Remark);
			// The row is chosen by id through SqlLong, so a non-numeric id gives ID=NULL and
			// selects no row; the change is logged with LoggerType.Add, as in add.
			Parameters.addConditions("AND","ID="+SqlLong(id));
			return submit(COSystemLib.BusinessBase.OperatorType.Update,COSystemLib.BusinessBase.LoggerType.Add);
		}
	}
}
