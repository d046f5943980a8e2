/*
 * Reads and updates the per-asset rows of a stock-take plan. Query lists each row with its plan's
 * status, the asset, its catalog, an attachment count and the result's display name. Add records
 * one check result on an existing row, and Delete removes a row by ID.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace AssetLib.Asset
{
	/// <summary>
	/// 功能：盘点明细表
	/// </summary>
	public class InventoryDetail:BusinessBase
	{
		public InventoryDetail():base("Assets_InventoryDetail")
		{}

        #region 查询与获取
        /// <summary>
        /// 查询
        /// </summary>
        public DataTable Query(string strWhere)
        {
            // The inner joins drop detail rows whose plan, asset or catalog row is missing. cnt is
            // the number of System_File rows sharing the row's FileId. strWhere is appended after
            // Where 1=1 and must begin with And.
            string qry = "Select A.*,A1.Status s1,\n"
                        +" I.AssetsID as AID,I.AssetsName,C.CatalogName,I.OpDate,U.UserName,F.cnt,V.ParamValueName From Assets_InventoryDetail A \n"
                        +" Inner Join Assets_Inventory A1 on A.InventoryID=A1.ID \n"
                        +" Left Join System_Users U On A.UserID=U.UserID \n"
                        +" Inner Join Assets_AssetsInfo I On A.AssetsID=I.ID \n"
                        +" Inner Join Assets_AssetsCatalog C On I.CatalogID = C.ID \n"
                        +" Left Join (SELECT COUNT(*)cnt,FileID FROM dbo.System_File GROUP BY FileID) F On A.FileId = F.FileID \n"
                        +" Left Join System_ParamValue V On A.Result = V.ParamValue And V.ParamTypeID='1010201305' \n"
                        +" Where 1=1 ";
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
        /// 删除
        /// </summary>
        public string Delete(long ID)
        {
            // Returns "100" when Code is 100, otherwise Summary.
            string sql = "Delete From Assets_InventoryDetail Where ID=" + ID;
            ReturnCode code = DataSource.Query(sql);
            return code.Code == 100 ? code.Code.ToString() : code.Summary;
        }

        /// <summary>
        /// 添加
        /// </summary>
        public string Add(long ID,int result,long fileID,string remark)
        {
            // Updates an existing row rather than inserting: it marks the row checked (Status 1,
            // MobileInventory 0) and stamps the time, result, remark, file and the session's
            // UserID, which must be set. Over counts rows left at Status 0, so each call brings
            // the plan closer to closing.
            string sql = "Update Assets_InventoryDetail Set Status=1,\n"
                        + "MobileInventory=0,\n"
                        + "CreateTime='" + System.DateTime.Now + "',\n"
                        + "Result=" + result + ",\n"
                        + "Remark='" + remark.Replace("'", "''") + "',\n"
                        + "UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + ",\n"
                        + "FileId=" + fileID + "\n"
                        + "Where ID=" + ID;
            ReturnCode code = DataSource.Execute(sql);
            return code.Code == 100 ? code.Code.ToString() : code.Summary;
        }
        #endregion
	}
}
