/*
 * Maintains the tree of consumable categories in Assets_ConsumablesCatalog. Each row stores
 * FatherID, Layer, an AncestorID path such as |5|8| and an AncestorName chain such as A->B. add
 * and update derive those fields from the parent through addFatherParameters before calling
 * submit. delete removes a category and its descendants in one batch. BandSelect and addTree walk
 * a Tree built from queryAll to fill a list control with dash-indented names, each category
 * followed by its subcategories.
 */
using System.Data;
using COSystemLib;
using System.Web.UI.WebControls;
using COSystemLib.Base;

namespace AssetLib.Consumables
{
	/// <summary>
	/// 易耗品类型类
	/// </summary>
	public class Class : COSystemLib.BusinessBase
	{
		#region " 构造函数 "
		public Class():base("Assets_ConsumablesCatalog"){}
		#endregion

		/// <summary>
		/// 转换为安全的整数SQL值,无效时为NULL
		/// </summary>
		private static string SqlLong(string value)
		{
			long result;
			if(value!=null && long.TryParse(value.Trim(),out result)) return result.ToString();
			return "NULL";
		}

		#region " 自定义函数 "//--notes:自己定义的函数过程与继承的父类重复,明确此时调用的过程
		/// <summary>
		/// 绑定元素到LISTCONTROL
		/// </summary>
		/// <param name="ddlTmp">LISTCONTROL</param>
		/// <param name="General">第一记录加"请选择"选项</param>
		public void BandSelect(ListControl ddlTmp,string General)
		{
			// Adds each top-level node, then lets addTree recurse into it, so the list is in
			// depth-first order. Layer n gets n-1 "--" prefixes, so Layer 3 shows "----Name".
			DataTable myTable=queryAll();
			COSystemLib.Business.Tree tmpTree=new COSystemLib.Business.Tree(myTable);
			for(int i=0;i<tmpTree.Root.Childs.Length;i++)				
			{
				ListItem tmpItem=new ListItem();
				if(tmpTree.Root.Childs[i].Layer==1)
				{
					tmpItem.Text = tmpTree.Root.Childs[i].Name;
				}
				else
				{
					string tmpStr="";
					for(int k=2;k<=tmpTree.Root.Childs[i].Layer;k++)
						tmpStr+="--";
					tmpItem.Text = tmpStr+tmpTree.Root.Childs[i].Name;
				}
				tmpItem.Value = tmpTree.Root.Childs[i].ID.ToString();
				ddlTmp.Items.Add(tmpItem);
				this.addTree(ddlTmp,tmpTree.Root.Childs[i]);
			}
			// Only a DropDownList gets the placeholder, appended last with value 0. If General is
			// set and found, the placeholder is added and General's item is selected. If General
			// is set but not found, nothing is added or selected. If General is empty, the
			// placeholder itself is selected.
			if(ddlTmp is DropDownList) 
			{
				if(General!=null && General!="")
				{
					ListItem foundItem=ddlTmp.Items.FindByValue(General);
					if(foundItem!=null)
					{
						ddlTmp.ClearSelection();
						ddlTmp.Items.Add(new ListItem("---请选择---","0"));
						foundItem.Selected=true;
					}
				}
				else
				{
					ddlTmp.Items.Add(new ListItem("---请选择---","0"));
					ddlTmp.SelectedIndex=ddlTmp.Items.Count-1;
				}
			}
		}
		/// <summary>
		/// Adds every child of iItem under the same indentation rule and recurses, so each
		/// descendant follows its parent.
		/// </summary>
		public void addTree(ListControl ddlTmp,COSystemLib.Business.Item iItem)
		{
			for(int i=0;i<iItem.Childs.Length;i++)
			{
				ListItem tmpItem=new ListItem();
				if(iItem.Childs[i].Layer==1)
				{
					tmpItem.Text = iItem.Childs[i].Name;
				}
				else
				{
					string tmpStr="";
					for(int k=2;k<=iItem.Childs[i].Layer;k++)
						tmpStr+="--";
					tmpItem.Text = tmpStr+iItem.Childs[i].Name;
				}
				tmpItem.Value = iItem.Childs[i].ID.ToString();
				ddlTmp.Items.Add(tmpItem);
				this.addTree(ddlTmp,iItem.Childs[i]);
			}
		}

		
		/// <summary>
		/// 重载此方法,避免出错
		/// </summary>
		/// <returns></returns>
		public override int findAll()
		{
			string sql=" SELECT * FROM "+TableName+" ORDER BY Layer,OrderID";
			return submit(sql,COSystemLib.BusinessBase.OperatorType.Select);
		}
		/// <summary>
		/// 重载此方法,避免出错
		/// </summary>
		/// <returns></returns>
		public DataTable queryAll()
		{
			// Unlike findAll, returns the rows themselves, ordered by Layer then OrderID;
			// BandSelect builds its Tree from this table.
			string sql=" Select * from "+TableName+"  "+
                   " ORDER BY Layer,OrderID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
		}
		/// <summary>
		/// 查找某易耗品类型的层数
		/// </summary>
		/// <param name="ID"></param>
		/// <returns></returns>
		public int getLayer(string ID)
		{
			// Returns 0 both when the row's Layer is null and when no row matches, which includes
			// a non-numeric ID turned into ID = NULL.
			string strSql=" SELECT ISNULL(Layer,0) AS Layer FROM "+TableName+" WHERE ID = "+SqlLong(ID)+"";
            DataTable myTable = new DataTable();
            DataSource.Query(strSql, null, myTable);
			if(myTable!=null && myTable.Rows.Count>0)
			{
				return COSystemLib.Base.PublicFuction.CNullToInt(myTable.Rows[0].ItemArray[0]);
			}		
			else return 0;
		}
		/// <summary>
		/// 查找某易耗品类型
		/// </summary>
		/// <param name="ID"></param>
		public DataTable findItem(string ID)
		{
			// Compares ID as a quoted literal with single quotes doubled, so null becomes an empty
			// literal; the table may come back with no rows.
			string strSql=" SELECT * From "+TableName+"  Where ID = '"+(ID!=null?ID.Replace("'","''"):"")+"'";
            DataTable myTable = new DataTable();
            DataSource.Query(strSql, null, myTable);
            return myTable;
		}
		#endregion	

