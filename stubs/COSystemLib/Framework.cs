// Stand-in for the maker's framework COSystemLib (not served anywhere): the business base class,
// the page-message helper, the system parameter and user readers and the catalog tree.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>业务基类: 按参数与条件对 TableName 增删改查</summary>
    public class BusinessBase
    {
        public enum OperatorType { Add = 0, Update = 1, Mod = 1, Edit = 1, opModify = 1, Delete = 2, Del = 2, opDelete = 2, Select = 3, Query = 3 }
        public enum LoggerType { Add, Common, Assets, ltModify }

        public string TableName;
        public ParameterList Parameters = new ParameterList();

        public BusinessBase(string tableName)
        {
            TableName = tableName;
        }

        public virtual int findAll()
        {
            return submit("Select * From " + TableName, OperatorType.Query);
        }

        public int submit(OperatorType type)
        {
            return submit(type, LoggerType.Common);
        }

        /// <summary>按参数与条件生成并执行语句, 返回影响行数</summary>
        public int submit(OperatorType type, LoggerType logger)
        {
            StringBuilder sql = new StringBuilder();
            string where = " Where 1=1" + string.Concat(Parameters.Conditions.ToArray());
            List<string> cols = new List<string>();
            foreach (Parameter p in Parameters.Parameters) cols.Add("[" + p.Name.TrimStart('@') + "]");
            if (type == OperatorType.Add)
            {
                List<string> vals = new List<string>();
                foreach (Parameter p in Parameters.Parameters) vals.Add(p.Name);
                sql.Append("Insert Into " + TableName + "(" + string.Join(",", cols.ToArray()) + ") Values(" + string.Join(",", vals.ToArray()) + ")");
            }
            else if (type == OperatorType.Update)
            {
                List<string> sets = new List<string>();
                for (int i = 0; i < cols.Count; i++) sets.Add(cols[i] + "=" + Parameters.Parameters[i].Name);
                sql.Append("Update " + TableName + " Set " + string.Join(",", sets.ToArray()) + where);
            }
            else if (type == OperatorType.Delete)
                sql.Append("Delete From " + TableName + where);
            else
                return submit("Select * From " + TableName + where, type);
            sql.Append("\nSelect @@ROWCOUNT");
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql.ToString(), Parameters, dt);
            Parameters.clare();
            return rc.Code == 100 ? PublicFuction.CNullToInt(dt.Rows[0][0]) : rc.Code;
        }

        /// <summary>执行查询, 返回行数</summary>
        public int submit(string sql, OperatorType type)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            return rc.Code == 100 ? dt.Rows.Count : rc.Code;
        }
    }

    public class PublicFrame
    {
        /// <summary>把消息变成可放进脚本字符串的文字</summary>
        public string GetReplacedMessage(string msg)
        {
            return (msg ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n");
        }
    }
}

namespace COSystemLib.Ado
{
    public class SystemParamValue
    {
        /// <summary>读 System_ParamValue 的参数值</summary>
        public string getParamValue(string paramTypeID, string paramValueID)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@type", paramTypeID);
            pl.addParameter("@id", paramValueID);
            DataTable dt = new DataTable();
            DataSource.Query("Select ParamValue From System_ParamValue Where ParamTypeID=@type And ParamValueID=@id", pl, dt);
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }
    }

    public static class SystemUsers
    {
        /// <summary>当前会话的用户</summary>
        public static string UserID
        {
            get { return Convert.ToString(HttpContext.Current.Session["UserID"]); }
        }
    }
}

namespace COSystemLib.Business
{
    public class Item
    {
        public long ID;
        public string Name;
        public int Layer;
        public Item[] Childs = new Item[0];
    }

    /// <summary>由 ID, FatherID, Layer, CatalogName 行建成的树</summary>
    public class Tree
    {
        public Item Root = new Item();

        public Tree(DataTable dt)
        {
            Dictionary<long, Item> items = new Dictionary<long, Item>();
            List<KeyValuePair<Item, long>> rows = new List<KeyValuePair<Item, long>>();
            foreach (DataRow row in dt.Rows)
            {
                Item item = new Item
                {
                    ID = PublicFuction.CNullToInt64(row["ID"]),
                    Name = Convert.ToString(row["CatalogName"]),
                    Layer = PublicFuction.CNullToInt(row["Layer"])
                };
                items[item.ID] = item;
                rows.Add(new KeyValuePair<Item, long>(item, PublicFuction.CNullToInt64(row["FatherID"])));
            }
            Dictionary<Item, List<Item>> childs = new Dictionary<Item, List<Item>>();
            childs[Root] = new List<Item>();
            foreach (KeyValuePair<Item, long> r in rows)
            {
                Item father = items.ContainsKey(r.Value) ? items[r.Value] : Root;
                if (!childs.ContainsKey(father)) childs[father] = new List<Item>();
                childs[father].Add(r.Key);
            }
            foreach (KeyValuePair<Item, List<Item>> c in childs) c.Key.Childs = c.Value.ToArray();
        }
    }
}
