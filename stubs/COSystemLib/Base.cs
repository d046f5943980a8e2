// Stand-in for COSystemLib.Base of the maker's framework COSystemLib (not served anywhere):
// the parameter list, the return code and the helper functions that AssetLib calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;

namespace COSystemLib.Base
{
    /// <summary>参数: 名称, 类型, 值</summary>
    public class Parameter
    {
        public string Name;
        public SqlDbType? DbType;
        public object Value;
    }

    /// <summary>参数列表与条件列表</summary>
    public class ParameterList
    {
        public readonly List<Parameter> Parameters = new List<Parameter>();
        public readonly List<string> Conditions = new List<string>();

        public void addParameter(string name, object value)
        {
            Parameters.Add(new Parameter { Name = name, Value = value });
        }

        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            Parameters.Add(new Parameter { Name = name, DbType = type, Value = value });
        }

        public void addConditions(string logic, string condition)
        {
            Conditions.Add(" " + logic + " " + condition);
        }

        public void clareParameters()
        {
            Parameters.Clear();
        }

        public void clare()
        {
            Parameters.Clear();
            Conditions.Clear();
        }
    }

    /// <summary>执行结果: 100 成功, 负数失败</summary>
    public class ReturnCode
    {
        public int Code;
        public string Summary;
        public string Message;
    }

    public static class PublicFuction
    {
        static bool Empty(object o)
        {
            return o == null || o is DBNull || o.ToString().Trim().Length == 0;
        }

        public static int CNullToInt(object o)
        {
            return Empty(o) ? 0 : Convert.ToInt32(Convert.ToDecimal(o, CultureInfo.InvariantCulture));
        }

        public static long CNullToInt64(object o)
        {
            return Empty(o) ? 0 : Convert.ToInt64(Convert.ToDecimal(o, CultureInfo.InvariantCulture));
        }

        public static decimal CNullToDec(object o)
        {
            return Empty(o) ? 0 : Convert.ToDecimal(o, CultureInfo.InvariantCulture);
        }

        public static DateTime CNullToDate(object o)
        {
            if (Empty(o)) return DateTime.MinValue;
            if (o is DateTime) return (DateTime)o;
            return COSystemLib.TSql.Values.ParseDate(o.ToString());
        }

        public static string CStrToSqlStr(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        /// <summary>在页面输出提示脚本</summary>
        public static void PopMsg(string msg)
        {
            HttpContext.Current.Response.Write("<script language='javascript'>alert('"
                + new PublicFrame().GetReplacedMessage(msg) + "');</script>");
        }
    }

    public static class PublicFunction
    {
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            ParameterList pl = new ParameterList();
            foreach (DictionaryEntry e in ht) pl.addParameter(e.Key.ToString(), e.Value);
            return pl;
        }
    }
}
