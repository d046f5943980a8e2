/*
 * Maintains the asset catalog tree in Assets_AssetsCatalog, where each row keeps FatherID, Layer,
 * an AncestorID path such as "|5|8|" and an AncestorName chain. BandSelect and addTree fill a list
 * control depth-first, indenting each name with "--" per layer. add and update queue values in the
 * inherited Parameters collection, with addFatherParameters deriving the tree columns from the
 * parent, before one submit call. Add and Edit build SQL from a Hashtable of column and value
 * pairs. delete removes a node together with all its descendants.
 */
namespace AssetLib.Config
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using COSystemLib.Base;
	using System.Collections;
	using COSystemLib;

	using System.Web.UI.WebControls;


	public class Class:COSystemLib.BusinessBase
	{

        /// <summary>
        /// Binds the base class to the Assets_AssetsCatalog table.
        /// </summary>
        public Class()
            :base("Assets_AssetsCatalog")
		{

		}
            // 绑定菜单树
        public void BandSelect(ListControl ddlTmp, string General)
        {
            // Items are added in tree order, each top-level node followed by its subtree through
            // addTree. For a DropDownList, General selects the matching value, and a placeholder
            // with value 0 is appended only when General is empty or found.
            DataTable dt = queryAll();
            COSystemLib.Business.Tree Tr = new COSystemLib.Business.Tree(dt);

            for (int i = 0; i < Tr.Root.Childs.Length; i++)
            {
                ListItem dTmpItem = new ListItem();

                if (Tr.Root.Childs[i].Layer == 1)
                    dTmpItem.Text = Tr.Root.Childs[i].Name;
                else
                {
                    String Level = "";
                    // Adds "--" for each layer above 1, e.g. Layer 3 gives "----Name".
                    for (int j = 2; j <= Tr.Root.Childs[i].Layer; j++)
                    {
                        Level = Level + "--";
                    }
                    dTmpItem.Text = Level + Tr.Root.Childs[i].Name;
                }
                //查出根下的一层
                dTmpItem.Value = Tr.Root.Childs[i].ID.ToString();

                ddlTmp.Items.Add(dTmpItem);

                addTree(ddlTmp, Tr.Root.Childs[i]);
            }


            // When General is given but not found, no placeholder is added and the selection is
            // left as is.
            if (ddlTmp is DropDownList)
            {
                if (General != null && General != "")
                {
                    ListItem lit = ddlTmp.Items.FindByValue(General);
                    if (lit != null)
                    {
                        ddlTmp.ClearSelection();
                        ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                        lit.Selected = true;
                    }
                }
                else
                {
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    // The placeholder has just been added last, so Count - 1 selects it.
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
            }
        }
        //菜单树
        public void addTree(ListControl ddlTmp, COSystemLib.Business.Item iItem)
        {
            // 生成树节点

            for (int j = 0; j < iItem.Childs.Length; j++)
            {
                // Each child is added and then recursed into at once, giving a pre-order list with
                // the same indentation rule as BandSelect.
                ListItem dTmpItem = new ListItem();
                if (iItem.Childs[j].Layer == 1)
                    dTmpItem.Text = iItem.Childs[j].Name;
                else
                {
                    String Level = "";
                    for (int i = 2; i <= iItem.Childs[j].Layer; i++)
                    {
                        Level = Level + "--";
                    }
                    dTmpItem.Text = Level + iItem.Childs[j].Name;
                }

                dTmpItem.Value = iItem.Childs[j].ID.ToString();
                ddlTmp.Items.Add(dTmpItem);
                addTree(ddlTmp, iItem.Childs[j]);
            }
        }

        //查询所有
        public override int findAll()
        {
            // Ordering by Layer first puts every parent ahead of its children.
            string strSQL = " SELECT * FROM " + this.TableName + " ORDER BY Layer,OrderStr";
            return this.submit(strSQL,OperatorType.Query);
        }
        public DataTable Query(string Condition)
        {
            // HasChild is 0 when some row names this row as FatherID and 1 when none does.
            // Condition must begin with And and end with whitespace, because ORDER BY is appended
            // right after it.
            string strSQL = " Select A.*,\n"
                        + "Case when Exists(Select top 1 1 From Assets_AssetsCatalog T Where T.FatherID=A.ID) Then 0 Else 1 End As HasChild\n"
                        + "From Assets_AssetsCatalog A \n"
                        + "Where 1=1 \n";

            if (Condition != null) strSQL += Condition;
            strSQL += "ORDER BY A.Layer,A.OrderID ";
            DataTable dt = new DataTable();
            DataSource.Query(strSQL, null, dt);
            return dt;
        }
        public DataTable queryAll()
        {
            // Ordered only by OrderStr; BandSelect builds its tree from this table.
            string strSQL = " Select * from " + this.TableName + "   ORDER BY OrderStr ";
            DataTable dt = new DataTable();
            DataSource.Query(strSQL, null, dt);
            return dt;
        }
        public int getLayer(string ID)
        {
            // Returns the node's Layer, or 0 when the ID is unknown or Layer is NULL.
            string strSQL = " SELECT ISNULL(Layer,0) AS Layer FROM " + this.TableName + " WHERE ID = '" + (ID ?? "").Replace("'", "''") + "'";
            DataTable dt = new DataTable();
            DataSource.Query(strSQL, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt((dt.Rows[0]).ItemArray[0]);
            }
            else
                return 0;
        }
        public DataTable findItem(string ID)
        {
            string strSQL = " SELECT * From " + this.TableName + "  Where ID = '" + (ID ?? "").Replace("'", "''") + "'";
            DataTable dt = new DataTable();
            DataSource.Query(strSQL, null, dt);
            return dt;
         }
        // 按上级 (空或0为顶层) 加入上级, 祖先与层次参数
        private void addFatherParameters(string FatherID, string CatalogName)
        {
            string layer;
            string ancestor;
            string ancestorName;
            // Null, empty and "0" all mean a top-level node.
            if ((FatherID != null && !FatherID.Equals("")) && !FatherID.Equals("0"))
            {
                // The parent must exist: otherwise findItem returns an empty table and Rows[0]
                // throws.
                DataTable tmpTable= findItem(FatherID);
                layer = (PublicFuction.CNullToInt(tmpTable.Rows[0]["Layer"])+1).ToString();

                // A parent at Layer 1 starts the path at "|", so its children do not carry "|0|".
                // For example, a child of ID 5 at Layer 1 gets Layer 2 and "|5|"; a child of ID 8
                // whose AncestorID is "|5|" gets Layer 3 and "|5|8|". AncestorName becomes the
                // parent's chain plus "->" and the new name.
                ancestor = PublicFuction.CNullToInt(tmpTable.Rows[0]["Layer"]) > 1 ? tmpTable.Rows[0]["AncestorID"].ToString() : "|";
                ancestorName = tmpTable.Rows[0]["AncestorName"].ToString() + "->";

                ancestor = ancestor + tmpTable.Rows[0]["ID"].ToString() + "|";
                ancestorName = ancestorName + CatalogName;  
                Parameters.addParameter("@FatherID", FatherID);
                Parameters.addParameter("@AncestorID", ancestor);
                Parameters.addParameter("@AncestorName", ancestorName);

            }
            else
            {
                // A top-level node gets Layer 1, FatherID 0 and AncestorID "|0|".
                layer = "1";
                ancestor = "|0|";
                ancestorName = CatalogName;

                Parameters.addParameter("@FatherID", "0");
                Parameters.addParameter("@AncestorID", ancestor);
                Parameters.addParameter("@AncestorName", ancestorName);

            }
            Parameters.addParameter("@layer", layer);
        }
        public int add(string SimpleCode, string CatalogName, string FatherID, string OrderID, string Remark)
        {
            // The tree parameters are queued first; null optional values are left out of the
            // insert.
            addFatherParameters(FatherID, CatalogName);
            if (SimpleCode != null)
                Parameters.addParameter("@SimpleCode", SimpleCode);
            Parameters.addParameter("@CatalogName", CatalogName);
            if (OrderID != null)
                Parameters.addParameter("@OrderID", OrderID);
            if (Remark != null)
                Parameters.addParameter("@Remark", Remark);
           
            return this.submit(OperatorType.Add, LoggerType.Assets);
        }
        /// <summary>
        /// Fields and values are appended in the same pass, so they line up in whatever order the
        /// Hashtable yields. An empty string is stored as NULL, and every Value must be non-null
        /// because ToString is called on it. ID is set from SCOPE_IDENTITY only when Code is
        /// positive.
        /// </summary>
        public ReturnCode Add(System.Collections.Hashtable ht, out long ID)
        {
            ReturnCode rc = new ReturnCode();
            ID = 0;
            System.Text.StringBuilder strField = new System.Text.StringBuilder();
            System.Text.StringBuilder strValue = new System.Text.StringBuilder();
            string strSQL = "Begin Transaction \nInsert Into Assets_AssetsCatalog\n(";
            System.Collections.IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                strField.Append("[" + PublicFuction.CStrToSqlStr(myEnumerator.Key.ToString()) + "],");
                if (!myEnumerator.Value.ToString().Equals(""))
                {
                    strValue.Append("'" + PublicFuction.CStrToSqlStr(myEnumerator.Value.ToString()) + "',");
                }
                else
                {
                    strValue.Append("NULL,");
                }
            }
            // With an empty Hashtable no Insert is emitted and only SCOPE_IDENTITY is selected.
            if (!strField.ToString().Equals(""))
            {
                strSQL = strSQL + strField.ToString().Substring(0, strField.ToString().Length - 1) + "\n)Values(\n" + strValue.ToString().Substring(0, strValue.ToString().Length - 1) + ")\n";
            }
            strSQL += "Select SCOPE_IDENTITY() \nCommit Transaction";
            DataTable dt = new DataTable();
            rc = DataSource.Query(strSQL, null, dt);
            if (rc.Code > 0)
            {
                ID = PublicFuction.CNullToInt64(dt.Rows[0][0]);
            }
            return rc;
        }
        public int delete(long Id)
        {
            // Collects the node and its descendants in #temp1; each pass adds the children of
            // everything collected so far. The loop runs from the node's layer up to the deepest
            // layer, so a node at Layer 2 with a maximum of 4 gets three passes. Rows can be added
            // more than once, which the final IN ignores. An unknown Id leaves @curlayer NULL, so
            // the loop never runs and nothing is deleted.
            string strSQL = " declare @curlayer int \n declare @maxlayer int \n"
                + " select @curlayer=ISNULL(Layer,0)  from " + this.TableName + " where  id=" + Convert.ToString(Id) + "\n"
                + " select @maxlayer=ISNULL(max(Layer),0)  from " + this.TableName + " \n"
                + " Create Table #Temp1( \n ID bigint \n ) \n Insert Into  #temp1  \n\tselect ID  from " + this.TableName + " where  ID=" + Convert.ToString(Id) + "\n"
                + " while @curlayer<=@maxlayer \n begin \n insert into #temp1 select ID from " + this.TableName + " where FatherID in(select ID from #temp1) \n select @curlayer=@curlayer+1 \n end \n"
                + " delete " + this.TableName + " where ID in (select ID from #temp1)\n"
                + " DROP Table #temp1 ";
            ReturnCode rc = DataSource.Execute(strSQL);
            // Shows a success or failure message, then returns the code unchanged.
            if (rc.Code > 0)
            {
                PublicFuction.PopMsg("处理成功!");
            }
            else
            {
                PublicFuction.PopMsg("处理失败!" + rc.Message);
            }
            return rc.Code;

        }
        public int update(string SimpleCode, string CatalogName, string FatherID, string OrderID, string Remark, string id)
        {
            Parameters.addParameter("@CatalogName", CatalogName);
            if (SimpleCode != null)
                Parameters.addParameter("@SimpleCode", SimpleCode);
            if (OrderID != null)
                Parameters.addParameter("@OrderID", OrderID);
            if (Remark != null)
                Parameters.addParameter("@Remark", Remark);
            // A null FatherID leaves the parent, Layer and ancestor columns untouched; any other
            // value, including "0", recomputes them.
            if (FatherID != null)
                addFatherParameters(FatherID, CatalogName);
            Parameters.addConditions("AND", "ID='" + (id ?? "").Replace("'", "''") + "'");
            return this.submit(OperatorType.Edit, LoggerType.Assets);
        }
        /// <summary>
        /// Uses the same Hashtable pattern as Add, but builds a Set list: values that are blank
        /// after Trim become Null, and only the row with the matching ID is updated inside a
        /// transaction block.
        /// </summary>
        public ReturnCode Edit(System.Collections.Hashtable ht, string ID)
        {
            System.Text.StringBuilder strSet = new System.Text.StringBuilder();
            string strSQL = "Begin Transaction \nUpdate Assets_AssetsCatalog Set ";
            System.Collections.IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                strSet.Append("\n [" + myEnumerator.Key.ToString() + "]=");
                if (!myEnumerator.Value.ToString().Trim().Equals(""))
                {
                    strSet.Append("'" + myEnumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    strSet.Append("Null,");
                }
            }
            if (!strSet.ToString().Equals(""))
            {
                strSQL = strSQL + strSet.ToString().Substring(0, strSet.ToString().Length - 1) + " \n Where ID='" + (ID ?? "").Replace("'", "''") + "' \n";
            }
            strSQL += "Commit Transaction";
            ReturnCode rc = DataSource.Execute(strSQL);
            return rc;
        }
	}

}
