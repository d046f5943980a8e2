// Stand-in for SQL Server's value rules (part of the SQL Server stand-in of COSystemLib):
// conversions of CONVERT / CAST and typed variables, and the functions that T-SQL has and SQLite lacks.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace COSystemLib.TSql
{
    /// <summary>
    /// Stands in for SQL Server's conversion rules and T-SQL functions on SQLite. ConvertTo and
    /// ParseDate carry out CONVERT/CAST, Register installs the function classes, and
    /// TSqlFunction.Invoke hands each function's error to Engine.Fail.
    /// </summary>
    public class TSqlException : Exception
    {
        public TSqlException(string message) : base(message) { }
    }

    public static class Values
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static bool TryParseDate(string s, out DateTime d)
        {
            s = s.Trim();
            if (s.Length == 8 && DateTime.TryParseExact(s, "yyyyMMdd", Inv, DateTimeStyles.None, out d)) return true;
            return DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        /// <summary>读 DateTime 能解析的日期文字和 'yyyymmdd'; 空串为 1900-01-01</summary>
        public static DateTime ParseDate(string s)
        {
            DateTime d;
            if (s.Trim().Length == 0) return new DateTime(1900, 1, 1);
            if (TryParseDate(s, out d)) return d;
            throw new TSqlException("Conversion failed when converting date and/or time from character string.");
        }

        public static bool IsNull(object v)
        {
            return v == null || v is DBNull;
        }

        static string Text(object v)
        {
            if (v is double) return ((double)v).ToString("0.############", Inv);
            return Convert.ToString(v, Inv);
        }

        /// <summary>按 T-SQL 的类型名转换一个值: 整数为 long, 小数为 double, 文字与日期为 string</summary>
        public static object ConvertTo(object v, string type, int length, int scale, int style)
        {
            if (IsNull(v) || type == null) return IsNull(v) ? null : v;
            switch (type)
            {
                case "bigint": case "int": case "bit":
                    long l;
                    if (v is double) l = (long)Math.Truncate((double)v);
                    else if (v is string && ((string)v).Trim().Length == 0) l = 0;
                    else if (v is string && !long.TryParse(((string)v).Trim(), NumberStyles.Integer, Inv, out l))
                        throw new TSqlException("Conversion failed when converting the varchar value '" + v + "' to data type " + type + ".");
                    else l = Convert.ToInt64(v, Inv);
                    return type == "bit" ? (l != 0 ? 1L : 0L) : l;
                // Decimal and money come back as a rounded double, whereas SQL Server keeps them
                // as exact decimal values.
                case "decimal": case "money":
                    double d;
                    if (v is string && !double.TryParse(((string)v).Trim(), NumberStyles.Float, Inv, out d))
                        throw new TSqlException("Error converting data type varchar to " + type + ".");
                    d = Convert.ToDouble(v, Inv);
                    if (type == "money") scale = 4;
                    return scale >= 0 ? Math.Round(d, scale, MidpointRounding.AwayFromZero) : d;
                case "datetime":
                    return ParseDate(Text(v)).ToString(DateFormat, Inv);
                default:
                    string s = Text(v);
                    DateTime date;
                    if (style == 112 && TryParseDate(s, out date)) s = date.ToString("yyyyMMdd", Inv);
                    else if (style == 121 && TryParseDate(s, out date)) s = date.ToString(DateFormat, Inv);
                    else if (style == 23 && TryParseDate(s, out date)) s = date.ToString("yyyy-MM-dd", Inv);
                    return length > 0 && s.Length > length ? s.Substring(0, length) : s;
            }
        }

        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(AddFunction));
            SqliteFunction.RegisterFunction(typeof(ConvertFunction));
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
            SqliteFunction.RegisterFunction(typeof(DateAddFunction));
            SqliteFunction.RegisterFunction(typeof(AccountBookFunction));
        }

        internal static object Out(object v)
        {
            return v ?? DBNull.Value;
        }
    }

    /// <summary>T-SQL 的函数: 出错时不把异常抛过 SQLite (那会留下它的锁, 进程无法退出), 而是记下交给 Engine, 语句执行完后抛出</summary>
    public abstract class TSqlFunction : SqliteFunction
    {
        public sealed override object Invoke(object[] a)
        {
            try
            {
                return Call(a);
            }
            catch (Exception e)
            {
                Engine.Fail(e);
                return DBNull.Value;
            }
        }

        protected abstract object Call(object[] a);
    }

    /// <summary>T-SQL 的 +: 有一边是文字时连接, 否则相加</summary>
    [SqliteFunction(Name = "tsql_add", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class AddFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            if (Values.IsNull(a[0]) || Values.IsNull(a[1])) return DBNull.Value;
            // A string with a number is concatenated here, so '1' + 2 gives '12'; SQL Server
            // instead converts the string to the number's type and adds, giving 3.
            if (a[0] is string || a[1] is string)
                return Convert.ToString(a[0], CultureInfo.InvariantCulture) + Convert.ToString(a[1], CultureInfo.InvariantCulture);
            if (a[0] is long && a[1] is long) return (long)a[0] + (long)a[1];
            return Convert.ToDouble(a[0]) + Convert.ToDouble(a[1]);
        }
    }

    /// <summary>CONVERT(type(len,scale), x, style) 与 CAST</summary>
    [SqliteFunction(Name = "tsql_convert", Arguments = 5, FuncType = FunctionType.Scalar)]
    public class ConvertFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            return Values.Out(Values.ConvertTo(a[4], (string)a[0], Convert.ToInt32(a[1]), Convert.ToInt32(a[2]), Convert.ToInt32(a[3])));
        }
    }

    [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            // Returns text, whereas SQL Server's GETDATE returns a datetime value.
            return DateTime.Now.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>DateDiff(Month, a, b)</summary>
    [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class DateDiffFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            if (Values.IsNull(a[1]) || Values.IsNull(a[2])) return DBNull.Value;
            DateTime x = Values.ParseDate(a[1].ToString()), y = Values.ParseDate(a[2].ToString());
            // The datepart argument a[0] is ignored and months are always counted, unlike SQL
            // Server's DATEDIFF, which uses the given part.
            return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
        }
    }

    /// <summary>DateAdd(Month, n, d)</summary>
    [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class DateAddFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            if (Values.IsNull(a[1]) || Values.IsNull(a[2])) return DBNull.Value;
            // a[0] is ignored, so every datepart adds months, unlike SQL Server's DATEADD.
            return Values.ParseDate(a[2].ToString()).AddMonths(Convert.ToInt32(a[1])).ToString(Values.DateFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Stand-in for the wider database's dbo.Wygl_Charge_GetAccountBook('yyyymmdd'): the accounting month yyyymm</summary>
    [SqliteFunction(Name = "tsql_accountbook", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class AccountBookFunction : TSqlFunction
    {
        protected override object Call(object[] a)
        {
            if (Values.IsNull(a[0])) return DBNull.Value;
            DateTime d = Values.ParseDate(a[0].ToString());
            return (long)(d.Year * 100 + d.Month);
        }
    }
}