		/// <summary>
		/// 按上级(空或0为顶层)加入上级,祖先与层次参数
		/// </summary>
		private void addFatherParameters(string FatherID,string CatalogName)
		{
			string intLayer,AncestorID,AncestorName;
			// A null, empty or "0" FatherID makes a top-level category: Layer 1, AncestorID |0|,
			// and AncestorName equal to the name itself. Otherwise the parent row must exist,
			// because Rows[0] is read without a check. The child's Layer is the parent's plus one.
			// The path restarts at | under a Layer 1 parent and extends the parent's AncestorID
			// under deeper ones: parent 5 at Layer 1 gives |5|, and parent 8 at Layer 2 with path
			// |5| gives |5|8|.
			if(FatherID!=null && !FatherID.Equals("") && !FatherID.Equals("0"))//--具有上级
			{
				DataTable dtFather = findItem(FatherID);
				intLayer = (COSystemLib.Base.PublicFuction.CNullToInt(dtFather.Rows[0]["Layer"])+1).ToString();
				AncestorID = COSystemLib.Base.PublicFuction.CNullToInt(dtFather.Rows[0]["Layer"])>1?dtFather.Rows[0]["AncestorID"].ToString():"|";
				AncestorName = dtFather.Rows[0]["AncestorName"].ToString()+"->";
				AncestorID += dtFather.Rows[0]["ID"].ToString()+"|";	
				AncestorName += CatalogName;
				Parameters.addParameter("@FatherID",FatherID);
				Parameters.addParameter("@AncestorID",AncestorID);
				Parameters.addParameter("@AncestorName",AncestorName);
			}
			else
			{
				intLayer="1";
				AncestorID="|0|";
				AncestorName=CatalogName;
				Parameters.addParameter("@FatherID","0");
				Parameters.addParameter("@AncestorID",AncestorID);
				Parameters.addParameter("@AncestorName",AncestorName);
			}
			Parameters.addParameter("@layer",intLayer);
		}

