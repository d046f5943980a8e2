// Stand-in for COSystemLib.DataSource of the maker's framework: runs the project's T-SQL on the
// SQL Server stand-in (TSql/Engine.cs) and answers with a ReturnCode.
using System.Data;
using COSystemLib.Base;
using COSystemLib.TSql;

namespace COSystemLib
{
    public static class DataSource
    {
        public static ReturnCode Query(string sql)
        {
            return Query(sql, null, null);
        }

        /// <summary>执行语句, 把第一个结果集填入 dt</summary>
        public static ReturnCode Query(string sql, ParameterList pl, DataTable dt)
        {
            return Engine.Run(e => e.RunScript(sql, pl), dt);
        }

        public static ReturnCode Execute(string sql)
        {
            return Query(sql, null, null);
        }

        public static ReturnCode Execute(string sql, ParameterList pl)
        {
            return Query(sql, pl, null);
        }

        public static ReturnCode RunProc(string name, ParameterList pl)
        {
            return RunProc(name, pl, null);
        }

        /// <summary>执行存储过程, 把第一个结果集填入 dt</summary>
        public static ReturnCode RunProc(string name, ParameterList pl, DataTable dt)
        {
            return Engine.Run(e => e.RunProc(name, pl), dt);
        }
    }
}
