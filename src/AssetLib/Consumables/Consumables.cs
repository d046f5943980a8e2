/*
 * Reads, validates, inserts, updates and deletes rows of Assets_ConsumablesInfo, with a
 * stored-procedure report alongside. Lookups and the insert build SQL text and run it through
 * COSystemLib.DataSource. Updates and single deletes instead collect parameters and conditions on
 * the inherited Parameters object and hand them to submit. The table name given to the base
 * constructor is what those submit calls act on. TestID is the check a caller can run before add
 * or update to keep ConsumablesID unique.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Web;
using COSystemLib;
using Base = COSystemLib.Base;

namespace AssetLib.Consumables
{
    public class Consumables : COSystemLib.BusinessBase
    {
        /// <summary>
        /// Passes Assets_ConsumablesInfo to BusinessBase, so the submit calls in delete(int) and
        /// both update overloads work on that table.
        /// </summary>
        public Consumables()
            : base("Assets_ConsumablesInfo")
        { }

        /// <summary>
        /// 查询资产
        /// </summary>
        public DataTable QueryAssets(string strWhere)
        {
            // Status codes 0, 1 and 2 map to display names, and any other value gets the same name
            // as 0. The left joins keep an item even when its catalog, users or supplier are
            // missing; those name columns are then null.
            string str = @" Select A.*,
 Case  
 When A.Status='0' then '未使用' 
 When A.Status='1' Then '使用中' 
 When A.Status='2' Then '已报废' 
 Else '未使用' 
 End As StatusName 
 , U.UserName As DealUserName,U1.UserName As ManagerUserName,B.CatalogName As ClassName,C.CompanyName As SupplierName 
 From Assets_ConsumablesInfo A 
 Left Join Assets_ConsumablesCatalog B on A.CatalogID=B.ID 
 Left Join System_Users U On A.DealUserID=U.UserID 
 Left Join System_Users U1 On A.ManagerUserID=U1.UserID 
 Left Join CRM_PurveyCompany C On A.SupplierID=C.ID 
 Where 1=1 ";
            // strWhere is appended right after "Where 1=1", so it must start with a connector such
            // as " And A.CatalogID=3". A null strWhere returns every row.
            if (strWhere != null)
            {
                str += strWhere;
            }
            // Newest rows come first, since ID grows with each insert.
            str += " Order By A.ID Desc ";
            DataTable ds = new DataTable();
            COSystemLib.DataSource.Query(str, null, ds);
            return ds;
        }


        public DataTable ConsumablesList(string BeginDate,string EndDate)
        {
            DataTable ds = new DataTable();
            try
            {
                COSystemLib.Base.ParameterList Parms = new COSystemLib.Base.ParameterList();
                // Each date is sent only when non-empty, so a blank bound is left to whatever
                // default the procedure gives it. Both values are declared as VarChar(10), enough
                // for a yyyy-MM-dd string.
                if (BeginDate != null && !BeginDate.Equals(""))
                {
                    Parms.addParameter("@BeginDateStr", SqlDbType.VarChar, 10, BeginDate);
                }

                if (EndDate != null && !EndDate.Equals(""))
                {
                    Parms.addParameter("@EndDateStr", SqlDbType.VarChar, 10, EndDate);
                }

                COSystemLib.DataSource.RunProc("Asset_Consumables_InventoryReport", Parms, ds);
                // Runs only when RunProc returns normally. On any exception the catch below
                // discards it, and the caller gets the table as it stood, possibly empty.
                Parms.clareParameters();
            }
            catch { }
            return ds;
        }


        /// <summary>
        /// 重复资产有效性
        /// </summary>
        public bool TestID(string AssetID, string OldAssetID)
        {
            // Returns true when some row already holds AssetID. Single quotes are doubled, and a
            // null AssetID is searched as an empty string.
            string str = @" Select Top 1 ConsumablesID From Assets_ConsumablesInfo 
 Where ConsumablesID In ('" + (AssetID ?? "").Replace("'", "''") + @"') 
";
            // When editing, passing the row's current code as OldAssetID excludes it. Renaming
            // "A1" to "A2" then only reports a clash with another row, never with itself.
            if (OldAssetID != null && !OldAssetID.Equals(""))
            {
                str += " And ConsumablesID Not In('" + OldAssetID.Replace("'", "''") + @"') 
 ";
            }
            DataTable ds = new DataTable();
            COSystemLib.DataSource.Query(str, null, ds);
            if (ds.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        
        /// <summary>
        /// 增加资产
        /// </summary>
        public Int32 add(string ConsumablesID, string ConsumablesName, string CatalogID,
            string Spec, string Units, string Amouts, string OrgValue
            , string SupplierID, string BuyDate, string OpDate, string DealUserID, string Place, string DepartmentID, string ManagerUserID
            , string Remark, out long MaxAssetsID)
        {
            // Status is stored as 0 for a new item, and NowAmouts starts equal to the purchased
            // Amouts.
            Hashtable ht = new Hashtable();
            ht.Add("ConsumablesID", ConsumablesID);
            ht.Add("ConsumablesName", ConsumablesName);
            ht.Add("CatalogID", CatalogID);
            ht.Add("Spec", Spec);
            ht.Add("Units", Units);
            ht.Add("Amouts", Amouts);
            ht.Add("NowAmouts", Amouts);
            ht.Add("OrgValue", OrgValue);
            ht.Add("SupplierID", SupplierID);
            ht.Add("BuyDate", BuyDate);
            ht.Add("OpDate", OpDate);
            ht.Add("DealUserID", DealUserID);
            ht.Add("Place", Place);
            ht.Add("DepartmentID", DepartmentID);
            ht.Add("ManagerUserID", ManagerUserID);
            ht.Add("Status", 0);
            ht.Add("Remark", Remark);
            Base.ReturnCode ReturnValue = Add(ht, out MaxAssetsID);
            // Only the code is returned. The new identity reaches the caller through MaxAssetsID.
            return ReturnValue.Code;
        }

        public Base.ReturnCode Add(Hashtable ht, out long ID)
        {
            ID = 0;
            Base.ReturnCode ReturnValue = new Base.ReturnCode();
            StringBuilder strField = new StringBuilder();
            StringBuilder strValue = new StringBuilder();
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"Begin Transaction 
Insert Into Assets_ConsumablesInfo
(");
            // Columns and values are appended in the same pass, so they stay paired whatever order
            // the Hashtable yields. A null or empty value becomes SQL NULL, and every other value
            // is sent as a quoted string.
            IDictionaryEnumerator it = ht.GetEnumerator();
            while (it.MoveNext())
            {
                strField.Append("[" + Base.PublicFuction.CStrToSqlStr(it.Key.ToString()) + "],");
                if (it.Value != null && !it.Value.ToString().Equals(""))
                {
                    strValue.Append("'" + Base.PublicFuction.CStrToSqlStr(it.Value.ToString()) + "',");
                }
                else
                {
                    strValue.Append("NULL,");
                }
            }
            if (!strField.ToString().Equals(""))
            {
                // Substring drops the trailing comma from each list. With keys A and B this yields
                // "([A],[B]) Values('x',NULL)".
                strSql.Append(strField.ToString().Substring(0, strField.ToString().Length - 1) + "\n)Values(\n" + strValue.ToString().Substring(0, strValue.ToString().Length - 1) + ")\n");
            }
            // SCOPE_IDENTITY runs in the same batch and transaction as the insert, so it returns
            // the ID created here.
            strSql.Append(@" Select SCOPE_IDENTITY()
Commit Transaction");
            DataTable dt = new DataTable();
            // ReturnValue is replaced by the result of Query. It is overridden with -100 only when
            // no row came back.
            ReturnValue = COSystemLib.DataSource.Query(strSql.ToString(), null, dt);
            if (dt.Rows.Count > 0)
            {
                ID = Base.PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            else
            {
                ReturnValue.Code = -100;
            }
            return ReturnValue;
        }
        /// <summary>
        /// 删除
        /// </summary>
        public int delete(int ID)
        {
            // The ID is an int, so it goes straight into the condition text.
            this.Parameters.addConditions("AND", "ID=" + ID.ToString());
            return this.submit(BusinessBase.OperatorType.opDelete);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        public int delete(string ID)
        {
            if (ID != null)
            {
                // Only digits, commas and spaces are accepted. Any other character returns 0
                // before the database is touched.
                foreach (char ch in ID)
                {
                    if ((ch < '0' || ch > '9') && ch != ',' && ch != ' ')
                    {
                        return 0;
                    }
                }
            }

            // #AssetsInfo lists the IDs to keep: items with a change record of SubjectCode 6003,
            // and items with Status 2 or 3. Change records, then items, are deleted for all other
            // IDs. The count is taken before the item delete, so it equals the number of items
            // removed. For "5,7" with item 7 at Status 2, only 5 is deleted and 1 is returned.
            String strQuery = @" --可以删除1.没有归还记录，2.在未使用状态的资产；并且删除日志。
 Select ConsumablesID Into #AssetsInfo From Assets_ConsumablesChange Where ConsumablesID IN("+ID+@") And SubjectCode In ('6003')
 Insert Into #AssetsInfo Select ID From Assets_ConsumablesInfo Where ID IN( "+ID+@") And Status In ('2','3') 
 Delete Assets_ConsumablesChange Where ConsumablesID IN(" + ID + @") And ConsumablesID Not In (Select ConsumablesID From #AssetsInfo) 
 Select Count(*) As Count From  Assets_ConsumablesInfo Where  ID IN( " + ID + @") And ID Not In (Select ConsumablesID From #AssetsInfo) 
 Delete Assets_ConsumablesInfo Where  ID IN( " + ID + @") And ID Not In (Select ConsumablesID From #AssetsInfo) 
 Drop Table #AssetsInfo ";
            DataTable ds = new DataTable();
            COSystemLib.DataSource.Query(strQuery, null, ds);
            // An empty result returns 0, the same value as rejected input.
            return ds.Rows.Count > 0 ? COSystemLib.Base.PublicFuction.CNullToInt(ds.Rows[0][0]) : 0;
        }

      
        /// <summary>
        /// 更新资产
        /// </summary>
        public int update(string ConsumablesID, string ConsumablesName, string CatalogID,
            string Spec, string Units, string Amouts, string OrgValue
            , string SupplierID, string BuyDate, string OpDate, string DealUserID, string Place, string DepartmentID, string ManagerUserID
            , string Remark, string id)
        {
            // For most fields an empty string is stored as null. Amouts and OrgValue become "0"
            // instead. ConsumablesName and CatalogID are passed as given.
            if (ConsumablesID != null && !ConsumablesID.Equals(""))
                this.Parameters.addParameter("@ConsumablesID", ConsumablesID);
            else
                this.Parameters.addParameter("@ConsumablesID", null);
            this.Parameters.addParameter("@ConsumablesName", ConsumablesName);
            this.Parameters.addParameter("@CatalogID", CatalogID);
            if (Spec != null && !Spec.Equals(""))
                this.Parameters.addParameter("@Spec", Spec);
            else
                this.Parameters.addParameter("@Spec", null);
            if (Units != null && !Units.Equals(""))
                this.Parameters.addParameter("@Units", Units);
            else
                this.Parameters.addParameter("@Units", null);
            if (Amouts != null && !Amouts.Equals(""))
                this.Parameters.addParameter("@Amouts", Amouts);
            else
                this.Parameters.addParameter("@Amouts", "0");
            // NowAmouts is reset to Amouts only when Amouts is given, so a blank amount leaves the
            // current count untouched while Amouts itself becomes 0.
            if (Amouts != null && !Amouts.Equals(""))
                this.Parameters.addParameter("@NowAmouts", Amouts);
            if (OrgValue != null && !OrgValue.Equals(""))
                this.Parameters.addParameter("@OrgValue", OrgValue);
            else
                this.Parameters.addParameter("@OrgValue", "0");
            if (SupplierID != null && !SupplierID.Equals(""))
                this.Parameters.addParameter("@SupplierID", SupplierID);
            else
                this.Parameters.addParameter("@SupplierID", null);
            if (BuyDate != null && !BuyDate.Equals(""))
                this.Parameters.addParameter("@BuyDate", BuyDate);
            else
                this.Parameters.addParameter("@BuyDate", null);

            if (OpDate != null && !OpDate.Equals(""))
                this.Parameters.addParameter("@OpDate", OpDate);
            else
                this.Parameters.addParameter("@OpDate", null);
            if (DealUserID != null && !DealUserID.Equals(""))
                this.Parameters.addParameter("@DealUserID", DealUserID);
            else
                this.Parameters.addParameter("@DealUserID", null);
            if (Place != null && !Place.Equals(""))
                this.Parameters.addParameter("@Place", Place);
            else
                this.Parameters.addParameter("@Place", null);
            if (DepartmentID != null && !DepartmentID.Equals(""))
                this.Parameters.addParameter("@DepartmentID", DepartmentID);
            else
                this.Parameters.addParameter("@DepartmentID", null);
            if (ManagerUserID != null && !ManagerUserID.Equals(""))
                this.Parameters.addParameter("@ManagerUserID", ManagerUserID);
            else
                this.Parameters.addParameter("@ManagerUserID", null);
            // Only null is turned into null here. An empty string is kept, so it blanks the
            // remark.
            if (Remark != null)
                this.Parameters.addParameter("@Remark", Remark);
            else
                this.Parameters.addParameter("@Remark", null);
            long recordID;
            // An id that fails to parse leaves recordID at 0, so the condition becomes ID=0.
            long.TryParse(id, out recordID);
            this.Parameters.addConditions("AND", "ID=" + recordID.ToString());
            // Both the change and its modify log are handled by submit with the parameters
            // collected above.
            return this.submit(BusinessBase.OperatorType.opModify, BusinessBase.LoggerType.ltModify);
        }
        /// <summary>
        /// 更新资产
        /// </summary>
        public int update(string ConsumablesName, string CatalogID,
            string Spec, string Units,string SupplierID, string OpDate, string DealUserID, string Place
            , string Remark, string id)
        {
            // A narrower edit. ConsumablesID, Amouts, NowAmouts, OrgValue, BuyDate, DepartmentID
            // and ManagerUserID are not sent, so their stored values are kept.
            this.Parameters.addParameter("@ConsumablesName", ConsumablesName);
            this.Parameters.addParameter("@CatalogID", CatalogID);
            if (Spec != null && !Spec.Equals(""))
                this.Parameters.addParameter("@Spec", Spec);
            else
                this.Parameters.addParameter("@Spec", null);
            if (Units != null && !Units.Equals(""))
                this.Parameters.addParameter("@Units", Units);
            else
                this.Parameters.addParameter("@Units", null);
            if (SupplierID != null && !SupplierID.Equals(""))
                this.Parameters.addParameter("@SupplierID", SupplierID);
            else
                this.Parameters.addParameter("@SupplierID", null);
            if (OpDate != null && !OpDate.Equals(""))
                this.Parameters.addParameter("@OpDate", OpDate);
            else
                this.Parameters.addParameter("@OpDate", null);
            if (DealUserID != null && !DealUserID.Equals(""))
                this.Parameters.addParameter("@DealUserID", DealUserID);
            else
                this.Parameters.addParameter("@DealUserID", null);
            if (Place != null && !Place.Equals(""))
                this.Parameters.addParameter("@Place", Place);
            else
                this.Parameters.addParameter("@Place", null);
            if (Remark != null)
                this.Parameters.addParameter("@Remark", Remark);
            else
                this.Parameters.addParameter("@Remark", null);
            long recordID;
            long.TryParse(id, out recordID);
            // As in the longer overload, an unparseable id targets ID=0.
            this.Parameters.addConditions("AND", "ID=" + recordID.ToString());
            return this.submit(BusinessBase.OperatorType.opModify, BusinessBase.LoggerType.ltModify);
        }
       
    }
}
