/*
 * Records, queries and reverses asset changes stored in Assets_AssetsChange, the table the base
 * BusinessBase is bound to. Read methods join each change row to its asset, catalog, subject,
 * department and user names. Writes take one of three paths: stored procedures that post a receipt
 * or any other change (Consuming, Action), inline T-SQL batches that edit or undo a change and
 * reset the linked Assets_AssetsInfo row to match, or the base class's shared Parameters list
 * followed by submit for plain add, update and delete. Most write methods read the current user
 * from the HTTP session, so they need a live request whose session holds UserID.
 */
using System;
using System.Data; 
using System.Data.SqlClient;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Web;

namespace AssetLib.Asset
{
	/// <summary>
	///	资产变动类
	/// </summary>
	public class Change: COSystemLib.BusinessBase
	{
        /// <summary>
        /// 构造函数
        /// </summary>
		public Change():base("Assets_AssetsChange")
		{ }

        #region 查询资产变动记录
        /// <summary>
        /// 查询符合条件的记录
        /// </summary>
        /// <param name="strWhere">查询条件</param>
        public System.Data.DataTable QueryChange(string strWhere)
        {
            // The caller's strWhere is appended unchanged after "Where 1=1", so it must begin with
            // a connector such as " And ..."; the Left Joins keep change rows even when the asset,
            // subject, department or user row is absent, leaving those name columns NULL.
            string strSql = " Select DISTINCT B.Status,A.*,\n B.OrgValue,U.UserName As DealUserName,B.AssetsName As AssetsName,B.Place,C.CatalogName As ClassName,S.SubjectName ,\n ND.DepartmentName As NowDepartmentName,NU.UserName As NowUserName, \n OD.DepartmentName As OrgDepartmentName,OU.UserName As OrgUserName, \n UC.UserName As CustodianName \n From Assets_AssetsChange A \n Left Join Assets_AssetsInfo B on A.AssetsID=B.ID \n Left Join Assets_AssetsCatalog C on B.CatalogID=C.ID \n Left Join Wygl_Charge_SysSubject S On A.SubjectCode=S.SubjectCode \n Left Join System_Department ND On A.NowDepartmentID=ND.DepartmentID \n Left Join System_Users NU On A.NowUserID=NU.UserID \n Left Join System_Department OD On A.OrgDepartmentID=OD.DepartmentID \n Left Join System_Users OU On A.OrgUserID=OU.UserID \n Left Join System_Users U On A.DealUserID=U.UserID \n Left Join System_Users UC On A.CustodianID=UC.UserID \n Where 1=1 ";
            // A null condition adds nothing, so every change row is returned.
            if (strWhere != null)
            {
                strSql += strWhere;
            }
            strSql += " Order By A.ID ";
            DataTable dts = new DataTable();
            // No parameters are passed because the whole filter is already part of the SQL text.
            DataSource.Query(strSql, null, dts);
            return dts;
        }


        /// <summary>
        /// 获取资产变动信息
        /// </summary>
        /// <param name="ht">存储过程参数</param>
        /// <returns>变动记录表</returns>
        public DataTable QueryChange(Hashtable ht)
        {
            // Only fills @UserID when the caller left it out, using the logged-in user's ID; the
            // caller's Hashtable is changed in place and keeps the added key.
            if (ht["@UserID"] == null) ht.Add("@UserID", SystemUsers.UserID);

            // Each Hashtable key becomes a parameter name of Asset_Asset_ChangeReport, so keys
            // must carry the leading "@".
            ParameterList Parameter = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            // The procedure's result set is loaded into dt, which is returned even if it comes
            // back empty.
            DataSource.RunProc("Asset_Asset_ChangeReport", Parameter, dt);
            return dt;
        }
        #endregion


