// Part of the SQL Server stand-in of COSystemLib: writes a parsed T-SQL query or expression as
// SQLite SQL, binding variables, @@ROWCOUNT, @@IDENTITY and SCOPE_IDENTITY() as parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace COSystemLib.TSql
{
    class Writer
    {
        readonly Engine engine;
        readonly Scope scope;
        public readonly List<object> Args = new List<object>();

        public Writer(Engine engine, Scope scope)
        {
            this.engine = engine;
            this.scope = scope;
        }

        public string Param(object value)
        {
            Args.Add(value);
            return "@p" + (Args.Count - 1);
        }

        public static string Q(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string Table(SchemaObjectName name)
        {
            return (name.DatabaseIdentifier != null ? Q(name.DatabaseIdentifier.Value) + "." : "") + Q(name.BaseIdentifier.Value);
        }

        internal static Exception Unsupported(TSqlFragment f)
        {
            return new TSqlException("The SQL Server stand-in does not run " + f.GetType().Name + " (line " + f.StartLine + ")");
        }

        // ---- queries ----

        public string Query(QueryExpression q)
        {
            string sql;
            QuerySpecification spec = q as QuerySpecification;
            if (spec != null) sql = Spec(spec, null);
            else if (q is BinaryQueryExpression && ((BinaryQueryExpression)q).BinaryQueryExpressionType == BinaryQueryExpressionType.Union)
            {
                BinaryQueryExpression b = (BinaryQueryExpression)q;
                sql = Member(b.FirstQueryExpression) + (b.All ? " UNION ALL " : " UNION ") + Member(b.SecondQueryExpression);
            }
            else throw Unsupported(q);
            if (spec == null) sql += OrderBy(q.OrderByClause);
            return sql;
        }

        string Member(QueryExpression q)
        {
            QuerySpecification s = q as QuerySpecification;
            bool wrap = s != null && (s.TopRowFilter != null || s.OrderByClause != null);
            return wrap ? "SELECT * FROM (" + Query(q) + ")" : Query(q);
        }

        /// <summary>SELECT; variables lists the targets of SELECT @a=... (written as plain columns)</summary>
        public string Spec(QuerySpecification s, List<string> variables)
        {
            List<string> items = new List<string>();
            foreach (SelectElement e in s.SelectElements)
            {
                if (e is SelectStarExpression)
                {
                    MultiPartIdentifier qual = ((SelectStarExpression)e).Qualifier;
                    items.Add(qual == null ? "*" : string.Join(".", qual.Identifiers.Select(i => Q(i.Value))) + ".*");
                }
                else if (e is SelectScalarExpression)
                {
                    SelectScalarExpression se = (SelectScalarExpression)e;
                    string alias = se.ColumnName != null ? se.ColumnName.Value
                        : se.Expression is ColumnReferenceExpression ? null : "";
                    items.Add(Expr(se.Expression) + (alias != null ? " AS " + Q(alias) : ""));
                }
                else if (e is SelectSetVariable && variables != null)
                {
                    SelectSetVariable sv = (SelectSetVariable)e;
                    if (sv.AssignmentKind != AssignmentKind.Equals) throw Unsupported(e);
                    variables.Add(sv.Variable.Name);
                    items.Add(Expr(sv.Expression) + " AS " + Q("c" + items.Count));
                }
                else throw Unsupported(e);
            }
            string sql = "SELECT " + (s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", items);
            if (s.FromClause != null) sql += " FROM " + string.Join(", ", s.FromClause.TableReferences.Select(TableRef));
            if (s.WhereClause != null) sql += " WHERE " + Bool(s.WhereClause.SearchCondition);
            if (s.GroupByClause != null)
                sql += " GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g =>
                    g is ExpressionGroupingSpecification ? Expr(((ExpressionGroupingSpecification)g).Expression) : throw Unsupported(g)));
            // HAVING clauses throw here, while SQL Server runs them.
            if (s.HavingClause != null) throw Unsupported(s.HavingClause);
            sql += OrderBy(s.OrderByClause);
            if (s.TopRowFilter != null)
            {
                // TOP with PERCENT or WITH TIES throws here, although SQL Server accepts both.
                if (s.TopRowFilter.Percent || s.TopRowFilter.WithTies) throw Unsupported(s.TopRowFilter);
                sql += " LIMIT " + Expr(s.TopRowFilter.Expression);
            }
            return sql;
        }

        string OrderBy(OrderByClause o)
        {
            if (o == null) return "";
            return " ORDER BY " + string.Join(", ", o.OrderByElements.Select(e =>
                Expr(e.Expression) + (e.SortOrder == SortOrder.Descending ? " DESC" : "")));
        }

        public string TableRef(TableReference t)
        {
            if (t is NamedTableReference)
            {
                NamedTableReference n = (NamedTableReference)t;
                return Table(n.SchemaObject) + (n.Alias != null ? " AS " + Q(n.Alias.Value) : "");
            }
            if (t is QualifiedJoin)
            {
                QualifiedJoin j = (QualifiedJoin)t;
                // Only INNER and LEFT OUTER joins are written, and RIGHT and FULL OUTER joins
                // throw, unlike SQL Server, which runs them.
                if (j.QualifiedJoinType != QualifiedJoinType.Inner && j.QualifiedJoinType != QualifiedJoinType.LeftOuter) throw Unsupported(t);
                string type = j.QualifiedJoinType == QualifiedJoinType.Inner ? "INNER" : "LEFT";
                return TableRef(j.FirstTableReference) + " " + type + " JOIN " + TableRef(j.SecondTableReference) + " ON " + Bool(j.SearchCondition);
            }
            if (t is QueryDerivedTable)
            {
                QueryDerivedTable d = (QueryDerivedTable)t;
                return "(" + Query(d.QueryExpression) + ") AS " + Q(d.Alias.Value);
            }
            if (t is SchemaObjectFunctionTableReference)
            {
                // dbo.f_splitstr(@s, '|'): the non-empty parts, column F1
                SchemaObjectFunctionTableReference f = (SchemaObjectFunctionTableReference)t;
                if (!f.SchemaObject.BaseIdentifier.Value.Equals("f_splitstr", StringComparison.OrdinalIgnoreCase) || f.Parameters.Count != 2)
                    throw Unsupported(t);
                object text = engine.Eval(f.Parameters[0], scope), sep = engine.Eval(f.Parameters[1], scope);
                string[] parts = Values.IsNull(text) ? new string[0]
                    : text.ToString().Split(new[] { sep.ToString() }, StringSplitOptions.RemoveEmptyEntries);
                string rows = parts.Length == 0 ? "SELECT NULL AS F1 WHERE 0"
                    : string.Join(" UNION ALL ", parts.Select(p => "SELECT " + Param(p) + " AS F1"));
                return "(" + rows + ") AS " + Q(f.Alias != null ? f.Alias.Value : "f_splitstr");
            }
            throw Unsupported(t);
        }

        // ---- expressions ----

        public string Expr(ScalarExpression e)
        {
            if (e is IntegerLiteral || e is NumericLiteral) return ((Literal)e).Value;
            if (e is StringLiteral) return "'" + ((StringLiteral)e).Value.Replace("'", "''") + "'";
            if (e is NullLiteral) return "NULL";
            if (e is VariableReference) return Param(scope.Get(((VariableReference)e).Name).Value);
            if (e is GlobalVariableExpression)
            {
                string name = ((GlobalVariableExpression)e).Name.ToUpperInvariant();
                // Only @@ROWCOUNT and @@IDENTITY are read, and any other @@ global throws here,
                // unlike SQL Server, which has many more.
                if (name == "@@ROWCOUNT") return Param(engine.RowCount);
                if (name == "@@IDENTITY") return Param(engine.Identity);
                throw Unsupported(e);
            }
            if (e is ColumnReferenceExpression)
            {
                ColumnReferenceExpression c = (ColumnReferenceExpression)e;
                if (c.ColumnType == ColumnType.Wildcard) return "*";
                if (c.ColumnType != ColumnType.Regular) throw Unsupported(e);
                return string.Join(".", c.MultiPartIdentifier.Identifiers.Select(i => Q(i.Value)));
            }
            if (e is ParenthesisExpression) return "(" + Expr(((ParenthesisExpression)e).Expression) + ")";
            if (e is UnaryExpression)
            {
                UnaryExpression u = (UnaryExpression)e;
                // Only unary minus is written; unary plus and bitwise NOT, which SQL Server
                // accepts, throw here.
                if (u.UnaryExpressionType != UnaryExpressionType.Negative) throw Unsupported(e);
                return "-" + Expr(u.Expression);
            }
            if (e is BinaryExpression)
            {
                BinaryExpression b = (BinaryExpression)e;
                string l = Expr(b.FirstExpression), r = Expr(b.SecondExpression);
                switch (b.BinaryExpressionType)
                {
                    case BinaryExpressionType.Add: return "tsql_add(" + l + ", " + r + ")";
                    case BinaryExpressionType.Subtract: return "(" + l + " - " + r + ")";
                    case BinaryExpressionType.Multiply: return "(" + l + " * " + r + ")";
                    case BinaryExpressionType.Divide: return "(" + l + " / " + r + ")";
                }
                // Modulo and the bitwise operators throw here, though SQL Server supports them.
                throw Unsupported(e);
            }
            if (e is FunctionCall) return Function((FunctionCall)e);
            if (e is ConvertCall)
            {
                ConvertCall c = (ConvertCall)e;
                return Convert(c.DataType, c.Parameter, c.Style);
            }
            if (e is CastCall) return Convert(((CastCall)e).DataType, ((CastCall)e).Parameter, null);
            if (e is SearchedCaseExpression)
            {
                SearchedCaseExpression c = (SearchedCaseExpression)e;
                return "CASE" + string.Concat(c.WhenClauses.Select(w => " WHEN " + Bool(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                    + (c.ElseExpression != null ? " ELSE " + Expr(c.ElseExpression) : "") + " END";
            }
            if (e is SimpleCaseExpression)
            {
                SimpleCaseExpression c = (SimpleCaseExpression)e;
                return "CASE " + Expr(c.InputExpression) + string.Concat(c.WhenClauses.Select(w => " WHEN " + Expr(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                    + (c.ElseExpression != null ? " ELSE " + Expr(c.ElseExpression) : "") + " END";
            }
            if (e is ScalarSubquery) return "(" + Query(((ScalarSubquery)e).QueryExpression) + ")";
            throw Unsupported(e);
        }

        string Convert(DataTypeReference type, ScalarExpression value, ScalarExpression style)
        {
            int length, scale;
            string name = Engine.TypeName(type, out length, out scale);
            if (length < 0 && name.Contains("char")) length = 30;
            return "tsql_convert('" + name + "', " + length + ", " + scale + ", " + (style != null ? Expr(style) : "0") + ", " + Expr(value) + ")";
        }

        string Function(FunctionCall f)
        {
            string name = f.FunctionName.Value.ToLowerInvariant();
            IList<ScalarExpression> p = f.Parameters;
            // Windowed calls with OVER throw here; SQL Server runs them.
            if (f.OverClause != null) throw Unsupported(f);
            string args = name == "datediff" || name == "dateadd" ? null : string.Join(", ", p.Select(Expr));
            switch (name)
            {
                case "isnull": return "ifnull(" + args + ")";
                case "getdate": return "tsql_getdate()";
                // SCOPE_IDENTITY() gets the same engine.Identity value as @@IDENTITY, while in SQL
                // Server SCOPE_IDENTITY is limited to the current scope, so the two can differ
                // there.
                case "scope_identity": return Param(engine.Identity);
                case "round": return "round(" + args + ")";
                case "wygl_charge_getaccountbook": return "tsql_accountbook(" + args + ")";
                case "datediff":
                case "dateadd":
                    string part = p[0] is IdentifierLiteral ? ((IdentifierLiteral)p[0]).Value
                        : p[0] is ColumnReferenceExpression ? ((ColumnReferenceExpression)p[0]).MultiPartIdentifier.Identifiers[0].Value : "";
                    // Only the month date part is accepted, whereas SQL Server's DATEDIFF and
                    // DATEADD also take parts such as day or year.
                    if (!part.Equals("month", StringComparison.OrdinalIgnoreCase)) throw Unsupported(f);
                    return "tsql_" + name + "('month', " + Expr(p[1]) + ", " + Expr(p[2]) + ")";
                case "count": case "sum": case "max":
                    return name + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + args + ")";
            }
            // Built-in functions not named in the switch, such as MIN or AVG, throw here even
            // though SQL Server has them.
            throw Unsupported(f);
        }

        // ---- conditions ----

        public string Bool(BooleanExpression b)
        {
            if (b is BooleanComparisonExpression)
            {
                BooleanComparisonExpression c = (BooleanComparisonExpression)b;
                string op;
                switch (c.ComparisonType)
                {
                    case BooleanComparisonType.Equals: op = "="; break;
                    case BooleanComparisonType.NotEqualToBrackets: case BooleanComparisonType.NotEqualToExclamation: op = "<>"; break;
                    case BooleanComparisonType.GreaterThan: op = ">"; break;
                    case BooleanComparisonType.LessThan: op = "<"; break;
                    case BooleanComparisonType.GreaterThanOrEqualTo: op = ">="; break;
                    case BooleanComparisonType.LessThanOrEqualTo: op = "<="; break;
                    default: throw Unsupported(b);
                }
                return Expr(c.FirstExpression) + " " + op + " " + Expr(c.SecondExpression);
            }
            if (b is BooleanBinaryExpression)
            {
                BooleanBinaryExpression x = (BooleanBinaryExpression)b;
                return Bool(x.FirstExpression) + (x.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(x.SecondExpression);
            }
            if (b is BooleanNotExpression) return "NOT " + Bool(((BooleanNotExpression)b).Expression);
            if (b is BooleanParenthesisExpression) return "(" + Bool(((BooleanParenthesisExpression)b).Expression) + ")";
            if (b is BooleanIsNullExpression)
            {
                BooleanIsNullExpression n = (BooleanIsNullExpression)b;
                return Expr(n.Expression) + (n.IsNot ? " IS NOT NULL" : " IS NULL");
            }
            if (b is InPredicate)
            {
                InPredicate i = (InPredicate)b;
                string list = i.Subquery != null ? Query(i.Subquery.QueryExpression) : string.Join(", ", i.Values.Select(Expr));
                return Expr(i.Expression) + (i.NotDefined ? " NOT IN (" : " IN (") + list + ")";
            }
            if (b is ExistsPredicate) return "EXISTS (" + Query(((ExistsPredicate)b).Subquery.QueryExpression) + ")";
            // NOT LIKE and LIKE with ESCAPE fall through to the throw, while SQL Server supports
            // both.
            if (b is LikePredicate && ((LikePredicate)b).EscapeExpression == null && !((LikePredicate)b).NotDefined)
                return Expr(((LikePredicate)b).FirstExpression) + " LIKE " + Expr(((LikePredicate)b).SecondExpression);
            throw Unsupported(b);
        }
    }
}