		/// <summary>
		/// 易耗品类型数据添加操作
		/// </summary>
		/// <param name="Code">代号</param>
		/// <param name="CatalogName">名称</param>
		/// <param name="FatherID">上级代号</param>
		/// <param name="OrderID">排序</param>
		/// <param name="Remark">备注</param>
		/// <returns>1=成功,其它=失败</returns>
		public int  add(string Code,string CatalogName,string FatherID,string OrderID,string Remark)
		{
			// Sets the hierarchy parameters first, then the name; OrderID and Remark are left out
			// when null.
			addFatherParameters(FatherID,CatalogName);
			Parameters.addParameter("@CatalogName",CatalogName);	
			if(OrderID!=null) Parameters.addParameter("@OrderID",OrderID);
			if(Remark!=null) Parameters.addParameter("@Remark",Remark);
			return submit(COSystemLib.BusinessBase.OperatorType.Add);
		}

		/// <summary>
		/// 删除易耗品类型数据
		/// </summary>
		/// <param name="Id">Id</param>
		/// <returns>1=成功,其它=失败</returns>		
		public int delete(long Id)
		{
			// Puts Id into #Temp1, then makes one pass per layer from the category's layer up to
			// the deepest layer in the table. Each pass adds the children of everything collected
			// so far, so a category at Layer 2 with a maximum of 4 makes three passes. Rows found
			// again are inserted again, which leaves the IN list unchanged. Every collected row is
			// deleted and the temp table is dropped.
			string 	strSql=" declare @curlayer int "+
							" declare @maxlayer int "+
							" select @curlayer=ISNULL(Layer,0)  from "+TableName+" where  id="+System.Convert.ToString(Id)+
							" select @maxlayer=ISNULL(max(Layer),0)  from "+TableName+" "+"\n Create Table #Temp1( "+
							" ID bigint "+
							" ) "+
							" Insert Into  #temp1  "+
							"	select ID  from "+TableName+" where  ID="+System.Convert.ToString(Id)+	"\n while @curlayer<=@maxlayer "+
							" begin "+
							" insert into #temp1 select ID from "+TableName+" where FatherID in(select ID from #temp1) "+
							" select @curlayer=@curlayer+1 "+
							" end "+
							" delete "+TableName+" where ID in (select ID from #temp1)"+"\n DROP Table #temp1 ";			
            ReturnCode ret = DataSource.Execute(strSql, null);
			// A positive Code counts as success; PopMsg is given the matching text and the Code is
			// returned.
			if(ret.Code>0)
			{
				PublicFuction.PopMsg("处理成功!");
			}
			else
			{
				PublicFuction.PopMsg("处理失败!"+ret.Message);
			}
			return ret.Code;
		}

		/// <summary>
		/// 更新易耗品数据
		/// </summary>
		/// <param name="Code">代号</param>
		/// <param name="CatalogName">名称</param>
		/// <param name="FatherID">上级代号</param>
		/// <param name="OrderID">排序</param>
		/// <param name="Remark">备注</param>
		/// <param name="id">要更新的ID</param>
		/// <returns>1=成功,其它=失败</returns>
		public int update(string Code,string CatalogName,string FatherID,string OrderID,string Remark,string id)
		{
			Parameters.addParameter("@CatalogName",CatalogName);	
			if(OrderID!=null) Parameters.addParameter("@OrderID",OrderID);
			if(Remark!=null) Parameters.addParameter("@Remark",Remark);
			// A null FatherID leaves the hierarchy columns untouched; any other value, including
			// "" or "0" for top level, recomputes them for this row.
			if(FatherID!=null) addFatherParameters(FatherID,CatalogName);
			Parameters.addConditions("AND","ID="+SqlLong(id));
			return submit(COSystemLib.BusinessBase.OperatorType.Update);
		}
	}
}