        #region 取得最后一次变动时间，第一次为null
        /// <summary>
        /// 取得最后一次变动时间，第一次为null
        /// </summary>
        /// <param name="AssetsID">资产主键ID</param>
        /// <param name="ID">排除的变动ID</param>
        /// <returns></returns>
        public System.DateTime GetLastChangeDate(string AssetsID, string ID)
        {

            // MAX over the matching rows always yields exactly one row, holding NULL when no
            // change matches.
            String strSql = " Select Max(OpDate) As OpDate \n From Assets_AssetsChange A \n";
            ParameterList pl = new ParameterList();
            // AssetsID may be a comma-separated list that dbo.f_splitstr splits into rows, so the
            // latest date is taken across all the listed assets.
            if (AssetsID != null)
            {
                strSql += " Where AssetsID IN(Select F1 From dbo.f_splitstr(@AssetsID,','))";
                pl.addParameter("@AssetsID", AssetsID);
            }
            else
            {
                // With no asset given, no query runs and DateTime.MinValue is returned; because
                // DateTime cannot be null, callers test for MinValue to mean "no earlier change".
                return DateTime.MinValue;
            }
            // ID is also a comma-separated list of change IDs to leave out, so a caller can find
            // the latest date among the other changes of the asset.
            if (ID != null)
            {
                strSql += " And ID Not IN(Select F1 From dbo.f_splitstr(@ID,',')) ";
                pl.addParameter("@ID", ID);
            }

            strSql += " Order By OpDate Desc  ";

            System.Data.DataTable dt = new System.Data.DataTable();
            DataSource.Query(strSql, pl, dt);
            // Rows[0] always exists because of the aggregate; a NULL maximum turns into an empty
            // string here, which selects the MinValue branch.
            if (!dt.Rows[0][0].ToString().Equals(""))
            {
                return COSystemLib.Base.PublicFuction.CNullToDate(dt.Rows[0][0]);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        #endregion

        #region 查询资产变动记录（只查询特定一条）
        /// <summary>
        /// 查询资产变动记录（只查询特定一条）
        /// </summary>
        /// <param name="ID">变动主键ID</param>
        public System.Data.DataTable QueryChangeDetail(long ID)
        {
            // ActionDate is returned as text in SQL Server style 121 (date with time and
            // milliseconds) and BackDate in style 23 (date only); the nolock hints read the tables
            // without taking shared locks.
            string strSql = " select A.Remark,convert(varchar(25),A.ActionDate,121) as ActionDate,convert(varchar(25),A.BackDate,23) as BackDate,B.AssetsID,B.AssetsName,U1.UserName as UserName,U2.UserName as OpUserName,D.AncestorName from Assets_AssetsChange A with (nolock) \n";
            strSql += "Left join Assets_AssetsInfo B with (nolock) on A.AssetsID=B.ID \n";
            strSql += "left join System_Users U1 with (nolock) on A.NowUserID=U1.UserID \n";
            strSql += "left join System_Users U2 with (nolock) on A.DealUserID=U2.UserID \n";
            strSql += "left join System_Department D with (nolock) on D.DepartmentID=A.NowDepartmentID \n";
            // ID is a long, so the appended text is only digits; an unknown ID gives an empty
            // table.
            strSql += "where A.ID=" + ID;
            DataTable dts = new DataTable();
            DataSource.Query(strSql, null, dts);
            return dts;
        }
        #endregion



        #region 领取
        /// <summary>
        /// 领取
        /// </summary>
        /// <param name="AssetsID">资产主键ID</param>
        /// <param name="NowUserID">领取人ID</param>
        /// <param name="NowDepID">领取人部门ID</param>
        /// <param name="Amount">数量</param>
        /// <param name="OpDate">领取日期</param>
        /// <param name="CustodianID">保管人ID</param>
        /// <param name="DealUserID">办理人ID</param>
        /// <param name="Remark">备注说明</param>
        /// <returns>返回状态</returns>
        public ReturnCode Consuming(string AssetsID, string NowUserID, string NowDepID, string Amount, string OpDate, string CustodianID, string DealUserID, string Remark, string place, string BackDate, string Action, long FileId)
        {
            // Holds the procedure's ReturnCode on success, or a code of -999 with the message text
            // when any step throws.
            ReturnCode rs = new ReturnCode();
            try
            {
                // 构建变动存储过程对象
                ParameterList pl = new ParameterList();
                // Reading the session user throws when there is no request or no UserID in the
                // session; the catch below turns that into the -999 result.
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                // IDs are passed as strings with a SqlDbType, and the parameter list converts
                // them; a value that does not convert fails inside the try and is reported as
                // -999.
                pl.addParameter("@AssetsID", SqlDbType.BigInt, 0, AssetsID);
                pl.addParameter("@NowUserID", SqlDbType.BigInt, 10, NowUserID);
                pl.addParameter("@NowDepID", SqlDbType.VarChar, 20, NowDepID);
                pl.addParameter("@Amount", SqlDbType.Decimal, 0, Amount);
                pl.addParameter("@OpDate", SqlDbType.DateTime, 0, OpDate);
                pl.addParameter("@CustodianID", SqlDbType.BigInt, 0, CustodianID);
                pl.addParameter("@DealUserID", SqlDbType.BigInt, 0, DealUserID);
                pl.addParameter("@Remark", SqlDbType.VarChar, 200, Remark);
                pl.addParameter("@Place", SqlDbType.VarChar, 250, place);
                // BackDate goes to the procedure as text, so the procedure decides how to read it.
                pl.addParameter("@BackDate", SqlDbType.VarChar, 0, BackDate);
                pl.addParameter("@Action", SqlDbType.VarChar, 20, Action);
                // FileId is a long, so it is always sent as a number.
                pl.addParameter("@FileId", SqlDbType.BigInt, 0, FileId);
                // 执行资产变动过程
                rs = DataSource.RunProc("Asset_Asset_Consuming", pl);
                // 清空结构对象
                pl.clareParameters();

            }
            catch (Exception e)
            {
                // The raw exception message is rewritten by GetReplacedMessage before it reaches
                // the caller through Summary.
                rs.Summary = new COSystemLib.PublicFrame().GetReplacedMessage(e.Message);
                rs.Code = -999; // 执行失败
            }
            // 返回执行状态
            return rs;
        }
        #endregion

        #region 所有资产变更,并进行相关的会计核算
        /// <summary>
        /// 所有资产变更,并进行相关的会计核算
        /// </summary>
        /// <param name="AssetsID">资产主键ID</param>
        /// <param name="SubjectCode">科目编号</param>
        /// <param name="OpDate">操作时间</param>
        /// <param name="DealUserID">办理人ID</param>
        /// <param name="Remark">备注说明</param>
        /// <param name="AmendsSum">金额</param>
        /// <returns>变更状态</returns>
        public ReturnCode Action(string AssetsID, string SubjectCode, string OpDate, string DealUserID, string Remark, string AmendsSum, long FileId)
        {
            // Same shape as Consuming: the procedure's ReturnCode on success, -999 with a
            // rewritten message on any exception.
            ReturnCode retRC = new ReturnCode();
            try
            {
                // 构建资产变更参数对象
                ParameterList pl = new ParameterList();
                // The session user is sent as @UserID, while the person who handled the change is
                // sent separately as @DealUserID.
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
                pl.addParameter("@AssetsID", SqlDbType.BigInt, 0, AssetsID);
                // SubjectCode selects which kind of change Asset_Asset_Action performs.
                pl.addParameter("@SubjectCode", SqlDbType.VarChar, 20, SubjectCode);
                pl.addParameter("@OpDate", SqlDbType.DateTime, 0, OpDate);
                pl.addParameter("@DealUserID", SqlDbType.BigInt, 0, DealUserID);
                pl.addParameter("@Remark", SqlDbType.VarChar, 200, Remark);
                // The amount is passed as VarChar(200) text, not as a number, so the procedure
                // parses it.
                pl.addParameter("@AmendsSum", SqlDbType.VarChar, 200, AmendsSum);
                pl.addParameter("@FileId", SqlDbType.BigInt, 0, FileId);
                // 执行资产变更过程
                retRC = DataSource.RunProc("Asset_Asset_Action", pl);
                // 清空参数对象
                pl.clareParameters();

            }
            catch (Exception e)
            {
                retRC.Summary = new COSystemLib.PublicFrame().GetReplacedMessage(e.Message);
                retRC.Code = -999; // 执行失败
            }
            // 返回资产变更执行状态
            return retRC;
        }
        #endregion

        #region 修改变动信息(不会进行会计核算)
        /// <summary>
        /// 修改变动信息(不会进行会计核算)
        /// </summary>
        /// <param name="NowUserID">领取人ID</param>
        /// <param name="NowDepID">领取人部门ID</param>
        /// <param name="Amount">数量</param>
        /// <param name="OpDate">操作时间</param>
        /// <param name="CustodianID">保管人ID</param>
        /// <param name="DealUserID">办理人ID</param>
        /// <param name="Remark">备注说明</param>
        /// <param name="AmendsSum">金额</param>
        /// <param name="id">变动主键ID</param>
        /// <returns>修改状态</returns>
        public int ActionUpdate(string NowUserID, string NowDepID, string Amount, string OpDate, string CustodianID, string DealUserID, string Remark, string AmendsSum, string id, string place, string BackDate, long FileId)
        {

            // Any exception in this method, including a missing session, yields -1; only a
            // successful Execute returning Code 100 yields 100.
            try
            {
                // Blank IDs are turned into null so the BigInt parameters below carry SQL NULL
                // instead of failing to convert an empty string.
                NowUserID = NowUserID != null && !NowUserID.Equals("") ? NowUserID : null;
                NowDepID = NowDepID != null && !NowDepID.Equals("") ? NowDepID : null;
                CustodianID = CustodianID != null && !CustodianID.Equals("") ? CustodianID : null;
                DealUserID = DealUserID != null && !DealUserID.Equals("") ? DealUserID : null;
                // 页面传入的编号与金额以参数传给语句
                ParameterList pl = new ParameterList();
                // A NULL @NowUserID makes the batch's "@NowUserID>0" test unknown, so the derived
                // department becomes NULL unless @NowDepID is given; for example, NowUserID "7"
                // with a blank NowDepID takes user 7's department from System_Users.
                pl.addParameter("@NowUserID", SqlDbType.BigInt, 0, NowUserID);
                pl.addParameter("@DealUserID", SqlDbType.BigInt, 0, DealUserID);
                // When a department is given it overrides the one looked up from the user, because
                // the batch checks @NowDepID after that lookup.
                pl.addParameter("@NowDepID", SqlDbType.BigInt, 0, NowDepID);
                pl.addParameter("@CustodianID", SqlDbType.BigInt, 0, CustodianID);
                // The batch reads AssetsID and SubjectCode from the change row with this ID; an
                // unknown ID leaves both NULL, so no IF branch matches and the final Update in the
                // Else branch hits no rows.
                pl.addParameter("@ID", SqlDbType.BigInt, 0, id);
                // A blank amount is stored as 0 rather than NULL.
                pl.addParameter("@AmendsSum", SqlDbType.Money, 0, AmendsSum != null && !AmendsSum.Equals(String.Empty) ? AmendsSum : "0");
                // Place, FileId, OpDate, BackDate, Remark and the session user are put into the
                // SQL text as literals with single quotes doubled, while the IDs and amount go in
                // as parameters; after deriving the department, subject 6001 rewrites the asset's
                // BuyDate, 6002 its Place, every code other than 6008, 6009 and 6005 rewrites the
                // asset's department, manager and custodian, and 6005 updates only the handler,
                // date and remark of the change row, whereas other codes update all of its fields.
                // A blank OpDate or BackDate becomes the literal '' and is converted by SQL Server
                // to its base datetime value, not to NULL.
                string strSQL = " Declare @Place varchar(250) \n"
                              + " Set @Place = '" + (place ?? "").Replace("'", "''") + "' \n"
                              + "Declare @FileId bigint \n"
                              + " Set @FileId = "+FileId+" \n"
                              + " Declare @OpDate\t\t\tDateTime \n Set @OpDate='" + (OpDate ?? "").Replace("'", "''") + "' \n"
                              + " Declare @BackDate\t\t\tDateTime \n Set @BackDate='" + (BackDate ?? "").Replace("'", "''") + "' \n"
                              + " Declare @Remark\t\t\tvarchar(200) \n set @Remark='" + COSystemLib.Base.PublicFuction.CStrToSqlStr(Remark) + "' \n"
                              + " Declare @UserID\t\t\tbigint \n Set @UserID=" + HttpContext.Current.Session["UserID"].ToString() + " \n"
                              + " Declare @NowDepartmentID Bigint \n Declare @AssetsID\tbigint \n Declare @SubjectCode\tvarchar(20) "
                              + "Select @AssetsID=AssetsID ,@SubjectCode=SubjectCode From Assets_AssetsChange Where ID=@ID \n"
                              + "if(@NowUserID>0)"
                              + " \n Begin "
                              + " \n\tSelect @NowDepartmentID=DepartmentID From System_Users Where UserID=@NowUserID\t"
                              + " \n End "
                              + " \n Else "
                              + " \n Begin "
                              + " \n\tSet @NowDepartmentID=null "
                              + " \n End "
                              + " \n IF(@NowDepID Is Not Null) "
                              + " \n Begin "
                              + " \n\tSet @NowDepartmentID=@NowDepID "
                              + " \n End "
                              + " \n IF (@SubjectCode='6001') "
                              + " \n Begin "
                              + " \n\tUpdate Assets_AssetsInfo "
                              + " \n\tSet BuyDate=@OpDate "
                              + " \n\tWhere ID=@AssetsID "
                              + " \n End "
                              + " \n IF (@SubjectCode='6002') "//修改存放地点
                              + " \n Begin "
                              + " \n\tUpdate Assets_AssetsInfo "
                              + " \n\tSet Place=@Place "
                              + " \n\tWhere ID=@AssetsID "
                              + " \n End "
                              + "\n IF (@SubjectCode Not IN('6008','6009','6005') )"
                              + "\n  Begin "
                              + "\n\tUpdate Assets_AssetsInfo "
                              + "\n\tSet DepartmentID=@NowDepartmentID,ManagerUserID=@NowUserID,CustodianID=@CustodianID "
                              + "\n\tWhere ID=@AssetsID "
                              + "\n  End "
                              + "\n IF(@SubjectCode IN('6005') ) "
                              + "\n Begin "
                              + "\n\tUpdate Assets_AssetsChange "
                              + "\n\tSet \n\tDealUserID=@DealUserID,OpDate=@OpDate,Remark=@Remark," 
                              + "\n\tActionUserID=@UserID,ActionDate=GetDate() "
                              + "\n\tWhere ID=@ID "
                              + "\nEnd "
                              + "\nElse"
                              +"\nBegin"
                              + "\n\tUpdate Assets_AssetsChange "
                              + "\n\tSet NowDepartmentID=@NowDepartmentID,NowUserID=@NowUserID,FileId=@FileId, "
                              + "\n\tCustodianID=@CustodianID,DealUserID=@DealUserID,OpDate=@OpDate,Remark=@Remark,AmendsSum=@AmendsSum ,BackDate=@BackDate,"
                              + "\n\tActionUserID=@UserID,ActionDate=GetDate() "
                              + "\n\tWhere ID=@ID "
                              +"\nEnd"
                              + " \n ";

                // Any ReturnCode other than 100 is reported as -1, so callers only ever see 100 or
                // -1.
                if (DataSource.Execute(strSQL, pl).Code != 100) return -1;
            }
            catch
            {
                return -1;
            }
            return 100;
        }

        /// <summary>
        /// Undoes one change record: it reads the change's asset and subject code, puts the asset's
        /// department, manager, custodian, status and place back according to that code, and then
        /// deletes the change row; codes with no branch are deleted with no update to the asset.
        /// Returns -1 for a non-numeric ID or an exception, and 100 otherwise.
        /// </summary>
        public int ActionCancel(string ID)
        {
            try
            {
                long changeId;
                // Parsing to a long first means only digits are placed into the SQL literal below;
                // any other text returns -1 before the database is touched.
                if (!long.TryParse(ID, out changeId))
                    return -1;
                // Codes 6002 and 6013 clear the asset's department, manager and custodian, set
                // Status '0' and blank Place; 6003 copies the Org department, user and custodian
                // back from the change row; 6004 does the same and sets Status 1. Each Update
                // joins the change row to read the Org values, so the Delete of that row must stay
                // last in the batch.
                string strSQL = ""
                            + " \n Declare @ID\t\t\t\tbigint \n Declare @Status varchar(10) \n Set @ID=" + changeId + " \n "
                            + " Declare @AssetsID\tbigint \n Declare @SubjectCode\tvarchar(20) \n Declare @SubjectCode1 \tvarchar(20) \n "
                            + "Select @AssetsID=AssetsID ,@SubjectCode=SubjectCode From Assets_AssetsChange Where ID=@ID \n"
                            + "if(@SubjectCode='6002' or @SubjectCode='6013') --领取"
                            + " \n Begin "
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=null,ManagerUserID=null,CustodianID=null,Status='0'"
                            + " \n\tWhere ID=@AssetsID "
                            + " \n Update Assets_AssetsInfo Set Place= '' Where ID=@AssetsID "
                            + " \n End "
                            + "\n if(@SubjectCode='6003') --调拨"
                            + " \n Begin "
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=B.OrgDepartmentID,ManagerUserID=B.OrgUserID,CustodianID=B.OrgCustodianID "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID"
                            + " \n End "
                            + "\n if(@SubjectCode='6004') --归还"
                            + " \n Begin "
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=B.OrgDepartmentID,ManagerUserID=B.OrgUserID,CustodianID=B.OrgCustodianID,Status=Convert(bigint,'1') "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + " \n End "
                            + "\n if(@SubjectCode='6009') --报废"
                            + " \n Begin "
                            + " \n if exists(Select 1 From Assets_AssetsChange Where ID=@ID "
                            + " \n\tAnd (OrgUserID Is Not Null Or OrgDepartmentID Is Not Null) )"
                            + "\n\t\tBegin --报废前在使用中"
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=B.OrgDepartmentID,ManagerUserID=IsNull(B.OrgUserID,0),CustodianID=B.OrgCustodianID,Status='1' "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            +"\n\tEnd "
                            +"\n\tElse "
                            + "\n\tBegin --报废前在未使用 "
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=null,ManagerUserID=null,CustodianID=null,Status='0' "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + "\n\tEnd "
                            + " \n End "
                            + "\n if(@SubjectCode='6008') --遗失"
                            + " \n Begin "
                            + " \n if exists(Select 1 From Assets_AssetsChange Where ID=@ID "
                            + " \n\tAnd "
                            + " \n\t (OrgUserID Is Not Null Or OrgDepartmentID Is Not Null) )"
                            + "\n\t\tBegin --遗失前在使用中"
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=B.OrgDepartmentID,ManagerUserID=IsNull(B.OrgUserID,0),CustodianID=B.OrgCustodianID,Status='1' "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + "\n\tEnd "
                            + "\n\tElse "
                            + "\n\tBegin --遗失前在未使用 "
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=null,ManagerUserID=null,CustodianID=Null,Status='0' "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + " \n\tEnd "
                            + " \n End "
                            + "\n if(@SubjectCode='6011') --出售"
                            + " \n Begin "
                            + " \n if exists(Select 1 From Assets_AssetsChange Where ID=@ID "
                            + " \n\tAnd "
                            + " \n\t (OrgUserID Is Not Null Or OrgDepartmentID Is Not Null) )"
                            + "\n\t\tBegin --出售前在使用中"
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=B.OrgDepartmentID,ManagerUserID=IsNull(B.OrgUserID,0),CustodianID=B.OrgCustodianID,Status='1' "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + "\n\tEnd "
                            + "\n\tElse "
                            + "\n\tBegin --出售前在未使用 "
                            + "\n Select top 1 @SubjectCode1=SubjectCode From Assets_AssetsChange Where AssetsID=@AssetsID And ID<@ID Order By ID Desc"
                            + "\n if(@SubjectCode1='6001' or @SubjectCode1='6005') set @Status =0"
                            + "\n if(@SubjectCode1='6009') set @Status =2"
                            + " \n Update Assets_AssetsInfo  "
                            + " \n\tSet DepartmentID=null,ManagerUserID=null,CustodianID=Null,Status=@Status "
                            + " \n\tFrom Assets_AssetsInfo A Left Join Assets_AssetsChange B "
                            + " \n\t On A.ID=@AssetsID And B.ID=@ID Where A.ID=@AssetsID "
                            + " \n\tEnd "
                            + " \n End "
                            + " \n Delete Assets_AssetsChange Where ID=@ID "
                            + " \n ";


                // For 6008, 6009 and 6011, a change that recorded an Org user or department
                // restores those values (manager 0 if the user is NULL) with Status '1', otherwise
                // the asset is cleared with Status '0'; the cleared branch of 6011 instead takes
                // the asset's previous change (highest lower ID), using 0 after 6001 or 6005 and 2
                // after 6009, and any other previous code leaves @Status NULL. The ReturnCode from
                // Execute is not read, so reaching the next line without an exception gives 100.
                DataSource.Execute(strSQL, null);
            }
            catch
            {
                return -1;
            }
            return 100;
        }
        #endregion

        #region 增加
        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="AssetsID">资产主键ID</param>
        /// <param name="SubjectCode">科目编号</param>
        /// <param name="OrgDepartmentID">领取人部门ID</param>
        /// <param name="OrgUserID">领取人ID</param>
        /// <param name="NowDepartmentID">当前领取人部门ID</param>
        /// <param name="NowUserID">当前领取人ID</param>
        /// <param name="Amount">数量</param>
        /// <param name="OpDate">操作时间</param>
        /// <param name="DealUserID">办理人</param>
        /// <param name="Remark">备注说明</param>
        /// <returns></returns>
        public int add(string AssetsID, string SubjectCode, string OrgDepartmentID, string OrgUserID, string NowDepartmentID, string NowUserID, string Amount, string OpDate, string DealUserID, string Remark)
        {

            // Parameters are added to the shared base.Parameters and then written as one new row
            // by submit, which also logs the insert.
            base.Parameters.addParameter("@AssetsID", AssetsID);
            base.Parameters.addParameter("@SubjectCode", SubjectCode);
            // Each blank ID is stored as NULL rather than as an empty string.
            if (OrgDepartmentID != null && !OrgDepartmentID.Equals(""))
                base.Parameters.addParameter("@OrgDepartmentID", OrgDepartmentID);
            else
                base.Parameters.addParameter("@OrgDepartmentID", null);
            if (OrgUserID != null && !OrgUserID.Equals(""))
                base.Parameters.addParameter("@OrgUserID", OrgUserID);
            else
                base.Parameters.addParameter("@OrgUserID", null);
            if (NowDepartmentID != null && !NowDepartmentID.Equals(""))
                base.Parameters.addParameter("@NowDepartmentID", NowDepartmentID);
            else
                base.Parameters.addParameter("@NowDepartmentID", null);
            if (NowUserID != null && !NowUserID.Equals(""))
                base.Parameters.addParameter("@NowUserID", NowUserID);
            else
                base.Parameters.addParameter("@NowUserID", null);
            if (DealUserID != null && !DealUserID.Equals(""))
                base.Parameters.addParameter("@DealUserID", DealUserID);
            else
                base.Parameters.addParameter("@DealUserID", null);
            // A blank amount defaults to 1.
            if (Amount != null && !Amount.Equals(""))
                base.Parameters.addParameter("@Amount", Amount);
            else
                base.Parameters.addParameter("@Amount", "1");
            // A blank operation date defaults to today as yyyy-MM-dd.
            if (OpDate != null && !OpDate.Equals(""))
                base.Parameters.addParameter("@OpDate", OpDate);
            else
                base.Parameters.addParameter("@OpDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // A null remark adds no @Remark parameter at all, while an empty string is stored as
            // empty.
            if (Remark != null)
                base.Parameters.addParameter("@Remark", Remark);
            // ActionDate and ActionUserID record when and by whom the row was written, taken from
            // the clock and the session rather than from the caller.
            base.Parameters.addParameter("@ActionDate", DateTime.Now.ToString("yyyy-MM-dd"));
            base.Parameters.addParameter("@ActionUserID", HttpContext.Current.Session["UserID"].ToString());

            // The int from submit is passed through unchanged as this method's result.
            return base.submit(COSystemLib.BusinessBase.OperatorType.Add, COSystemLib.BusinessBase.LoggerType.Add);
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ID">资产ID</param>       
        /// <returns>删除状态</returns>
        public int delete(int ID)
        {
            // ID is an int, so the condition text holds only digits; submit deletes the change
            // rows that match it.
            base.Parameters.addConditions("AND", "ID=" + ID.ToString());
            return base.submit(COSystemLib.BusinessBase.OperatorType.Delete);
        }
        #endregion

        #region 根据资产编号删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="AssetsID">资产编号(22392392313)</param>      
        /// <returns>删除状态</returns>
        public int Delete(String AssetsID)
        {
            // Removes every change row of the given asset, not a single change; single quotes are
            // doubled so the value stays inside the SQL string literal.
            base.Parameters.addConditions("AND", "AssetsID='" + (AssetsID ?? "").Replace("'", "''") + "'");
            return base.submit(COSystemLib.BusinessBase.OperatorType.Delete);
        }
        #endregion

        #region 修改
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="AssetsID">资产主键ID</param>
        /// <param name="SubjectCode">科目编号</param>
        /// <param name="OrgDepartmentID">领取人部门ID</param>
        /// <param name="OrgUserID">领取人ID</param>
        /// <param name="NowDepartmentID">当前领取人部门ID</param>
        /// <param name="NowUserID">当前领取人ID</param>
        /// <param name="Amount">数量</param>
        /// <param name="OpDate">操作日期</param>
        /// <param name="DealUserID">办理人</param>
        /// <param name="Remark">备注说明</param>
        /// <param name="id">变动表主键编号</param>
        /// <returns>修改状态</returns>
        public int update(string AssetsID, string SubjectCode, string OrgDepartmentID, string OrgUserID, string NowDepartmentID, string NowUserID, string Amount, string OpDate, string DealUserID, string Remark, string id)
        {
            // A null AssetsID or SubjectCode adds no parameter, so those columns are not part of
            // the update, while blank IDs below are written as NULL.
            if (AssetsID != null)
                base.Parameters.addParameter("@AssetsID", AssetsID);
            if (SubjectCode != null)
                base.Parameters.addParameter("@SubjectCode", SubjectCode);
            if (OrgDepartmentID != null && !OrgDepartmentID.Equals(""))
                base.Parameters.addParameter("@OrgDepartmentID", OrgDepartmentID);
            else
                base.Parameters.addParameter("@OrgDepartmentID", null);
            if (OrgUserID != null && !OrgUserID.Equals(""))
                base.Parameters.addParameter("@OrgUserID", OrgUserID);
            else
                base.Parameters.addParameter("@OrgUserID", null);
            if (NowDepartmentID != null && !NowDepartmentID.Equals(""))
                base.Parameters.addParameter("@NowDepartmentID", NowDepartmentID);
            else
                base.Parameters.addParameter("@NowDepartmentID", null);
            if (NowUserID != null && !NowUserID.Equals(""))
                base.Parameters.addParameter("@NowUserID", NowUserID);
            else
                base.Parameters.addParameter("@NowUserID", null);
            // As in add, a blank amount becomes 1 and a blank date becomes today.
            if (Amount != null && !Amount.Equals(""))
                base.Parameters.addParameter("@Amount", Amount);
            else
                base.Parameters.addParameter("@Amount", "1");
            if (OpDate != null && !OpDate.Equals(""))
                base.Parameters.addParameter("@OpDate", OpDate);
            else
                base.Parameters.addParameter("@OpDate", DateTime.Now.ToString("yyyy-MM-dd"));
            if (DealUserID != null && !DealUserID.Equals(""))
                base.Parameters.addParameter("@DealUserID", DealUserID);
            else
                base.Parameters.addParameter("@DealUserID", null);
            // This ActionDate is the full local date and time in the current culture's format,
            // unlike the date-only yyyy-MM-dd text that add stores.
            base.Parameters.addParameter("@ActionDate", DateTime.Now.ToLocalTime().ToString());
            base.Parameters.addParameter("@ActionUserID", HttpContext.Current.Session["UserID"].ToString());

            if (Remark != null)
                base.Parameters.addParameter("@Remark", Remark);
            // The change is found by its own primary key, quoted with single quotes doubled.
            base.Parameters.addConditions("AND", "ID='" + (id ?? "").Replace("'", "''") + "'");
            // The update is logged with LoggerType.Add, the same logger type add uses.
            return base.submit(COSystemLib.BusinessBase.OperatorType.Update, COSystemLib.BusinessBase.LoggerType.Add);
        }
        #endregion
    }
}
