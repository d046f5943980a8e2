/*
 * Reads asset depreciation details and run logs, runs the depreciation procedure for one
 * accounting month, and works out which accounting months can be offered for a run. The two query
 * methods append caller-given conditions to fixed SELECTs, DepreciateCalc hands the month and
 * session user to Asset_Asset_Depreciate and turns any failure into an exception, and ShowAccount
 * compares the latest logged month with the current one.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using System.Data.SqlClient;
using COSystemLib.Ado;

namespace AssetLib.Asset
{
	/// <summary>
	/// Asset资产模块 -- 资产折旧类
	/// </summary>
	public class Depreciate : COSystemLib.BusinessBase
	{
		/// <summary>
		/// The base class is bound to the depreciation log table, while Query reads
		/// Assets_DepreciateDetail through its own SQL.
		/// </summary>
		public Depreciate() : base("Assets_DepreciateLog")
		{}

        #region 查询
        /// <summary>
        /// 查询折旧明细
        /// </summary>
        /// <returns>DataTable:折旧明细表</returns>
        public DataTable Query(string Condition)
        {
            // The caller's condition is appended after "Where 1=1" and must start with a connector
            // such as " And "; AssetsCode is the asset's own AssetsID column, distinct from the
            // detail's AssetsID key.
            string strSql = "Select A.*,B.AssetsName,B.AssetsID As AssetsCode From Assets_DepreciateDetail A \n"
                            + " Left Join Assets_AssetsInfo B on A.AssetsID=B.ID \n"
                            + " Where 1=1 \n";
            if (Condition != null)
            {
                strSql += Condition;
            }
            strSql += " Order By B.AssetsID  \n";
            DataTable dts = new DataTable();
            DataSource.Query(strSql, null, dts);
            return dts;
        }
        #endregion

        #region 查询
        /// <summary>
        /// 查询折旧日志
        /// </summary>
        /// <returns>DataTable:折旧日志表</returns>
        public DataTable QueryLog(string Condition)
        {
            // Log rows come back newest first because they are ordered by descending ID.
            string strSql = "Select A.*,B.UserName From Assets_DepreciateLog A \n"
                            + " Left Join System_Users B on A.UserID=B.UserID \n"
                            + " Where 1=1 \n";
            if (Condition != null)
            {
                strSql += Condition;
            }
            strSql += " Order By A.ID Desc \n";
            DataTable dts = new DataTable();
            DataSource.Query(strSql, null, dts);
            return dts;
        }
        #endregion

        #region 折旧计算
        /// <summary>
        /// 折旧计算
        /// </summary>
        /// <returns>DataTable:折旧详细表</returns>
        public DataTable DepreciateCalc(long AccountMonth)
        {
            DataTable dts = new DataTable();

            try
            {
                ParameterList pl = new ParameterList();
                // The month is sent as text, in the same numeric form ShowAccount returns.
                pl.addParameter("@AccountMonth", SqlDbType.VarChar, 20, AccountMonth.ToString());
                pl.addParameter("@UserID", SqlDbType.VarChar, 20, System.Web.HttpContext.Current.Session["UserID"].ToString());
                ReturnCode rc = DataSource.RunProc("Asset_Asset_Depreciate", pl, dts);
                pl.clareParameters();
                // A non-100 code becomes an exception carrying the procedure's Summary, so callers
                // never receive a partial table.
                if (rc.Code != 100) throw new Exception(rc.Summary);
                return dts;
            }
            catch (Exception e)
            {
                // 折旧未完成时让调用者知道
                throw new Exception("折旧计算失败!" + e.Message, e);
            }
        }
        #endregion
        
        #region 取得当前和最后一次计提折旧的会计月
        /// <summary>
        /// 取得当前和最后一次计提折旧的会计月
        /// </summary>
        /// <returns>DataTable:会计月表</returns>
        public DataTable ShowAccount()
        {
            // @NowAccount is the accounting month of today, got by passing the date as yyyymmdd to
            // Wygl_Charge_GetAccountBook, and @MaxAccount is the latest logged month. With no log,
            // or a latest month at or past now, one row is returned; otherwise two rows are
            // returned, the latest month and the month after it, built by appending "01", adding
            // one month and keeping the first six characters of style 112, so a December rolls
            // over into January of the next year.
            string strSql = @"Declare @MaxAccount bigint,@NowAccount bigint 
select @NowAccount=dbo.Wygl_Charge_GetAccountBook(convert(varchar(8),getdate(),112)) 
 IF Exists(Select top 1 * from Assets_DepreciateLog ) 
Begin 
	Select top 1 @MaxAccount=AccountMonth from Assets_DepreciateLog order by AccountMonth Desc
End
IF(IsNull(@MaxAccount,@NowAccount)>=@NowAccount) 
Begin 
	Select IsNull(@MaxAccount,@NowAccount) As AccountMonth 
End 
IF( 
 IsNull(@MaxAccount,@NowAccount)<@NowAccount
) 
Begin 
	Select Convert(varchar(6), 
		DateAdd(Month,1, 
			Convert(DateTime,Convert(varchar(20),@MaxAccount)+'01') 
			)
		,112) As AccountMonth 
	union 
	Select @MaxAccount As AccountMonth 
End 
";

            DataTable dts = new DataTable();
            DataSource.Query(strSql, null, dts);
            return dts;
        }
        #endregion
	}
}
