// Stand-in for SQL Server (part of the COSystemLib stand-in): parses each batch with ScriptDom and runs it
// on one in-memory SQLite database per process, with the BPM workflow database attached beside it.
// It runs DECLARE / SET / IF / ELSE / BEGIN..END / WHILE / EXEC(@sql) / CREATE PROCEDURE / RAISERROR itself
// and hands every other statement to SQLite, written by Writer with its variables bound.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace COSystemLib.TSql
{
    class Variable
    {
        public string Type;
        public int Length = -1, Scale = -1;
        public object Value;
    }

    class Scope
    {
        readonly Dictionary<string, Variable> vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        public Variable Get(string name)
        {
            Variable v;
            if (!vars.TryGetValue(name, out v)) throw new TSqlException("Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        public void Declare(string name, Variable v)
        {
            // A second DECLARE of a name silently replaces the variable here, whereas SQL Server
            // rejects a name declared twice in one batch or procedure.
            vars[name] = v;
        }

        public void Set(string name, object value)
        {
            Variable v = Get(name);
            v.Value = Values.ConvertTo(value, v.Type, v.Length, v.Scale, 0);
        }
    }

    public class Engine
    {
        /// <summary>BPM 工作流数据库的名称 (System_ParamValue 100801 / 2)</summary>
        public const string BpmDatabase = "BPMDB";

        static Engine current;
        static readonly object sync = new object();

        readonly SqliteConnection conn;
        readonly Dictionary<string, CreateProcedureStatement> procs = new Dictionary<string, CreateProcedureStatement>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> identities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public long RowCount, Identity;
        DataTable target;
        bool captured;
        SqliteTransaction tx;

        Engine()
        {
            Values.Register();
            conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
            Plain("ATTACH DATABASE ':memory:' AS " + BpmDatabase);
            using (Stream s = typeof(Engine).Assembly.GetManifestResourceStream("OtherProducts.sql"))
                RunScript(new StreamReader(s).ReadToEnd(), null);
        }

        /// <summary>运行一次调用: 成功 Code 100, 失败时 Code 为负, 错误在 Summary 与 Message</summary>
        public static Base.ReturnCode Run(Action<Engine> work, DataTable result)
        {
            lock (sync)
            {
                if (current == null) current = new Engine();
                Engine e = current;
                e.target = result;
                e.captured = false;
                failed = null;
                try
                {
                    work(e);
                    // A transaction still open at the end of a call is committed here, whereas SQL
                    // Server never commits a transaction that a batch leaves open.
                    if (e.tx != null) e.tx.Commit();
                    return new Base.ReturnCode { Code = 100, Summary = "", Message = "" };
                }
                catch (Exception ex)
                {
                    // Any error ends the whole call with Code -1 and rolls back the open
                    // transaction, whereas in SQL Server many errors end only the failing
                    // statement, the batch goes on, and the transaction stays open unless
                    // XACT_ABORT is on.
                    if (e.tx != null) e.tx.Rollback();
                    string msg = ex is TSqlException || ex is SqliteException ? ex.Message : ex.GetType().Name + ": " + ex.Message;
                    return new Base.ReturnCode { Code = -1, Summary = msg, Message = msg };
                }
                finally
                {
                    e.tx = null;
                    e.target = null;
                    // Temporary tables are dropped after every call, whereas in SQL Server a local
                    // temporary table created outside a procedure lasts until the connection
                    // closes.
                    foreach (object[] t in e.Select("SELECT name FROM sqlite_temp_master WHERE type='table'", new List<object>()).Rows)
                        e.NonQuery("DROP TABLE temp." + Writer.Q((string)t[0]), new List<object>());
                }
            }
        }

        // ---- batches and procedures ----

        public void RunScript(string sql, Base.ParameterList pl)
        {
            IList<ParseError> errors;
            TSqlScript script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out errors);
            if (errors.Count > 0) throw new TSqlException("Incorrect syntax near line " + errors[0].Line + ": " + errors[0].Message);
            foreach (TSqlBatch batch in script.Batches)
            {
                Scope scope = new Scope();
                if (pl != null)
                    foreach (Base.Parameter p in pl.Parameters)
                    {
                        // 指定了 SqlDbType 的参数按其类型转换, 如 SqlClient
                        scope.Declare(p.Name, new Variable { Type = p.DbType == null ? null : p.DbType.ToString().ToLowerInvariant() });
                        scope.Set(p.Name, Bindable(p.Value));
                    }
                ExecList(batch.Statements, scope);
            }
        }

        public void RunProc(string name, Base.ParameterList pl)
        {
            CreateProcedureStatement proc;
            if (!procs.TryGetValue(name, out proc)) throw new TSqlException("Could not find stored procedure '" + name + "'.");
            Dictionary<string, object> given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (pl != null)
                foreach (Base.Parameter p in pl.Parameters)
                {
                    if (!proc.Parameters.Any(d => d.VariableName.Value.Equals(p.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new TSqlException("Procedure or function " + name + " has too many arguments specified: " + p.Name);
                    if (p.Value != null) given[p.Name] = Bindable(p.Value);
                }
            Scope scope = new Scope();
            foreach (ProcedureParameter d in proc.Parameters)
            {
                string pname = d.VariableName.Value;
                Variable v = NewVariable(d.DataType);
                scope.Declare(pname, v);
                if (given.ContainsKey(pname)) scope.Set(pname, given[pname]);
                else if (d.Value != null) scope.Set(pname, Eval(d.Value, scope));
                else throw new TSqlException("Procedure '" + name + "' expects parameter '" + pname + "', which was not supplied.");
            }
            // OUTPUT parameters are never written back to the caller's list, unlike SQL Server,
            // which returns their final values.
            ExecList(proc.StatementList.Statements, scope);
        }

        void ExecList(IEnumerable<TSqlStatement> statements, Scope scope)
        {
            foreach (TSqlStatement st in statements) Exec(st, scope);
        }

        void Exec(TSqlStatement st, Scope scope)
        {
            Writer w = new Writer(this, scope);
            // There is no transaction count here: a nested BEGIN TRANSACTION is ignored and the
            // first COMMIT commits everything, where SQL Server commits only at the outermost
            // COMMIT. RAISERROR always throws, even at severity 10 or below, which SQL Server only
            // reports as a message. ROLLBACK, RETURN, BREAK, CONTINUE, TRY...CATCH and SET options
            // such as NOCOUNT fail as unsupported, though SQL Server runs them.
            if (st is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement d in ((DeclareVariableStatement)st).Declarations)
                {
                    scope.Declare(d.VariableName.Value, NewVariable(d.DataType));
                    if (d.Value != null) scope.Set(d.VariableName.Value, Eval(d.Value, scope));
                }
            }
            else if (st is SetVariableStatement)
            {
                SetVariableStatement s = (SetVariableStatement)st;
                if (s.AssignmentKind != AssignmentKind.Equals || s.Expression == null) throw Writer.Unsupported(st);
                scope.Set(s.Variable.Name, Eval(s.Expression, scope));
            }
            else if (st is IfStatement)
            {
                IfStatement i = (IfStatement)st;
                if (Test(i.Predicate, scope)) Exec(i.ThenStatement, scope);
                else if (i.ElseStatement != null) Exec(i.ElseStatement, scope);
            }
            else if (st is WhileStatement)
            {
                WhileStatement wh = (WhileStatement)st;
                while (Test(wh.Predicate, scope)) Exec(wh.Statement, scope);
            }
            else if (st is BeginEndBlockStatement) ExecList(((BeginEndBlockStatement)st).StatementList.Statements, scope);
            else if (st is BeginTransactionStatement) { if (tx == null) tx = conn.BeginTransaction(); }
            else if (st is CommitTransactionStatement) { if (tx != null) tx.Commit(); tx = null; }
            else if (st is RaiseErrorStatement) throw new TSqlException(Convert.ToString(Eval(((RaiseErrorStatement)st).FirstParameter, scope)));
            else if (st is CreateProcedureStatement)
            {
                CreateProcedureStatement p = (CreateProcedureStatement)st;
                // Creating a procedure whose name already exists replaces it silently, whereas SQL
                // Server fails because the object already exists.
                procs[p.ProcedureReference.Name.BaseIdentifier.Value] = p;
            }
            else if (st is ExecuteStatement)
            {
                ExecutableStringList list = ((ExecuteStatement)st).ExecuteSpecification.ExecutableEntity as ExecutableStringList;
                if (list == null) throw Writer.Unsupported(st);
                RunScript(string.Concat(list.Strings.Select(s => Convert.ToString(Eval(s, scope)))), null);
            }
            else if (st is SelectStatement) Select((SelectStatement)st, w, scope);
            else if (st is InsertStatement) Insert(((InsertStatement)st).InsertSpecification, w);
            else if (st is UpdateStatement) Update(((UpdateStatement)st).UpdateSpecification, w);
            else if (st is DeleteStatement)
            {
                DeleteSpecification d = ((DeleteStatement)st).DeleteSpecification;
                if (d.FromClause != null || d.TopRowFilter != null) throw Writer.Unsupported(st);
                RowCount = NonQuery("DELETE FROM " + w.TableRef(d.Target) + (d.WhereClause != null ? " WHERE " + w.Bool(d.WhereClause.SearchCondition) : ""), w.Args);
            }
            else if (st is CreateTableStatement) CreateTable((CreateTableStatement)st, w);
            else if (st is DropTableStatement)
                foreach (SchemaObjectName n in ((DropTableStatement)st).Objects) NonQuery("DROP TABLE " + Writer.Table(n), w.Args);
            else throw Writer.Unsupported(st);
        }

        void Select(SelectStatement s, Writer w, Scope scope)
        {
            QuerySpecification spec = s.QueryExpression as QuerySpecification;
            if (spec != null && spec.SelectElements.Any(e => e is SelectSetVariable))
            {
                // SELECT @a=..., @b=...: the last row wins, no row leaves them as they were
                List<string> vars = new List<string>();
                Result r = Select(w.Spec(spec, vars), w.Args);
                foreach (object[] row in r.Rows)
                    for (int i = 0; i < vars.Count; i++) scope.Set(vars[i], row[i]);
                RowCount = r.Rows.Count;
                return;
            }
            if (s.Into != null)
            {
                string name = s.Into.BaseIdentifier.Value;
                NonQuery("CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE " + Writer.Table(s.Into) + " AS " + w.Query(s.QueryExpression), w.Args);
                RowCount = (long)Select("SELECT count(*) FROM " + Writer.Table(s.Into), new List<object>()).Rows[0][0];
                return;
            }
            Result res = Select(w.Query(s.QueryExpression), w.Args);
            RowCount = res.Rows.Count;
            if (target != null && !captured)
            {
                captured = true;
                res.Fill(target);
            }
        }

        void Insert(InsertSpecification ins, Writer w)
        {
            NamedTableReference t = ins.Target as NamedTableReference;
            if (t == null) throw Writer.Unsupported(ins);
            string table = t.SchemaObject.BaseIdentifier.Value;
            List<string> cols = ins.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList();
            if (cols.Count == 0)
            {
                // no column list: every column but the identity column
                string prefix = t.SchemaObject.DatabaseIdentifier != null ? Writer.Q(t.SchemaObject.DatabaseIdentifier.Value) + "." : "";
                string id;
                identities.TryGetValue(table, out id);
                foreach (object[] c in Select("PRAGMA " + prefix + "table_info(" + Writer.Q(table) + ")", new List<object>()).Rows)
                    if (!((string)c[1]).Equals(id, StringComparison.OrdinalIgnoreCase)) cols.Add((string)c[1]);
            }
            string sql = "INSERT INTO " + Writer.Table(t.SchemaObject) + " (" + string.Join(", ", cols.Select(Writer.Q)) + ") ";
            if (ins.InsertSource is ValuesInsertSource)
                sql += "VALUES " + string.Join(", ", ((ValuesInsertSource)ins.InsertSource).RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(w.Expr)) + ")"));
            else if (ins.InsertSource is SelectInsertSource)
                sql += w.Query(((SelectInsertSource)ins.InsertSource).Select);
            else throw Writer.Unsupported(ins);
            RowCount = NonQuery(sql, w.Args);
            if (RowCount > 0 && identities.ContainsKey(table))
                Identity = (long)Select("SELECT last_insert_rowid()", new List<object>()).Rows[0][0];
        }

        void Update(UpdateSpecification u, Writer w)
        {
            NamedTableReference t = u.Target as NamedTableReference;
            if (t == null || u.TopRowFilter != null) throw Writer.Unsupported(u);
            List<string> cols = new List<string>(), exprs = new List<string>();
            foreach (SetClause c in u.SetClauses)
            {
                AssignmentSetClause a = c as AssignmentSetClause;
                if (a == null || a.Variable != null || a.AssignmentKind != AssignmentKind.Equals) throw Writer.Unsupported(c);
                cols.Add(Writer.Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value));
                exprs.Add(w.Expr(a.NewValue));
            }
            string where = u.WhereClause != null ? " WHERE " + w.Bool(u.WhereClause.SearchCondition) : "";
            if (u.FromClause == null)
            {
                RowCount = NonQuery("UPDATE " + Writer.Table(t.SchemaObject) + " SET " + string.Join(", ", cols.Select((c, i) => c + " = " + exprs[i])) + where, w.Args);
                return;
            }
            // UPDATE T SET ... FROM T A LEFT JOIN B ON ...: run the SELECT, then update each row by its key
            // the target is the FROM table with that alias, else the first with that name
            string name = t.SchemaObject.BaseIdentifier.Value;
            NamedTableReference[] named = Named(u.FromClause.TableReferences).ToArray();
            NamedTableReference match = named.FirstOrDefault(n => n.Alias != null && name.Equals(n.Alias.Value, StringComparison.OrdinalIgnoreCase))
                ?? named.FirstOrDefault(n => name.Equals(n.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase));
            if (match == null) throw Writer.Unsupported(u);
            // A target row joined to several FROM rows is updated once per match, so the last
            // match wins, whereas SQL Server updates each target row only once.
            Result r = Select("SELECT " + Writer.Q(match.Alias != null ? match.Alias.Value : name) + ".rowid, " + string.Join(", ", exprs) + " FROM "
                + string.Join(", ", u.FromClause.TableReferences.Select(w.TableRef)) + where, w.Args);
            string update = "UPDATE " + Writer.Table(match.SchemaObject) + " SET " + string.Join(", ", cols.Select((c, i) => c + " = @p" + (i + 1))) + " WHERE rowid = @p0";
            foreach (object[] row in r.Rows) NonQuery(update, row.ToList());
            RowCount = r.Rows.Count;
        }

        static IEnumerable<NamedTableReference> Named(IEnumerable<TableReference> refs)
        {
            foreach (TableReference t in refs)
            {
                if (t is NamedTableReference) yield return (NamedTableReference)t;
                else if (t is JoinTableReference)
                    foreach (NamedTableReference n in Named(new[] { ((JoinTableReference)t).FirstTableReference, ((JoinTableReference)t).SecondTableReference }))
                        yield return n;
            }
        }

        void CreateTable(CreateTableStatement c, Writer w)
        {
            string table = c.SchemaObjectName.BaseIdentifier.Value;
            List<string> cols = new List<string>();
            foreach (ColumnDefinition d in c.Definition.ColumnDefinitions)
            {
                int length, scale;
                string type = TypeName(d.DataType, out length, out scale);
                string col = Writer.Q(d.ColumnIdentifier.Value) + " ";
                if (d.IdentityOptions != null)
                {
                    identities[table] = d.ColumnIdentifier.Value;
                    col += "INTEGER PRIMARY KEY AUTOINCREMENT";
                }
                else
                {
                    // Column lengths are dropped and character columns become TEXT, so a string
                    // longer than the declared size is stored whole where SQL Server fails with a
                    // truncation error. Decimal and money columns become floating-point DOUBLE,
                    // not exact decimals.
                    col += type.Contains("char") || type.Contains("text") || type.Contains("date") ? "TEXT"
                        : type.Contains("int") || type == "bit" ? "INTEGER" : "DOUBLE";
                    foreach (ConstraintDefinition k in d.Constraints)
                    {
                        // Only NOT NULL and a column's own PRIMARY KEY are kept; UNIQUE, CHECK,
                        // FOREIGN KEY and table-level constraints are not enforced as they are in
                        // SQL Server.
                        if (k is NullableConstraintDefinition && !((NullableConstraintDefinition)k).Nullable) col += " NOT NULL";
                        else if (k is UniqueConstraintDefinition && ((UniqueConstraintDefinition)k).IsPrimaryKey) col += " PRIMARY KEY";
                    }
                }
                if (d.DefaultConstraint != null) col += " DEFAULT (" + w.Expr(d.DefaultConstraint.Expression) + ")";
                cols.Add(col);
            }
            NonQuery("CREATE " + (table.StartsWith("#") ? "TEMP " : "") + "TABLE " + Writer.Table(c.SchemaObjectName) + " (" + string.Join(", ", cols) + ")", w.Args);
        }

        public static string TypeName(DataTypeReference t, out int length, out int scale)
        {
            SqlDataTypeReference s = t as SqlDataTypeReference;
            if (s == null) throw Writer.Unsupported(t);
            length = s.Parameters.Count > 0 && s.Parameters[0] is IntegerLiteral ? int.Parse(s.Parameters[0].Value) : -1;
            scale = s.Parameters.Count > 1 ? int.Parse(s.Parameters[1].Value) : -1;
            string name = s.SqlDataTypeOption.ToString().ToLowerInvariant();
            if (scale < 0 && name == "decimal") scale = 0;
            return name;
        }

        static Variable NewVariable(DataTypeReference t)
        {
            Variable v = new Variable();
            v.Type = TypeName(t, out v.Length, out v.Scale);
            return v;
        }

        // ---- values ----

        internal object Eval(ScalarExpression e, Scope scope)
        {
            Writer w = new Writer(this, scope);
            return Select("SELECT " + w.Expr(e), w.Args).Rows[0][0];
        }

        bool Test(BooleanExpression b, Scope scope)
        {
            Writer w = new Writer(this, scope);
            return (long)Select("SELECT CASE WHEN " + w.Bool(b) + " THEN 1 ELSE 0 END", w.Args).Rows[0][0] == 1;
        }

        static object Bindable(object v)
        {
            if (v is decimal || v is float) return Convert.ToDouble(v);
            if (v is int || v is short || v is bool) return Convert.ToInt64(v);
            if (v is DateTime) return ((DateTime)v).ToString(Values.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
            return Values.IsNull(v) ? null : v;
        }

        SqliteCommand Command(string sql, List<object> args)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (tx != null) cmd.Transaction = tx;
            for (int i = 0; i < args.Count; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, Bindable(args[i]) ?? DBNull.Value));
            return cmd;
        }

        /// <summary>执行一条修改语句; 出错时撤销它已做的修改, 如 SQL Server</summary>
        long NonQuery(string sql, List<object> args)
        {
            Plain("SAVEPOINT st");
            try
            {
                long n;
                using (SqliteCommand cmd = Command(sql, args)) n = cmd.ExecuteNonQuery();
                ThrowFailed();
                Plain("RELEASE st");
                return n;
            }
            catch
            {
                Plain("ROLLBACK TO st");
                Plain("RELEASE st");
                throw;
            }
        }

        void Plain(string sql)
        {
            using (SqliteCommand cmd = Command(sql, new List<object>())) cmd.ExecuteNonQuery();
        }

        /// <summary>语句中的函数出错时记下的错误, 语句执行完后抛出</summary>
        static Exception failed;

        internal static void Fail(Exception e)
        {
            if (failed == null) failed = e;
        }

        static void ThrowFailed()
        {
            Exception e = failed;
            failed = null;
            if (e != null) throw e;
        }

        class Result
        {
            public readonly List<string> Names = new List<string>();
            public readonly List<object[]> Rows = new List<object[]>();

            /// <summary>填入 DataTable: 无名列为 Column1.., 重名列加序号</summary>
            public void Fill(DataTable dt)
            {
                int unnamed = 0;
                for (int i = 0; i < Names.Count; i++)
                {
                    string name = Names[i].Length == 0 ? "Column" + (++unnamed) : Names[i];
                    for (int k = 1; dt.Columns.Contains(name); k++) name = Names[i] + k;
                    Type[] types = Rows.Select(r => r[i]).Where(v => v != null).Select(v => v.GetType()).Distinct().ToArray();
                    Type type = types.Length == 1 ? types[0] : types.All(x => x == typeof(long) || x == typeof(double)) && types.Length > 0 ? typeof(double) : typeof(object);
                    dt.Columns.Add(name, type);
                }
                foreach (object[] r in Rows) dt.Rows.Add(r.Select(v => v ?? DBNull.Value).ToArray());
            }
        }

        Result Select(string sql, List<object> args)
        {
            Result res = new Result();
            using (SqliteCommand cmd = Command(sql, args))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                for (int i = 0; i < r.FieldCount; i++) res.Names.Add(r.GetName(i));
                while (r.Read())
                {
                    object[] row = new object[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    res.Rows.Add(row);
                }
            }
            ThrowFailed();
            return res;
        }
    }
}
