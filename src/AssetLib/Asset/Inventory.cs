/*
 * Manages stock-take plans: a header row in Assets_Inventory plus one Assets_InventoryDetail row
 * for each asset to be checked. Query lists plans, with a count of all their detail rows and a
 * count of those at Status 1. Add and AddForZT each run one SQL batch. The batch rejects a plan
 * that overlaps an open plan or covers no assets; otherwise it inserts the header and its detail
 * rows and returns the new ID. Over closes a plan only when no detail row is left at Status 0. Del
 * removes a plan and its details together.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace AssetLib.Asset
{
	/// <summary>
	/// 功能：盘点计划表
	/// </summary>
	public class Inventory:BusinessBase
	{
		/// <summary>
		/// Binds the base class to the Assets_Inventory table.
		/// </summary>
		public Inventory():base("Assets_Inventory")
		{}

        #region 查询与获取
        /// <summary>
        /// 查询
        /// </summary>
        public DataTable Query(string strWhere)
        {
            // Sum counts every detail row of a plan and Count only those at Status 1; a plan
            // without such rows gets NULL from the left joins, not 0. R adds no selected columns,
            // but strWhere can refer to it.
            string qry = " Select A.*,\n"
                        + " D.AncestorName, U.UserName, I1.Sum,I2.Count \n"
                        + " From Assets_Inventory A \n"
                        + " Left Join (Select InventoryID,COUNT(1) as [Sum] From Assets_InventoryDetail Group By InventoryID) I1 On A.ID = I1.InventoryID "
                        + " Left Join (Select InventoryID,COUNT(1) as [Count] From Assets_InventoryDetail Where Status=1 Group By InventoryID) I2 On A.ID = I2.InventoryID "
                        + " Left Join System_Department D On A.DepartmentID=D.DepartmentID \n"
                        + " Left Join System_Users U On A.UserID=U.UserID \n"
                        + " Left Join System_UserDepartmentRight R On A.UserID = R.UserID And A.DepartmentID = R.DepartmentID \n"
                        + " Where 1=1 ";
            // strWhere is appended verbatim after Where 1=1, so it must begin with And, e.g. " And
            // A.Status=0"; null applies no filter.
            if (strWhere != null)
            {
                qry += strWhere;
            }
            qry += " Order By A.ID Desc ";
            DataTable dt = new DataTable();
            DataSource.Query(qry, null, dt);
            return dt;
        }
        #endregion

        #region CRUD
        /// <summary>
        /// 添加
        /// </summary>
        public string Add(string departmentID,string remark,bool ContainSubDep,int AssetesType)
        {
            // Needs a current web request whose session holds UserID, because the header insert
            // reads Session["UserID"].
            string firstDepartmentID= string.Empty,typeFilter,sql;
            DataTable dt;
            ReturnCode code;
            // Only the first entry of a comma list becomes the plan's department, e.g. "12,15"
            // gives "12"; null or empty leaves it empty, which the batch treats as a plan over all
            // departments.
            if (!string.IsNullOrEmpty(departmentID)) firstDepartmentID = departmentID.Split(',')[0];
            // -1 means no type filter; otherwise the fragment ends in And so it can precede the
            // status condition, e.g. 4 gives "TypeID=4 And Status IN(0,1,5)".
            typeFilter = AssetesType == -1 ? "" : "TypeID=" + AssetesType + " And";

            // @flag starts at 1, becomes -1 if an open plan overlaps, then -2 if no asset matches,
            // and only at 1 are rows inserted. A plan is open while Status casts to bit 0, that is
            // while it is 0, since Over writes 1. With no department, any open plan blocks. With a
            // department, @AncestorID holds its ancestor path plus itself, so an open plan on it,
            // on an ancestor, or over all departments (stored as '') blocks; ContainSubDep also
            // blocks on open plans of its descendants.
            sql = "Declare @departmentID varchar(16) \n"
                + "Set @departmentID = '" + (departmentID ?? "").Replace("'", "''") + "' \n"
                + "Declare @temp varchar(16) \n"
                + "Set @temp='" + firstDepartmentID.Replace("'", "''") + "' \n"
                + "Declare @AncestorID varchar(500) \n"
                + "Declare @InventoryID bigint \n"
                + "Declare @flag int \n"
                + "Set @flag=1 \n"
                + "if(@temp='') begin if exists(Select top 1 1 From Assets_Inventory Where Cast(Status as bit)=0) Set @flag= -1 end else\n"
                + "begin \n"
                + "Select @AncestorID = AncestorID+@temp+'|' From System_Department Where DepartmentID=@temp\n"
                + (ContainSubDep ? "if exists(Select top 1 1 From Assets_Inventory Where (DepartmentID in(Select F1 from dbo.f_splitstr(@AncestorID,'|') union Select DepartmentID from System_Department Where AncestorID like '%|'+@temp+'|%')  or DepartmentID='')  And Cast(Status as bit)=0) Set @flag=-1 \n"
                                : "if exists(Select top 1 1 From Assets_Inventory Where (DepartmentID in(Select F1 from dbo.f_splitstr(@AncestorID,'|'))  or DepartmentID='')  And Cast(Status as bit)=0) Set @flag=-1 \n")
                + "end\n"
                //资产是否存在检查
                + "if(@flag=1)\n"
                + "begin\n"
                + "if(@departmentID='')\n"
                + "begin \n"
                + "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5)) Set @flag=-2 \n"
                + "end\n"
                + "else \n"
                + "begin \n"
                + (ContainSubDep ? "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + "  Status IN(0,1,5) And ManageDepartmentID in(Select DepartmentID from System_Department where DepartmentID in(@temp) or AncestorID like '%|'+@temp+'|%'))  set @flag=-2 \n"
                                : "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5) And ManageDepartmentID in(Select DepartmentID from System_Department where DepartmentID in(@temp)))  set @flag=-2 \n")
                //资产是否存在检查
                + "end \n"
                + "end \n"
                + "If(@flag=1) begin \n"
                + "Insert Into Assets_Inventory(DepartmentID,BeginDate,UserID,Status,Remark,AssetesType) Values(@temp,'" + System.DateTime.Now.ToString("yyyy/MM/dd") + "'," + System.Web.HttpContext.Current.Session["UserID"].ToString() + ",0,'" + remark.Replace("'", "''") + "'," + AssetesType + ") \n"
                + "Select @InventoryID=@@IDENTITY \n"
                + "If (@departmentID='') \n"
                + "Insert Into Assets_InventoryDetail \n"
                + "Select @InventoryID,ID,0,0,null,null,null,null,null From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5)\n"
                + "Else \n"
                + "Insert Into Assets_InventoryDetail \n"
                + "Select @InventoryID,ID,0,0,null,null,null,null,null From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5) And ManageDepartmentID in(\n"
                + (ContainSubDep ? "Select DepartmentID from System_Department where DepartmentID in(@temp) or AncestorID like '%|'+@temp+'|%')\n" : "Select DepartmentID from System_Department where DepartmentID in(@temp))\n")
                + "Select @InventoryID as InventoryID \n"
                + "End \n"
                + "Else \n"
                + "Select @flag as InventoryID";
            // After the header insert, @@IDENTITY gives the plan ID, and each matching asset gets
            // a detail row with Status 0 and Result 0.
            dt = new DataTable();
            code = DataSource.Query(sql, null, dt);
            // Returns the new plan ID, "-1" for an overlapping open plan or "-2" when no asset
            // matches; if the query fails, Summary is returned instead, so callers must tell these
            // apart by value.
            if (code.Code == 100) { return dt.Rows[0]["InventoryID"].ToString(); }
            else return code.Summary;
        }
        /// <summary>
        /// 添加
        /// </summary>
        public string AddForZT(string departmentID, string remark, bool ContainSubDep, string AssetesType)
        {
            // Runs the same checks and inserts as Add, except that AssetesType is a comma list of
            // type IDs and is stored in the header as text.
            string firstDepartmentID = string.Empty, typeFilter, sql;
            DataTable dt;
            ReturnCode code;
            if (!string.IsNullOrEmpty(departmentID)) firstDepartmentID = departmentID.Split(',')[0];
            // Only digits and commas are kept before the list is spliced into the SQL, e.g. "3,
            // 7a" becomes "3,7"; null or empty applies no type filter.
            if (!string.IsNullOrEmpty(AssetesType))
            {
                System.Text.StringBuilder types = new System.Text.StringBuilder();
                foreach (char ch in AssetesType)
                {
                    if ((ch >= '0' && ch <= '9') || ch == ',') types.Append(ch);
                }
                AssetesType = types.ToString();
            }
            // Example: "3,7" gives "TypeID in(3,7) And", which precedes Status IN(0,1,5) in each
            // asset query.
            typeFilter = string.IsNullOrEmpty(AssetesType) ? "" : "TypeID in(" + AssetesType + ") And";

            sql = "Declare @departmentID varchar(16) \n"
                + "Set @departmentID = '" + (departmentID ?? "").Replace("'", "''") + "' \n"
                + "Declare @temp varchar(16) \n"
                + "Set @temp='" + firstDepartmentID.Replace("'", "''") + "' \n"
                + "Declare @AncestorID varchar(500) \n"
                + "Declare @InventoryID bigint \n"
                + "Declare @flag int \n"
                + "Set @flag=1 \n"
                + "if(@temp='') begin if exists(Select top 1 1 From Assets_Inventory Where Cast(Status as bit)=0) Set @flag= -1 end else\n"
                + "begin \n"
                + "Select @AncestorID = AncestorID+@temp+'|' From System_Department Where DepartmentID=@temp\n"
                + (ContainSubDep ? "if exists(Select top 1 1 From Assets_Inventory Where (DepartmentID in(Select F1 from dbo.f_splitstr(@AncestorID,'|') union Select DepartmentID from System_Department Where AncestorID like '%|'+@temp+'|%')  or DepartmentID='')  And Cast(Status as bit)=0) Set @flag=-1 \n"
                                : "if exists(Select top 1 1 From Assets_Inventory Where (DepartmentID in(Select F1 from dbo.f_splitstr(@AncestorID,'|'))  or DepartmentID='')  And Cast(Status as bit)=0) Set @flag=-1 \n")
                + "end\n"
                //资产是否存在检查
                + "if(@flag=1)\n"
                + "begin\n"
                + "if(@departmentID='')\n"
                + "begin \n"
                + "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5)) Set @flag=-2 \n"
                + "end\n"
                + "else \n"
                + "begin \n"
                + (ContainSubDep ? "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + "  Status IN(0,1,5) And ManageDepartmentID in(Select DepartmentID from System_Department where DepartmentID in(@temp) or AncestorID like '%|'+@temp+'|%'))  set @flag=-2 \n"
                                : "If not exists(Select top 1 1 From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5) And ManageDepartmentID in(Select DepartmentID from System_Department where DepartmentID in(@temp)))  set @flag=-2 \n")
                //资产是否存在检查
                + "end \n"
                + "end \n"
                + "If(@flag=1) begin \n"
                + "Insert Into Assets_Inventory(DepartmentID,BeginDate,UserID,Status,Remark,AssetesType) Values(@temp,'" + System.DateTime.Now.ToString("yyyy/MM/dd") + "'," + System.Web.HttpContext.Current.Session["UserID"].ToString() + ",0,'" + remark.Replace("'", "''") + "','" + AssetesType + "') \n"
                + "Select @InventoryID=@@IDENTITY \n"
                + "If (@departmentID='') \n"
                + "Insert Into Assets_InventoryDetail \n"
                + "Select @InventoryID,ID,0,0,null,null,null,null,null From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5)\n"
                + "Else \n"
                + "Insert Into Assets_InventoryDetail \n"
                + "Select @InventoryID,ID,0,0,null,null,null,null,null From Assets_AssetsInfo Where " + typeFilter + " Status IN(0,1,5) And ManageDepartmentID in(\n"
                + (ContainSubDep ? "Select DepartmentID from System_Department where DepartmentID in(@temp) or AncestorID like '%|'+@temp+'|%')\n" : "Select DepartmentID from System_Department where DepartmentID in(@temp))\n")
                + "Select @InventoryID as InventoryID \n"
                + "End \n"
                + "Else \n"
                + "Select @flag as InventoryID";
            dt = new DataTable();
            code = DataSource.Query(sql, null, dt);
            // Results follow Add: new ID, "-1", "-2", or Summary on failure.
            if (code.Code == 100) { return dt.Rows[0]["InventoryID"].ToString(); }
            else return code.Summary;
        }
        /// <summary>
        /// 结束
        /// </summary>
        public string Over(long ID)
        {
            // The Else governs only the Update, and Select 0 runs in both branches. If detail rows
            // remain at Status 0, their count is selected first and the plan stays open; otherwise
            // Status becomes 1 and EndDate is set to now.
            string sql = "Declare @ID bigint \n"
                        + "Set @ID=" + ID + " \n"
                        + "Declare @c int \n"
                        + "Select @c = Count(1) From Assets_InventoryDetail Where InventoryID=@ID And Status=0 \n"
                        + "If(@c>0) Select @c \n"
                        + "Else \n"
                        + "Update Assets_Inventory Set Status=1,EndDate='" + System.DateTime.Now + "' Where ID=@ID \n"
                        + "Select 0";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            
            // Returns the first cell of the first loaded row as text.
            return dt.Rows[0][0].ToString();
        }
        /// <summary>
        /// 删除
        /// </summary>
        public string Del(long ID)
        {
            // Both deletes run inside one transaction block; the method returns "100" on success
            // and Summary otherwise.
            string sql = "Begin Transaction \n"
                        + "Delete From Assets_Inventory Where ID=" + ID + " \n"
                        + "Delete From Assets_InventoryDetail Where InventoryID=" + ID + " \n"
                        + "Commit Transaction";
            ReturnCode code = DataSource.Execute(sql);
            return code.Code == 100 ? code.Code.ToString() : code.Summary;
        }
        public DataTable GetAssetsType()
        {
            // Returns all System_ParamValue rows of one fixed ParamTypeID, unfiltered and
            // unordered.
            string sql = "select * from System_ParamValue where ParamTypeID='10102003'";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        #endregion
	}
}
