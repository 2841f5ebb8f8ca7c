// SQL Server stand-in (stubs/): turns one parsed T-SQL statement into SQLite SQL. Not SQL Server: it renders
// the ScriptDom tree back to the original text and splices in a rewrite only where SQLite differs, and it
// works out T-SQL result types from the declared column types it knows.
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>The tables (and their aliases) a query can see, with the T-SQL types of their columns.</summary>
sealed class Scope
{
    public Scope Parent;
    public readonly List<(string Name, List<Column> Cols)> Sources = new();

    public Column Find(MultiPartIdentifier id)
    {
        var ids = id.Identifiers;
        string col = ids[^1].Value;
        for (var s = this; s != null; s = s.Parent)
            foreach (var (name, cols) in s.Sources)
            {
                if (ids.Count >= 2 && !name.Equals(ids[^2].Value, StringComparison.OrdinalIgnoreCase)) continue;
                var c = cols.FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                // An unqualified name resolves to the first source, innermost scope outward, that
                // has the column, and an unknown column gives null. SQL Server instead raises an
                // ambiguous-column error when two sources in the query share the name, and an
                // invalid-column error when none has it.
                if (c != null || ids.Count >= 2) return c;
            }
        return null;
    }
}

sealed class Rewriter
{
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "abort", "action", "add", "after", "all", "alter", "analyze", "and", "as", "asc", "attach", "autoincrement",
        "before", "begin", "between", "by", "cascade", "case", "cast", "check", "collate", "column", "commit",
        "conflict", "constraint", "create", "cross", "current_date", "current_time", "current_timestamp", "database",
        "default", "deferrable", "deferred", "delete", "desc", "detach", "distinct", "drop", "each", "else", "end",
        "escape", "except", "exclusive", "exists", "explain", "fail", "for", "foreign", "from", "full", "glob",
        "group", "having", "if", "ignore", "immediate", "in", "index", "indexed", "initially", "inner", "insert",
        "instead", "intersect", "into", "is", "isnull", "join", "key", "left", "like", "limit", "match", "natural",
        "no", "not", "notnull", "null", "of", "offset", "on", "or", "order", "outer", "plan", "pragma", "primary",
        "query", "raise", "recursive", "references", "regexp", "reindex", "release", "rename", "replace",
        "restrict", "right", "rollback", "row", "savepoint", "select", "set", "table", "temp", "temporary", "then",
        "to", "transaction", "trigger", "union", "unique", "update", "using", "vacuum", "values", "view", "virtual",
        "when", "where", "with", "without", "window", "over", "partition", "range", "rows", "filter", "returning"
    };
    static readonly Dictionary<Type, PropertyInfo[]> ChildProps = new();
    static int inlineSeq;
    internal const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    readonly string src;
    readonly Catalog cat;
    readonly Func<string, Column> varType;
    readonly Dictionary<string, string> inline;
    readonly Stack<Scope> scopes = new();
    readonly Dictionary<QuerySpecification, Scope> scopeOf = new(ReferenceEqualityComparer.Instance);

    public Rewriter(string src, Catalog cat, Func<string, Column> varType, Dictionary<string, string> inline = null)
    {
        this.src = src; this.cat = cat; this.varType = varType; this.inline = inline;
    }

    Scope Current => scopes.Count > 0 ? scopes.Peek() : null;

    // ---------------------------------------------------------------- rendering

    public string R(TSqlFragment f)
    {
        switch (f)
        {
            case null: return "";
            case Identifier id: return Id(id);
            case SchemaObjectName n: return Id(n.BaseIdentifier);
            case NamedTableReference t:
                return Id(t.SchemaObject.BaseIdentifier) + (t.Alias != null ? " AS " + Id(t.Alias) : "");
            case StringLiteral s: return Quote(s.Value);
            case MoneyLiteral m: return m.Value.TrimStart('$');
            case VariableReference v:
                return inline != null && inline.TryGetValue(v.Name, out var sub) ? sub : "@" + v.Name.TrimStart('@').ToLowerInvariant();
            case GlobalVariableExpression g:
                // Only these two global variables are mapped, and every other one throws.
                // @@rowcount becomes SQLite changes(), which counts only rows changed by INSERT,
                // UPDATE or DELETE, whereas SQL Server's @@ROWCOUNT also reports the rows a SELECT
                // returned.
                return g.Name.ToLowerInvariant() switch
                {
                    "@@identity" => "last_insert_rowid()",
                    "@@rowcount" => "changes()",
                    _ => throw new SqlError($"{g.Name} is not supported by the stand-in.")
                };
            case QuerySpecification q: return Query(q, false);
            case QueryParenthesisExpression p: return R(p.QueryExpression);
            case BinaryQueryExpression b:
                {
                    string op = b.BinaryQueryExpressionType.ToString().ToUpperInvariant() + (b.All ? " ALL" : "");
                    return Member(b.FirstQueryExpression) + " " + op + " " + Member(b.SecondQueryExpression)
                           + (b.OrderByClause != null ? " " + R(b.OrderByClause) : "");
                }
            case SelectScalarExpression e:
                {
                    string alias = e.ColumnName == null ? "" : " AS " + (e.ColumnName.Identifier != null ? Id(e.ColumnName.Identifier) : "\"" + e.ColumnName.Value + "\"");
                    return R(e.Expression) + alias;
                }
            case SelectSetVariable:
                throw new SqlError("SELECT @variable = ... is not supported by the stand-in.");
            case FunctionCall fc: return Call(fc);
            case LeftFunctionCall l: return $"substr({R(l.Parameters[0])}, 1, {R(l.Parameters[1])})";
            case RightFunctionCall r: return $"substr({R(r.Parameters[0])}, -({R(r.Parameters[1])}))";
            case ConvertCall c: return Convert(c.DataType, c.Parameter, c.Style);
            case CastCall c: return Convert(c.DataType, c.Parameter, null);
            case TryConvertCall c: return Convert(c.DataType, c.Parameter, c.Style);
            case TryCastCall c: return Convert(c.DataType, c.Parameter, null);
            case ParameterlessCall p when p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return Now;
            case BinaryExpression b: return Binary(b);
            case BooleanComparisonExpression b:
                {   // T-SQL converts the string side to the other side's datetime or number
                    char kl = Kind(TypeOf(b.FirstExpression)), kr = Kind(TypeOf(b.SecondExpression));
                    string Side(TSqlFragment e, char k, ScalarExpression other, char ko) =>
                        ko == 'D' && k != 'D' ? Dt(e) : ko == 'N' && k == 'S' && other is not ColumnReferenceExpression ? "CAST(" + R(e) + " AS NUMERIC)" : null;
                    return Splice(b, c => c == b.FirstExpression ? Side(c, kl, b.SecondExpression, kr) : c == b.SecondExpression ? Side(c, kr, b.FirstExpression, kl) : null);
                }
            case BooleanTernaryExpression t:
                return Splice(t, c => c != t.FirstExpression && IsDate(t.FirstExpression) && !IsDate((ScalarExpression)c) ? Dt(c) : null);
            case InPredicate ip when ip.Subquery == null && IsDate(ip.Expression):
                return Splice(ip, c => c != ip.Expression && !IsDate((ScalarExpression)c) ? Dt(c) : null);
            case InsertSpecification s:
                {
                    if (s.InsertSource is ExecuteInsertSource) throw new SqlError("INSERT ... EXEC is not supported by the stand-in.");
                    string cols = s.Columns.Count > 0 ? " (" + string.Join(", ", s.Columns.Select(c => Id(c.MultiPartIdentifier.Identifiers[^1]))) + ")" : "";
                    return "INSERT INTO " + R(s.Target) + cols + " " + R(s.InsertSource);
                }
            case ValuesInsertSource v when v.IsDefaultValues: return "DEFAULT VALUES";
            case UpdateSpecification u:
                {
                    scopes.Push(TargetScope(u.Target, u.FromClause));
                    var sets = u.SetClauses.Select(sc => sc is AssignmentSetClause a && a.Column != null
                        ? Id(a.Column.MultiPartIdentifier.Identifiers[^1]) + " = " + Assign(a)
                        : throw new SqlError("Only SET column = value is supported by the stand-in."));
                    string sql = "UPDATE " + R(u.Target) + " SET " + string.Join(", ", sets)
                                 + (u.FromClause != null ? " " + R(u.FromClause) : "") + Where(u.Target, u.WhereClause, u.TopRowFilter);
                    scopes.Pop();
                    return sql;
                }
            case DeleteSpecification d:
                {
                    if (d.FromClause != null) throw new SqlError("DELETE ... FROM ... JOIN is not supported by the stand-in.");
                    scopes.Push(TargetScope(d.Target, null));
                    string sql = "DELETE FROM " + R(d.Target) + Where(d.Target, d.WhereClause, d.TopRowFilter);
                    scopes.Pop();
                    return sql;
                }
            // Table hints and FOR clauses render as nothing, so hints have no effect here and FOR
            // XML/JSON output is never produced. TOP is not lost: Query and Where turn it into
            // LIMIT.
            case TopRowFilter or ForClause or TableHint: return "";
            default: return Splice(f);
        }
    }

    /// <summary>The fragment's own text with each child replaced by its rendering (or by over's answer).</summary>
    string Splice(TSqlFragment f, Func<TSqlFragment, string> over = null, int end = -1)
    {
        int pos = f.StartOffset;
        if (end < 0) end = f.StartOffset + f.FragmentLength;
        var sb = new StringBuilder();
        foreach (var c in Children(f))
        {
            if (c.StartOffset < pos || c.StartOffset + c.FragmentLength > end) continue;
            sb.Append(src, pos, c.StartOffset - pos).Append(over?.Invoke(c) ?? R(c));
            pos = c.StartOffset + c.FragmentLength;
        }
        return sb.Append(src, pos, end - pos).ToString();
    }

    static IEnumerable<TSqlFragment> Children(TSqlFragment f)
    {
        PropertyInfo[] props;
        lock (ChildProps)
            if (!ChildProps.TryGetValue(f.GetType(), out props))
                ChildProps[f.GetType()] = props = f.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 &&
                    (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) || typeof(IEnumerable<TSqlFragment>).IsAssignableFrom(p.PropertyType))).ToArray();
        var list = new List<TSqlFragment>();
        foreach (var p in props)
        {
            var v = p.GetValue(f);
            if (v is TSqlFragment c) list.Add(c);
            else if (v is IEnumerable<TSqlFragment> many) list.AddRange(many.Where(x => x != null));
        }
        return list.Where(c => c.StartOffset >= 0 && c.FragmentLength > 0).OrderBy(c => c.StartOffset);
    }

    public static string Id(Identifier id) => Id(id.Value, id.QuoteType != QuoteType.NotQuoted);

    public static string Id(string v, bool quoted = false) =>
        quoted || Keywords.Contains(v) || !v.All(ch => char.IsLetterOrDigit(ch) || ch == '_') ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;

    static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

    string Dt(TSqlFragment c) => "tsql_dt(" + R(c) + ")";

    string Query(QuerySpecification q, bool concat)
    {
        scopes.Push(ScopeOf(q, Current));
        int end = q.ForClause == null ? -1   // FOR XML ...: cut after the last other clause
            : Children(q).Where(c => c != q.ForClause).Max(c => c.StartOffset + c.FragmentLength);
        string sql = Splice(q, c => c == q.TopRowFilter || c == q.ForClause ? ""
            : concat && c == q.SelectElements[0] && c is SelectScalarExpression e ? "group_concat(" + R(e.Expression) + ", '')" : null, end);
        if (q.TopRowFilter != null)
            sql += " LIMIT " + (q.TopRowFilter.Expression is IntegerLiteral i ? i.Value : "CAST(" + R(q.TopRowFilter.Expression) + " AS INTEGER)");
        if (q.OffsetClause != null) throw new SqlError("OFFSET ... FETCH is not supported by the stand-in.");
        scopes.Pop();
        return sql;
    }

    string Member(QueryExpression q)
    {
        while (q is QueryParenthesisExpression p) q = p.QueryExpression;
        return q is QuerySpecification s && (s.TopRowFilter != null || s.OrderByClause != null) ? "SELECT * FROM (" + R(q) + ")" : R(q);
    }

    string Where(TableReference target, WhereClause w, TopRowFilter top)
    {
        string where = w != null ? " " + R(w) : "";
        if (top == null) return where;
        return $" WHERE rowid IN (SELECT rowid FROM {R(target)}{where} LIMIT CAST({R(top.Expression)} AS INTEGER))";
    }

    string Assign(AssignmentSetClause a)
    {
        string v = R(a.NewValue), col = Id(a.Column.MultiPartIdentifier.Identifiers[^1]);
        return a.AssignmentKind switch
        {
            AssignmentKind.Equals => v,
            AssignmentKind.AddEquals => Kind(TypeOf(a.Column)) == 'S' ? $"{col} || ({v})" : $"{col} + ({v})",
            AssignmentKind.SubtractEquals => $"{col} - ({v})",
            _ => throw new SqlError("Only =, += and -= are supported in SET by the stand-in.")
        };
    }

    string Binary(BinaryExpression b)
    {
        char l = Kind(TypeOf(b.FirstExpression)), r = Kind(TypeOf(b.SecondExpression));
        string P(ScalarExpression e) => e is BinaryExpression ? "(" + R(e) + ")" : R(e);
        if (b.BinaryExpressionType == BinaryExpressionType.Add)
        {
            if (l == 'S' && r == 'S') return P(b.FirstExpression) + " || " + P(b.SecondExpression);
            if (l == 'D' && r == 'N') return $"tsql_dateadd('day', {R(b.SecondExpression)}, {R(b.FirstExpression)})";
            if (l == 'N' || r == 'N') return Splice(b);
            return $"tsql_add({R(b.FirstExpression)}, {R(b.SecondExpression)})";
        }
        if (b.BinaryExpressionType == BinaryExpressionType.Subtract && l == 'D' && r == 'N')
            return $"tsql_dateadd('day', -({R(b.SecondExpression)}), {R(b.FirstExpression)})";
        if (b.BinaryExpressionType == BinaryExpressionType.Divide && (IsReal(b.FirstExpression) || IsReal(b.SecondExpression)))
            return $"CAST({P(b.FirstExpression)} AS REAL) / {P(b.SecondExpression)}";
        return Splice(b);
    }

    bool IsReal(ScalarExpression e) => TypeOf(e)?.Type is SqlType.Decimal or SqlType.Float;
    bool IsDate(ScalarExpression e) => Kind(TypeOf(e)) == 'D';

    /// <summary>S string, N number, D datetime, ? unknown.</summary>
    static char Kind(Column t) => t == null || t.Unknown ? '?' : t.Type switch
    {
        SqlType.NVarChar => 'S',
        SqlType.DateTime => 'D',
        _ => 'N'
    };

    string Call(FunctionCall f)
    {
        string name = f.FunctionName.Value.ToLowerInvariant();
        var a = f.Parameters;
        string A(int i) => R(a[i]);
        string Part() => Quote(a[0] is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[^1].Value.ToLowerInvariant() : a[0] is StringLiteral s ? s.Value : A(0));
        if (cat.Functions.TryGetValue(name, out var fn)) return Inline(fn, a);
        if (f.CallTarget != null) throw new SqlError($"Cannot find either column \"{f.CallTarget}\" or the user-defined function \"{f.FunctionName.Value}\".", 4121);
        switch (name)
        {
            case "isnull": return $"ifnull({A(0)}, {A(1)})";
            case "getdate" or "sysdatetime": return Now;
            case "getutcdate": return "strftime('%Y-%m-%d %H:%M:%f','now')";
            // datalength uses SQLite length(), which counts characters. SQL Server's DATALENGTH
            // counts bytes, so an nvarchar value of 3 characters gives 3 here but 6 there.
            case "len": return $"length(rtrim({A(0)}))";
            case "datalength": return $"length({A(0)})";
            case "substring": return $"substr({A(0)}, {A(1)}, {A(2)})";
            case "charindex": return $"tsql_charindex({A(0)}, {A(1)}, {(a.Count > 2 ? A(2) : "1")})";
            case "datediff": return $"tsql_datediff({Part()}, {A(1)}, {A(2)})";
            case "dateadd": return $"tsql_dateadd({Part()}, {A(1)}, {A(2)})";
            case "datepart": return $"tsql_datepart({Part()}, {A(1)})";
            case "year" or "month" or "day": return $"tsql_datepart('{name}', {A(0)})";
            // Gives 32 lowercase hex digits without hyphens, unlike SQL Server's NEWID, which
            // returns a uniqueidentifier shown as 8-4-4-4-12 groups with hyphens.
            case "newid": return "lower(hex(randomblob(16)))";
            // Both map to the connection's last inserted rowid, and IDENT_CURRENT's table argument
            // is ignored. SQL Server's IDENT_CURRENT returns the last identity issued for that
            // named table in any session.
            case "scope_identity" or "ident_current": return "last_insert_rowid()";
            case "count_big": return Splice(f, c => c == f.FunctionName ? "count" : null);
            case "concat": return "(" + string.Join(" || ", a.Select(x => $"ifnull({R(x)}, '')")) + ")";
            case "stuff":
                {
                    var e = a[0];
                    while (e is ParenthesisExpression p) e = p.Expression;
                    // A FOR XML subquery inside STUFF becomes a group_concat of its first column.
                    // Characters such as & or < are never escaped here, whereas SQL Server's FOR
                    // XML PATH('') without TYPE escapes them, giving &amp; and &lt;.
                    string s = e is ScalarSubquery { QueryExpression: QuerySpecification { ForClause: XmlForClause } q } ? "(" + Query(q, true) + ")" : A(0);
                    return $"tsql_stuff({s}, {A(1)}, {A(2)}, {A(3)})";
                }
            default: return Splice(f, c => c == f.FunctionName ? f.FunctionName.Value : null);
        }
    }

    /// <summary>A scalar function call: its RETURN expression as a subquery over the arguments, cast to the parameter types.</summary>
    string Inline(Routine fn, IList<ScalarExpression> args)
    {
        string alias = "__f" + Interlocked.Increment(ref inlineSeq);
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var cols = new List<string>();
        for (int i = 0; i < fn.Params.Count; i++)
        {
            var p = fn.Params[i];
            string v = i < args.Count && args[i] is not DefaultLiteral ? R(args[i])
                : p.Default != null ? new Rewriter(fn.Source, cat, varType).R(p.Default) : "NULL";
            cols.Add(CastTo(p.Type, v) + " AS a" + i);
            names[p.Name] = alias + ".a" + i;
        }
        var body = new Rewriter(fn.Source, cat, n => fn.Params.FirstOrDefault(p => p.Name.Equals(n, StringComparison.OrdinalIgnoreCase)).Type, names).R(fn.Body);
        return $"(SELECT {body} FROM (SELECT {string.Join(", ", cols)}) AS {alias})";
    }

    static string CastTo(Column t, string v) => t?.Type switch
    {
        SqlType.Int or SqlType.BigInt or SqlType.Bit => $"CAST({v} AS INTEGER)",
        SqlType.Decimal or SqlType.Float => $"CAST({v} AS REAL)",
        SqlType.DateTime => $"tsql_dt({v})",
        SqlType.NVarChar => $"CAST({v} AS TEXT)",
        _ => v
    };

    string Convert(DataTypeReference dt, ScalarExpression e, ScalarExpression style)
    {
        var t = TypeOf(dt);
        string x = R(e);
        switch (t.Type)
        {
            case SqlType.NVarChar:
                {
                    var from = TypeOf(e);
                    int st = style is IntegerLiteral il ? int.Parse(il.Value) : 0;
                    string s = Kind(from) switch
                    {
                        'D' => st switch
                        {
                            23 or 102 or 111 or 112 => $"substr({x}, 1, 10)",
                            11 => $"substr({x}, 3, 8)",
                            108 or 8 => $"substr({x}, 12, 8)",
                            121 or 21 or 126 => $"substr({x}, 1, 23)",
                            _ => $"substr({x}, 1, 19)"
                        },
                        'N' when from.Type is SqlType.Decimal => $"tsql_str({x}, {from.Scale})",
                        'S' => x,
                        _ => $"CAST({x} AS TEXT)"
                    };
                    if (Kind(from) == 'D' && st is 11 or 111) s = $"replace({s}, '-', '/')";
                    if (Kind(from) == 'D' && st == 112) s = $"replace({s}, '-', '')";
                    if (Kind(from) == 'D' && st == 126) s = $"replace({s}, ' ', 'T')";
                    var len = (dt as ParameterizedDataTypeReference)?.Parameters.FirstOrDefault();
                    return len is IntegerLiteral n ? $"substr({s}, 1, {n.Value})" : len is MaxLiteral ? s : $"substr({s}, 1, 30)";
                }
            // Decimal conversion goes through a floating-point REAL and round, so precision is
            // ignored and no overflow is raised. In SQL Server, CONVERT(decimal(5,2), 12345.6)
            // fails with an arithmetic overflow, while here it gives 12345.6.
            case SqlType.Decimal: return $"round(CAST({x} AS REAL), {t.Scale})";
            case SqlType.DateTime when dt is SqlDataTypeReference { SqlDataTypeOption: SqlDataTypeOption.Date }:
                return $"(substr(tsql_dt({x}), 1, 10) || ' 00:00:00.000')";
            case SqlType.Bit: return $"(CAST({x} AS INTEGER) <> 0)";
            default: return CastTo(t, x);
        }
    }

    // ---------------------------------------------------------------- types

    public static Column TypeOf(DataTypeReference dt)
    {
        // smallint and tinyint map to Int, and every date type maps to DateTime. Any other type
        // name, such as uniqueidentifier or varbinary, is typed NVarChar. Range limits are not
        // checked, so CAST(300 AS tinyint) succeeds here but fails in SQL Server.
        string name = dt.Name.BaseIdentifier.Value.ToLowerInvariant();
        var ps = (dt as ParameterizedDataTypeReference)?.Parameters;
        byte P(int i, byte d) => ps != null && ps.Count > i && ps[i] is IntegerLiteral l ? byte.Parse(l.Value) : d;
        return name switch
        {
            "int" or "smallint" or "tinyint" => new Column { Type = SqlType.Int },
            "bigint" => new Column { Type = SqlType.BigInt },
            "bit" => new Column { Type = SqlType.Bit },
            "decimal" or "numeric" => new Column { Type = SqlType.Decimal, Precision = P(0, 18), Scale = P(1, 0) },
            "money" => new Column { Type = SqlType.Decimal, Precision = 19, Scale = 4 },
            "smallmoney" => new Column { Type = SqlType.Decimal, Precision = 10, Scale = 4 },
            "float" or "real" => new Column { Type = SqlType.Float },
            "datetime" or "smalldatetime" or "date" or "datetime2" or "datetimeoffset" => new Column { Type = SqlType.DateTime },
            _ => new Column { Type = SqlType.NVarChar }
        };
    }

    static Column T(SqlType t, byte p = 18, byte s = 0) => new() { Type = t, Precision = p, Scale = s };

    public Column TypeOf(ScalarExpression e) => TypeOf(e, Current);

    Column TypeOf(ScalarExpression e, Scope s)
    {
        switch (e)
        {
            case ColumnReferenceExpression c when c.ColumnType == ColumnType.Regular && c.MultiPartIdentifier != null:
                return s?.Find(c.MultiPartIdentifier);
            case StringLiteral: return T(SqlType.NVarChar);
            // An integer literal outside the int range is typed BigInt. SQL Server types such a
            // constant as numeric instead, so SELECT 3000000000 yields numeric(10,0) there.
            case IntegerLiteral i: return T(long.TryParse(i.Value, out var l) && l is < int.MinValue or > int.MaxValue ? SqlType.BigInt : SqlType.Int);
            case NumericLiteral n:
                {
                    int dot = n.Value.IndexOf('.');
                    byte sc = (byte)(dot < 0 ? 0 : n.Value.Length - dot - 1);
                    return T(SqlType.Decimal, (byte)Math.Max(n.Value.Count(char.IsDigit), sc + 1), sc);
                }
            case MoneyLiteral: return T(SqlType.Decimal, 19, 4);
            case RealLiteral: return T(SqlType.Float);
            case VariableReference v: return varType(v.Name);
            case GlobalVariableExpression g: return g.Name.Equals("@@identity", StringComparison.OrdinalIgnoreCase) ? T(SqlType.Decimal, 38, 0) : T(SqlType.Int);
            case ParenthesisExpression p: return TypeOf(p.Expression, s);
            case UnaryExpression u: return TypeOf(u.Expression, s);
            case BinaryExpression b:
                {
                    Column x = TypeOf(b.FirstExpression, s), y = TypeOf(b.SecondExpression, s);
                    if (x == null || y == null) return x ?? y;
                    if (Kind(x) == 'S' && Kind(y) == 'S') return T(SqlType.NVarChar);
                    if (Kind(x) == 'D' || Kind(y) == 'D') return T(SqlType.DateTime);
                    if (x.Type == SqlType.Float || y.Type == SqlType.Float) return T(SqlType.Float);
                    if (x.Type == SqlType.Decimal || y.Type == SqlType.Decimal)
                    {
                        int sc = b.BinaryExpressionType switch
                        {
                            BinaryExpressionType.Multiply => x.Scale + y.Scale,
                            BinaryExpressionType.Divide => Math.Max(6, x.Scale + y.Scale),
                            _ => Math.Max(x.Scale, y.Scale)
                        };
                        // Precision is always 38 and scale is capped at 12. SQL Server derives
                        // both from its own formulas. For example, decimal(10,8) * decimal(10,8)
                        // has scale 16 there but 12 here. Division scale is max(6, s1 + p2 + 1) in
                        // SQL Server, but max(6, s1 + s2) here.
                        return T(SqlType.Decimal, 38, (byte)Math.Min(sc, 12));
                    }
                    return T(x.Type == SqlType.BigInt || y.Type == SqlType.BigInt ? SqlType.BigInt : SqlType.Int);
                }
            case FunctionCall f:
                {
                    string name = f.FunctionName.Value.ToLowerInvariant();
                    if (cat.Functions.TryGetValue(name, out var fn)) return fn.Returns;
                    Column Arg(int i) => f.Parameters.Count > i ? TypeOf(f.Parameters[i], s) : null;
                    switch (name)
                    {
                        case "count": case "len": case "datalength": case "charindex": case "datediff": case "datepart":
                        case "year": case "month": case "day":
                            return T(SqlType.Int);
                        case "count_big": case "row_number": case "rank": case "dense_rank": return T(SqlType.BigInt);
                        case "sum":
                            {
                                var t = Arg(0);
                                // SUM over a bit column is typed Int here, whereas SQL Server
                                // rejects SUM on a bit operand with an error.
                                return t?.Type == SqlType.Decimal ? T(SqlType.Decimal, 38, t.Scale) : t?.Type == SqlType.Bit ? T(SqlType.Int) : t;
                            }
                        case "avg":
                            {
                                var t = Arg(0);
                                return t?.Type == SqlType.Decimal ? T(SqlType.Decimal, 38, (byte)Math.Max(6, (int)t.Scale)) : t;
                            }
                        case "max": case "min": case "abs": case "round": case "floor": case "ceiling": return Arg(0);
                        case "isnull": case "coalesce": return Arg(0) ?? Arg(1);
                        case "getdate": case "getutcdate": case "sysdatetime": case "dateadd": return T(SqlType.DateTime);
                        case "rand": return T(SqlType.Float);
                        case "scope_identity": case "ident_current": return T(SqlType.Decimal, 38, 0);
                        // Any other built-in function, such as SQRT or POWER, is typed NVarChar. A
                        // later + with another string therefore concatenates, whereas SQL Server
                        // returns float for these functions.
                        default: return T(SqlType.NVarChar);
                    }
                }
            case LeftFunctionCall or RightFunctionCall: return T(SqlType.NVarChar);
            case ConvertCall c: return TypeOf(c.DataType);
            case CastCall c: return TypeOf(c.DataType);
            case TryConvertCall c: return TypeOf(c.DataType);
            case TryCastCall c: return TypeOf(c.DataType);
            case ParameterlessCall p when p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return T(SqlType.DateTime);
            case SearchedCaseExpression c:
                return c.WhenClauses.Select(w => TypeOf(w.ThenExpression, s)).Append(TypeOf(c.ElseExpression, s)).FirstOrDefault(t => t != null);
            case SimpleCaseExpression c:
                return c.WhenClauses.Select(w => TypeOf(w.ThenExpression, s)).Append(TypeOf(c.ElseExpression, s)).FirstOrDefault(t => t != null);
            case CoalesceExpression c: return c.Expressions.Select(x => TypeOf(x, s)).FirstOrDefault(t => t != null);
            case NullIfExpression n: return TypeOf(n.FirstExpression, s);
            case IIfCall i: return TypeOf(i.ThenExpression, s) ?? TypeOf(i.ElseExpression, s);
            case ScalarSubquery q: return ColumnsOf(q.QueryExpression, s).FirstOrDefault() is { Unknown: false } c0 ? c0 : null;
            default: return null;
        }
    }

    /// <summary>Names and types of a query's result columns; Unknown where the type can't be traced.</summary>
    public List<Column> ColumnsOf(QueryExpression q, Scope parent)
    {
        switch (q)
        {
            case QueryParenthesisExpression p: return ColumnsOf(p.QueryExpression, parent);
            case BinaryQueryExpression b: return ColumnsOf(b.FirstQueryExpression, parent);
            case QuerySpecification qs:
                {
                    var s = ScopeOf(qs, parent);
                    var list = new List<Column>();
                    foreach (var el in qs.SelectElements)
                    {
                        if (el is SelectScalarExpression e)
                        {
                            string name = e.ColumnName?.Value ?? (e.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c ? c.MultiPartIdentifier.Identifiers[^1].Value : "");
                            list.Add(Named(TypeOf(e.Expression, s), name));
                        }
                        else if (el is SelectStarExpression star)
                            foreach (var (src, cols) in s.Sources)
                                if (star.Qualifier == null || src.Equals(star.Qualifier.Identifiers[^1].Value, StringComparison.OrdinalIgnoreCase))
                                    list.AddRange(cols);
                    }
                    return list;
                }
            default: return new List<Column>();
        }
    }

    static Column Named(Column t, string name) => t == null
        ? new Column { Name = name, Unknown = true, Type = SqlType.NVarChar }
        : new Column { Name = name, Type = t.Type, Precision = t.Precision, Scale = t.Scale, Unknown = t.Unknown };

    Scope ScopeOf(QuerySpecification q, Scope parent)
    {
        if (scopeOf.TryGetValue(q, out var s)) return s;
        scopeOf[q] = s = new Scope { Parent = parent };
        if (q.FromClause != null) foreach (var t in q.FromClause.TableReferences) AddSource(t, s);
        return s;
    }

    Scope TargetScope(TableReference target, FromClause from)
    {
        var s = new Scope { Parent = Current };
        AddSource(target, s);
        if (from != null) foreach (var t in from.TableReferences) AddSource(t, s);
        return s;
    }

    void AddSource(TableReference t, Scope s)
    {
        switch (t)
        {
            case NamedTableReference n:
                {
                    string name = n.SchemaObject.BaseIdentifier.Value;
                    s.Sources.Add((n.Alias?.Value ?? name, cat.Tables.TryGetValue(name, out var cols) ? cols : new List<Column>()));
                    break;
                }
            case QueryDerivedTable d:
                {
                    var cols = ColumnsOf(d.QueryExpression, s.Parent);
                    if (d.Columns.Count > 0) cols = cols.Select((c, i) => Named(c, i < d.Columns.Count ? d.Columns[i].Value : c.Name)).ToList();
                    s.Sources.Add((d.Alias?.Value ?? "", cols));
                    break;
                }
            case JoinTableReference j: AddSource(j.FirstTableReference, s); AddSource(j.SecondTableReference, s); break;
            case JoinParenthesisTableReference p: AddSource(p.Join, s); break;
        }
    }

    /// <summary>Result columns of a SELECT statement, or null when it is not one.</summary>
    public List<Column> ResultColumns(TSqlStatement st) =>
        st is SelectStatement sel ? ColumnsOf(sel.QueryExpression, null) : null;
}
