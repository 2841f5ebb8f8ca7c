// SQL Server stand-in (stubs/): the T-SQL side. Not SQL Server: it parses each batch with ScriptDom,
// rewrites only what SQLite can't take, and runs it on a SQLite file through Microsoft.Data.Sqlite.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>Column types sent in COLMETADATA.</summary>
public enum SqlType { Int, BigInt, Decimal, NVarChar, DateTime, Bit, Float }

public sealed class Column
{
    public string Name;
    public SqlType Type;
    public byte Precision = 18, Scale;   // Decimal
    internal bool Unknown;                // type could not be traced; taken from the values
}

/// <summary>A named parameter of an RPC (sp_executesql); Name has its '@'. Value: null, string, int, long, decimal, double, bool, DateTime, byte[].</summary>
public sealed class Param
{
    public string Name;
    public SqlType Type;
    public object Value;
}

/// <summary>One statement's outcome: a rowset (Columns not null) or only a row count.</summary>
public sealed class Result
{
    public List<Column> Columns;
    public List<object[]> Rows = new();   // values: null (DBNull), int, long, decimal, string, DateTime, bool, double
    public long RowCount = -1;            // -1: no count to report
}

/// <summary>An error to send back as a TDS ERROR token.</summary>
public sealed class SqlError : Exception
{
    public int Number;
    public SqlError(string message, int number = 50000) : base(message) { Number = number; }
}

/// <summary>A scalar function (Body: its RETURN expression) or a procedure (Statements), as declared in T-SQL.</summary>
sealed class Routine
{
    public string Source;
    public List<(string Name, Column Type, ScalarExpression Default)> Params = new();
    public Column Returns;
    public ScalarExpression Body;
    public List<TSqlStatement> Statements;
}

/// <summary>What the T-SQL declared: column types of tables and views, functions, procedures (names ignore case).</summary>
sealed class Catalog
{
    public readonly ConcurrentDictionary<string, List<Column>> Tables = new(StringComparer.OrdinalIgnoreCase);
    public readonly ConcurrentDictionary<string, Routine> Functions = new(StringComparer.OrdinalIgnoreCase);
    public readonly ConcurrentDictionary<string, Routine> Procedures = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class Engine
{
    internal readonly string DbPath;
    internal readonly Catalog Catalog = new();

    public Engine(string dbPath)
    {
        DbPath = dbPath;
        using var s = OpenSession();
        s.Run("PRAGMA journal_mode=WAL");
        s.Run("CREATE TABLE IF NOT EXISTS __tsql (kind TEXT, name TEXT, src TEXT)");
        foreach (var src in s.Column("SELECT src FROM __tsql ORDER BY rowid"))
            foreach (var st in Session.Parse(src)) Define(st, src, null);
    }

    /// <summary>Runs a .sql file's text (batches split on GO) on the database: CREATE TABLE/VIEW/FUNCTION/PROCEDURE, INSERT ...</summary>
    public void LoadScript(string sqlText)
    {
        using var s = OpenSession();
        s.Begin();
        try { s.Execute(sqlText, Array.Empty<Param>()); }   // ScriptDom splits the batches on GO itself
        catch (SqlError e) when (e.Number != 102) { throw new SqlError($"{e.Message} (statement at line {s.Line})", e.Number); }
        s.Commit();
    }

    public Session OpenSession() => new(this);

    /// <summary>Takes a CREATE/DROP statement into the catalog and, unless s is null (catalog reload), into SQLite.</summary>
    internal void Define(TSqlStatement st, string src, Session s)
    {
        string text = src.Substring(st.StartOffset, st.FragmentLength), name, kind;
        var rw = new Rewriter(src, Catalog, _ => null);
        switch (st)
        {
            case CreateTableStatement ct:
                {
                    name = ct.SchemaObjectName.BaseIdentifier.Value; kind = "T";
                    // Only PRIMARY KEY and UNIQUE table constraints are carried over, so FOREIGN
                    // KEY and CHECK constraints are silently dropped in this stub, while SQL
                    // Server enforces them.
                    var tc = ct.Definition.TableConstraints.OfType<UniqueConstraintDefinition>().ToList();
                    string ColName(ColumnWithSortOrder c) => c.Column.MultiPartIdentifier.Identifiers[^1].Value;
                    var pk = tc.Where(u => u.IsPrimaryKey).SelectMany(u => u.Columns.Select(ColName)).ToList();
                    pk.AddRange(ct.Definition.ColumnDefinitions.Where(cd => cd.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey)).Select(cd => cd.ColumnIdentifier.Value));
                    var cols = new List<Column>();
                    var defs = new List<string>();
                    var after = new List<string>();
                    string T = Rewriter.Id(name);
                    foreach (var cd in ct.Definition.ColumnDefinitions)
                    {
                        // SQL Server accepts computed columns; this stub rejects any column
                        // without a data type.
                        if (cd.DataType == null) throw new SqlError($"Computed column {cd.ColumnIdentifier.Value} is not supported by the stand-in.");
                        var c = Rewriter.TypeOf(cd.DataType);
                        c.Name = cd.ColumnIdentifier.Value;
                        cols.Add(c);
                        string C = Rewriter.Id(c.Name), decl;
                        // IDENTITY seed and increment are never read here, so numbering starts at
                        // 1 and steps by 1, while SQL Server follows the declared IDENTITY(seed,
                        // increment).
                        if (cd.IdentityOptions != null && (pk.Count == 0 || pk.Count == 1 && pk[0].Equals(c.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            decl = "INTEGER PRIMARY KEY AUTOINCREMENT";
                            pk.Clear();
                        }
                        else
                        {
                            // Lengths and precision are dropped from the SQLite type, so an
                            // nvarchar value longer than its declared length is stored whole,
                            // while SQL Server raises a truncation error.
                            decl = c.Type switch
                            {
                                SqlType.Int => "int", SqlType.BigInt => "bigint", SqlType.Bit => "bit", SqlType.DateTime => "datetime",
                                SqlType.NVarChar => "nvarchar COLLATE NOCASE", _ => "real"
                            };
                            if (cd.IdentityOptions != null)   // identity beside another key: numbered by a trigger
                                after.Add($"CREATE TRIGGER {Rewriter.Id("__id_" + name)} AFTER INSERT ON {T} WHEN NEW.{C} IS NULL BEGIN " +
                                          $"UPDATE {T} SET {C} = (SELECT ifnull(max({C}), 0) + 1 FROM {T}) WHERE rowid = NEW.rowid; END");
                            else if (cd.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable)) decl += " NOT NULL";
                            if (cd.Constraints.OfType<UniqueConstraintDefinition>().Any(u => !u.IsPrimaryKey)) decl += " UNIQUE";
                        }
                        if (cd.DefaultConstraint != null) decl += " DEFAULT (" + rw.R(cd.DefaultConstraint.Expression) + ")";
                        defs.Add(C + " " + decl);
                    }
                    if (pk.Count > 0) defs.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(x => Rewriter.Id(x))) + ")");
                    defs.AddRange(tc.Where(u => !u.IsPrimaryKey).Select(u => "UNIQUE (" + string.Join(", ", u.Columns.Select(x => Rewriter.Id(ColName(x)))) + ")"));
                    var dts = cols.Where(c => c.Type == SqlType.DateTime).Select(c => Rewriter.Id(c.Name)).ToList();
                    if (dts.Count > 0)   // every datetime stored as yyyy-MM-dd HH:mm:ss.fff, whatever text came
                    {
                        string set = string.Join(", ", dts.Select(c => $"{c} = tsql_dt({c})"));
                        string when = string.Join(" OR ", dts.Select(c => $"NEW.{c} IS NOT tsql_dt(NEW.{c})"));
                        after.Add($"CREATE TRIGGER {Rewriter.Id("__dti_" + name)} AFTER INSERT ON {T} WHEN {when} BEGIN UPDATE {T} SET {set} WHERE rowid = NEW.rowid; END");
                        after.Add($"CREATE TRIGGER {Rewriter.Id("__dtu_" + name)} AFTER UPDATE OF {string.Join(", ", dts)} ON {T} WHEN {when} BEGIN UPDATE {T} SET {set} WHERE rowid = NEW.rowid; END");
                    }
                    if (s != null)
                    {
                        s.Run($"CREATE TABLE {T} ({string.Join(", ", defs)})");
                        after.ForEach(x => s.Run(x));
                    }
                    Catalog.Tables[name] = cols;
                    break;
                }
            case ViewStatementBody v:
                {
                    name = v.SchemaObjectName.BaseIdentifier.Value; kind = "V";
                    var cols = rw.ColumnsOf(v.SelectStatement.QueryExpression, null);
                    if (v.Columns.Count > 0) cols = cols.Select((c, i) => new Column { Name = v.Columns[i].Value, Type = c.Type, Precision = c.Precision, Scale = c.Scale, Unknown = c.Unknown }).ToList();
                    if (s != null)
                    {
                        // An existing view is replaced without error here, as are functions and
                        // procedures in the catalog, while a plain CREATE in SQL Server fails on a
                        // name already in use.
                        s.Run($"DROP VIEW IF EXISTS {Rewriter.Id(name)}");
                        s.Run($"CREATE VIEW {Rewriter.Id(name)}{(v.Columns.Count > 0 ? "(" + string.Join(", ", v.Columns.Select(Rewriter.Id)) + ")" : "")} AS {rw.R(v.SelectStatement)}");
                    }
                    Catalog.Tables[name] = cols;
                    break;
                }
            case FunctionStatementBody f:
                {
                    name = f.Name.BaseIdentifier.Value; kind = "F";
                    var ret = Flatten(f.StatementList?.Statements).OfType<ReturnStatement>().FirstOrDefault();
                    if (f.ReturnType is not ScalarFunctionReturnType rt || ret?.Expression == null)
                        throw new SqlError($"Function {name}: only a scalar function whose body is RETURN (select ...) is supported by the stand-in.");
                    var fn = new Routine { Source = src, Returns = Rewriter.TypeOf(rt.DataType), Body = ret.Expression };
                    foreach (var p in f.Parameters) fn.Params.Add((p.VariableName.Value, Rewriter.TypeOf(p.DataType), p.Value));
                    if (s != null)   // check it compiles: the body with NULL parameters
                    {
                        var nulls = fn.Params.ToDictionary(p => p.Name, _ => "NULL", StringComparer.OrdinalIgnoreCase);
                        s.Prepare("SELECT " + new Rewriter(src, Catalog, _ => null, nulls).R(fn.Body));
                    }
                    Catalog.Functions[name] = fn;
                    break;
                }
            case ProcedureStatementBody p:
                {
                    name = p.ProcedureReference.Name.BaseIdentifier.Value; kind = "P";
                    var proc = new Routine { Source = src, Statements = Flatten(p.StatementList?.Statements).ToList() };
                    foreach (var x in p.Parameters) proc.Params.Add((x.VariableName.Value, Rewriter.TypeOf(x.DataType), x.Value));
                    // Each statement is compiled against the current schema at CREATE time, so a
                    // procedure naming a table not yet created fails here, while SQL Server defers
                    // that name resolution until the procedure runs.
                    if (s != null)   // check each statement compiles
                        foreach (var x in proc.Statements.Where(x => x is SelectStatement or InsertStatement or UpdateStatement or DeleteStatement))
                            s.Prepare(new Rewriter(src, Catalog, n => proc.Params.FirstOrDefault(q => q.Name.Equals(n, StringComparison.OrdinalIgnoreCase)).Type).R(x));
                    Catalog.Procedures[name] = proc;
                    break;
                }
            case CreateIndexStatement ci:
                {
                    string table = ci.OnName.BaseIdentifier.Value;
                    // IF NOT EXISTS makes a repeated CREATE INDEX a silent no-op, while SQL Server
                    // raises an error for a duplicate index name; INCLUDE columns and filters are
                    // not carried over.
                    s?.Run($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Rewriter.Id(table + "_" + ci.Name.Value)} ON {Rewriter.Id(table)} (" +
                           string.Join(", ", ci.Columns.Select(c => Rewriter.Id(c.Column.MultiPartIdentifier.Identifiers[^1]) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")");
                    return;
                }
            case DropObjectsStatement d:
                foreach (var o in d.Objects)
                {
                    name = o.BaseIdentifier.Value;
                    if (s == null) continue;
                    if (d is DropTableStatement or DropViewStatement)
                        s.Run($"DROP {(d is DropTableStatement ? "TABLE" : "VIEW")} IF EXISTS {Rewriter.Id(name)}");
                    s.Run("DELETE FROM __tsql WHERE name = @n", ("@n", name));
                    Catalog.Tables.TryRemove(name, out _);
                    Catalog.Functions.TryRemove(name, out _);
                    Catalog.Procedures.TryRemove(name, out _);
                }
                return;
            default: throw new SqlError($"{st.GetType().Name} is not supported by the stand-in.");
        }
        if (s == null) return;
        s.Run("DELETE FROM __tsql WHERE kind = @k AND name = @n", ("@k", kind), ("@n", name));
        s.Run("INSERT INTO __tsql (kind, name, src) VALUES (@k, @n, @s)", ("@k", kind), ("@n", name), ("@s", text));
    }

    internal static IEnumerable<TSqlStatement> Flatten(IEnumerable<TSqlStatement> list) =>
        (list ?? Array.Empty<TSqlStatement>()).SelectMany(x => x is BeginEndBlockStatement b ? Flatten(b.StatementList.Statements) : new[] { x });
}

/// <summary>One TDS connection's state: its own SQLite connection and transaction. Used by one thread at a time.</summary>
public sealed class Session : IDisposable
{
    sealed class Var { public Column Type; public object Value; }

    readonly Engine engine;
    readonly SqliteConnection conn;

    internal Session(Engine engine)
    {
        this.engine = engine;
        // Lock waits give up after about 10 seconds here, while SQL Server's default LOCK_TIMEOUT
        // waits indefinitely.
        conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = engine.DbPath, Pooling = false, DefaultTimeout = 10 }.ToString());
        conn.Open();
        Run("PRAGMA busy_timeout = 10000");
        conn.CreateFunction("tsql_dt", (object v) => Fn.Dt(v), true);
        conn.CreateFunction("tsql_datediff", (string p, object a, object b) => Fn.DateDiff(p, a, b), true);
        conn.CreateFunction("tsql_dateadd", (string p, object n, object d) => Fn.DateAdd(p, n, d), true);
        conn.CreateFunction("tsql_datepart", (string p, object d) => Fn.DatePart(p, d), true);
        conn.CreateFunction("tsql_add", (object a, object b) => Fn.Add(a, b), true);
        conn.CreateFunction("tsql_stuff", (object s, object st, object n, object r) => Fn.Stuff(s, st, n, r), true);
        conn.CreateFunction("tsql_str", (object x, long scale) => Fn.Str(x, (int)scale), true);
        conn.CreateFunction("tsql_charindex", (object f, object s, object st) => Fn.CharIndex(f, s, st), true);
    }

    /// <summary>Runs a batch (one or more statements); a failing statement throws SqlError (results before it are lost).</summary>
    public List<Result> Execute(string sql, IReadOnlyList<Param> parameters)
    {
        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in parameters ?? Array.Empty<Param>())
            vars[p.Name.StartsWith('@') ? p.Name : "@" + p.Name] = new Var { Type = new Column { Type = p.Type }, Value = Bindable(p.Value) };
        var results = new List<Result>();
        try
        {
            foreach (var st in Parse(sql))
            {
                Line = st.StartLine;
                Run(st, sql, vars, results);
            }
        }
        catch (SqliteException e) { throw Map(e); }
        catch (InvalidOperationException e) when (e.Message.StartsWith("Must add values for the following parameters: "))
        {
            string name = Regex.Matches(sql, @"(?<!@)@\w+").Select(m => m.Value).FirstOrDefault(n => !vars.ContainsKey(n));
            throw new SqlError($"Must declare the scalar variable \"{name}\".", 137);
        }
        catch (Exception e) when (e is not SqlError) { throw new SqlError(e.Message); }
        return results;
    }

    public void Begin() { if (!InTransaction) Run("BEGIN IMMEDIATE"); }
    public void Commit() { if (InTransaction) Run("COMMIT"); }
    /// <summary>
    /// ROLLBACK with no open transaction does nothing here, while SQL Server raises an error.
    /// </summary>
    public void Rollback() { if (InTransaction) Run("ROLLBACK"); }
    public bool InTransaction => SQLitePCL.raw.sqlite3_get_autocommit(conn.Handle) == 0;
    /// <summary>Reset of a pooled connection: rolls back an open transaction.</summary>
    public void Reset() => Rollback();
    public void Dispose() => conn.Dispose();

    internal static IEnumerable<TSqlStatement> Parse(string sql)
    {
        var script = (TSqlScript)new TSql160Parser(false).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new SqlError($"Incorrect syntax: {errors[0].Message} (line {errors[0].Line}).", 102);
        return script.Batches.SelectMany(b => b.Statements);
    }

    internal int Line;   // of the statement running, for LoadScript's errors

    void Run(TSqlStatement st, string src, Dictionary<string, Var> vars, List<Result> results)
    {
        Rewriter Rw() => new(src, engine.Catalog, n => vars.TryGetValue(n, out var v) ? v.Type : null);
        switch (st)
        {
            case SelectStatement s when s.Into == null:
                {
                    var rw = Rw();
                    string sql = rw.R(s);
                    results.Add(Query(sql, vars, rw.ResultColumns(s)));
                    break;
                }
            case InsertStatement or UpdateStatement or DeleteStatement:
                {
                    using var cmd = Command(Rw().R(st), vars);
                    results.Add(new Result { RowCount = cmd.ExecuteNonQuery() });
                    break;
                }
            case ExecuteStatement e: Exec(e, src, vars, results); break;
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                {
                    var t = Rewriter.TypeOf(v.DataType);
                    vars[v.VariableName.Value] = new Var { Type = t, Value = v.Value == null ? null : Coerce(t, Eval(v.Value, src, vars)) };
                }
                break;
            case SetVariableStatement sv:
                {
                    if (!vars.TryGetValue(sv.Variable.Name, out var v)) throw new SqlError($"Must declare the scalar variable \"{sv.Variable.Name}\".", 137);
                    v.Value = Coerce(v.Type, Eval(sv.Expression, src, vars));
                    break;
                }
            case BeginEndBlockStatement b: foreach (var x in b.StatementList.Statements) Run(x, src, vars, results); break;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement: Rollback(); break;
            // These SET, USE and SET IDENTITY_INSERT statements have no effect here, so DATEFIRST,
            // isolation level and database switches are ignored, and explicit identity values are
            // accepted without IDENTITY_INSERT ON, unlike SQL Server.
            case PredicateSetStatement or SetTransactionIsolationLevelStatement or SetCommandStatement or UseStatement or SetIdentityInsertStatement: break;
            default: engine.Define(st, src, this); break;
        }
    }

    /// <summary>EXECUTE proc args: the procedure's statements run with its parameters bound.</summary>
    void Exec(ExecuteStatement e, string src, Dictionary<string, Var> vars, List<Result> results)
    {
        // Only calls to a named procedure are run: EXECUTE of a string is rejected, and OUTPUT
        // parameters are never copied back to the caller's variables, unlike SQL Server.
        if (e.ExecuteSpecification.ExecutableEntity is not ExecutableProcedureReference pr || pr.ProcedureReference.ProcedureReference == null)
            throw new SqlError("Only EXECUTE procedure is supported by the stand-in.");
        string name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
        if (!engine.Catalog.Procedures.TryGetValue(name, out var proc)) throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
        var pv = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < pr.Parameters.Count; i++)
        {
            var a = pr.Parameters[i];
            // An argument named after no parameter gets error 8144 here, while SQL Server reports
            // it as not a parameter of the procedure.
            int k = a.Variable != null ? proc.Params.FindIndex(p => p.Name.Equals(a.Variable.Name, StringComparison.OrdinalIgnoreCase)) : i;
            if (k < 0 || k >= proc.Params.Count) throw new SqlError($"Procedure or function {name} has too many arguments specified.", 8144);
            if (a.ParameterValue is DefaultLiteral) continue;
            pv[proc.Params[k].Name] = new Var { Type = proc.Params[k].Type, Value = Coerce(proc.Params[k].Type, Eval(a.ParameterValue, src, vars)) };
        }
        foreach (var p in proc.Params.Where(p => !pv.ContainsKey(p.Name)))
        {
            if (p.Default == null) throw new SqlError($"Procedure or function '{name}' expects parameter '{p.Name}', which was not supplied.", 201);
            pv[p.Name] = new Var { Type = p.Type, Value = Coerce(p.Type, Eval(p.Default, proc.Source, pv)) };
        }
        foreach (var st in proc.Statements) Run(st, proc.Source, pv, results);
    }

    object Eval(ScalarExpression e, string src, Dictionary<string, Var> vars)
    {
        using var cmd = Command("SELECT " + new Rewriter(src, engine.Catalog, n => vars.TryGetValue(n, out var v) ? v.Type : null).R(e), vars);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    SqliteCommand Command(string sql, Dictionary<string, Var> vars)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (k, v) in vars) cmd.Parameters.AddWithValue("@" + k.TrimStart('@').ToLowerInvariant(), v.Value ?? DBNull.Value);
        return cmd;
    }

    internal void Run(string sql, params (string, object)[] ps)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (k, v) in ps) cmd.Parameters.AddWithValue(k, v);
        cmd.ExecuteNonQuery();
    }

    internal void Prepare(string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Prepare();
    }

    internal List<string> Column(string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        using var rd = cmd.ExecuteReader();
        var list = new List<string>();
        while (rd.Read()) list.Add(rd.GetString(0));
        return list;
    }

    Result Query(string sql, Dictionary<string, Var> vars, List<Column> cols)
    {
        using var cmd = Command(sql, vars);
        using var rd = cmd.ExecuteReader();
        int n = rd.FieldCount;
        var res = new Result { Columns = new List<Column>() };
        while (rd.Read())
        {
            var row = new object[n];
            rd.GetValues(row);
            res.Rows.Add(row);
        }
        res.RowCount = res.Rows.Count;
        for (int i = 0; i < n; i++)
        {
            var c = cols != null && cols.Count == n ? cols[i] : new Column { Name = rd.GetName(i), Unknown = true };
            c = c.Unknown ? Guess(c.Name, res.Rows, i) : new Column { Name = c.Name, Type = c.Type, Precision = c.Precision, Scale = c.Scale };
            res.Columns.Add(c);
            foreach (var row in res.Rows) row[i] = Out(row[i], c);
            if (c.Type == SqlType.Int)   // an int that outgrew int is sent as bigint
                if (res.Rows.Any(r => r[i] is long l && l is < int.MinValue or > int.MaxValue)) c.Type = SqlType.BigInt;
                else foreach (var row in res.Rows) if (row[i] is long l) row[i] = (int)l;
        }
        return res;
    }

    static Column Guess(string name, List<object[]> rows, int i)
    {
        var vals = rows.Select(r => r[i]).Where(v => v is not DBNull && v != null).ToList();
        if (vals.Count > 0 && vals.All(v => v is long)) return new Column { Name = name, Type = SqlType.Int };
        if (vals.Count > 0 && vals.All(v => v is long or double))
        {
            int scale = vals.Max(v => v is double d && d.ToString("R", CultureInfo.InvariantCulture) is var t && t.Contains('.') && !t.Contains('E') ? t.Length - t.IndexOf('.') - 1 : 0);
            return new Column { Name = name, Type = SqlType.Decimal, Precision = 38, Scale = (byte)Math.Min(scale, 10) };
        }
        return new Column { Name = name, Type = SqlType.NVarChar };
    }

    /// <summary>A SQLite value as the T-SQL type of its column.</summary>
    static object Out(object v, Column c)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (c.Type)
        {
            case SqlType.Int or SqlType.BigInt: return v is long ? v : (long)Math.Truncate(Fn.ToDouble(v, "int"));
            case SqlType.Bit: return Fn.ToDouble(v, "bit") != 0;
            case SqlType.Float: return Fn.ToDouble(v, "float");
            case SqlType.Decimal:
                // Math.Round rounds midpoints to even by default, so 2.5 to scale 0 gives 2 here,
                // while SQL Server rounds midpoints away from zero and gives 3.
                try { return Math.Round(v is long l ? l : v is string s ? decimal.Parse(s, NumberStyles.Float, inv) : (decimal)(double)v, c.Scale); }
                catch (Exception) { throw new SqlError($"Error converting data type {v.GetType().Name} '{v}' to numeric.", 8114); }
            case SqlType.DateTime:
                return v is string t && Fn.ParseDate(t, out var d) ? d : throw new SqlError($"Conversion failed when converting date and/or time from character string '{v}'.", 241);
            default: return v is double x ? x.ToString("R", inv) : v is byte[] b ? System.Text.Encoding.UTF8.GetString(b) : System.Convert.ToString(v, inv);
        }
    }

    /// <summary>A client value in the form SQLite stores.</summary>
    static object Bindable(object v) => v switch
    {
        null or DBNull => null,
        string or long or double or byte[] => v,
        int or short or byte => System.Convert.ToInt64(v),
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        float f => (double)f,
        DateTime d => Fn.Fmt(d),
        _ => System.Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    /// <summary>A value converted to a variable's declared type, as SQLite stores it.</summary>
    static object Coerce(Column t, object v)
    {
        v = Bindable(v);
        if (v == null || t == null) return v;
        return t.Type switch
        {
            SqlType.DateTime => v is string s && Fn.ParseDate(s, out var d) ? Fn.Fmt(d) : v,
            SqlType.Int or SqlType.BigInt or SqlType.Bit => v is long ? v : (long)Math.Truncate(Fn.ToDouble(v, "int")),
            SqlType.Decimal or SqlType.Float => Fn.ToDouble(v, "numeric"),
            _ => v is string ? v : Out(v, t)
        };
    }

    static SqlError Map(SqliteException e)
    {
        string m = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline) is { Success: true } x ? x.Groups[1].Value : e.Message;
        Match Is(string p) => Regex.Match(m, p);
        if (Is(@"no such table: (?:\w+\.)?(\S+)") is { Success: true } t) return new SqlError($"Invalid object name '{t.Groups[1].Value}'.", 208);
        if (Is(@"no such column: (\S+)") is { Success: true } c) return new SqlError($"Invalid column name '{c.Groups[1].Value}'.", 207);
        // Every SQLite uniqueness failure is reported as a PRIMARY KEY violation with 2627, while
        // SQL Server names UNIQUE KEY constraints and reports unique index violations as 2601.
        if (Is(@"UNIQUE constraint failed: (.+)") is { Success: true } u) return new SqlError($"Violation of PRIMARY KEY constraint. Cannot insert duplicate key ({u.Groups[1].Value}).", 2627);
        if (Is(@"NOT NULL constraint failed: (\w+)\.(\w+)") is { Success: true } nn)
            return new SqlError($"Cannot insert the value NULL into column '{nn.Groups[2].Value}', table '{nn.Groups[1].Value}'; column does not allow nulls.", 515);
        if (m.Contains("database is locked")) return new SqlError("Lock request time out period exceeded.", 1222);
        return new SqlError(m);
    }
}

/// <summary>The T-SQL functions SQLite lacks, registered on each connection; dates are text yyyy-MM-dd HH:mm:ss.fff.</summary>
static class Fn
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Formats =
    {
        "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d", "yyyy/M/d H:m:s.FFFFFFF", "yyyy/M/d H:m:s",
        "yyyy/M/d H:m", "yyyy/M/d", "yyyy-M-dTH:m:s.FFFFFFF", "yyyy-M-dTH:m:s", "yyyy-M-dTH:m", "yyyyMMdd", "yyyyMMdd H:m:s",
        "yyyy.M.d", "yyyy.M.d H:m:s", "yyyy/M/d tt h:m:s", "yyyy/M/d h:m:s tt"
    };

    public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static bool ParseDate(string s, out DateTime d)
    {
        s = s.Trim().Replace("上午", "AM").Replace("下午", "PM");
        if (s.Length == 0) { d = new DateTime(1900, 1, 1); return true; }   // as T-SQL converts 
        return DateTime.TryParseExact(s, Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)
               || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
    }

    public static object Dt(object v) => v is string s && ParseDate(s, out var d) ? Fmt(d) : v is DBNull ? null : v;

    static bool ToDate(object v, out DateTime d)
    {
        d = default;
        if (v is string s) return ParseDate(s, out d);
        if (v is long or double) { d = new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v)); return true; }
        return false;
    }

    public static double ToDouble(object v, string type) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) => d,
        _ => throw new SqlError($"Conversion failed when converting the value '{v}' to data type {type}.", 245)
    };

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" => "year", "qq" or "q" => "quarter", "mm" or "m" => "month", "dy" or "y" => "dayofyear",
        "dd" or "d" => "day", "wk" or "ww" => "week", "dw" or "w" => "weekday", "hh" => "hour", "mi" or "n" => "minute",
        "ss" or "s" => "second", "ms" => "millisecond", var x => x
    };

    public static object DateDiff(string part, object a, object b)
    {
        if (!ToDate(a, out var x) || !ToDate(b, out var y)) return null;
        long Ticks(long unit) => y.Ticks / unit - x.Ticks / unit;
        return Part(part) switch
        {
            "year" => y.Year - x.Year,
            "quarter" => y.Year * 4 + (y.Month - 1) / 3 - (x.Year * 4 + (x.Month - 1) / 3),
            "month" => y.Year * 12 + y.Month - (x.Year * 12 + x.Month),
            "week" => (long)(y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7,
            "hour" => Ticks(TimeSpan.TicksPerHour),
            "minute" => Ticks(TimeSpan.TicksPerMinute),
            "second" => Ticks(TimeSpan.TicksPerSecond),
            "millisecond" => Ticks(TimeSpan.TicksPerMillisecond),
            _ => Ticks(TimeSpan.TicksPerDay)
        };
    }

    public static object DateAdd(string part, object n, object d)
    {
        if (n == null || n is DBNull || !ToDate(d, out var x)) return null;
        int k = (int)ToDouble(n, "int");
        return Fmt(Part(part) switch
        {
            "year" => x.AddYears(k),
            "quarter" => x.AddMonths(3 * k),
            "month" => x.AddMonths(k),
            "week" => x.AddDays(7 * k),
            "hour" => x.AddHours(k),
            "minute" => x.AddMinutes(k),
            "second" => x.AddSeconds(k),
            "millisecond" => x.AddMilliseconds(k),
            _ => x.AddDays(k)
        });
    }

    public static object DatePart(string part, object d)
    {
        if (!ToDate(d, out var x)) return null;
        // Weekday and week always count from Sunday here, as SET DATEFIRST is ignored, while SQL
        // Server follows the session's DATEFIRST.
        return Part(part) switch
        {
            "year" => x.Year, "quarter" => (x.Month - 1) / 3 + 1, "month" => x.Month, "dayofyear" => x.DayOfYear,
            "week" => (long)DateDiff("week", Fmt(new DateTime(x.Year, 1, 1)), Fmt(x)) + 1, "weekday" => (int)x.DayOfWeek + 1,
            "hour" => x.Hour, "minute" => x.Minute, "second" => x.Second, "millisecond" => x.Millisecond, _ => x.Day
        };
    }

    /// <summary>T-SQL + when the operand types were not known beforehand: two strings join, otherwise numbers add.</summary>
    public static object Add(object a, object b)
    {
        if (a == null || b == null || a is DBNull || b is DBNull) return null;
        if (a is string s && b is string t) return s + t;
        object Num(object v) => v is string x && long.TryParse(x.Trim(), out var l) ? l : v is long ? v : ToDouble(v, "numeric");
        a = Num(a); b = Num(b);
        return a is long x && b is long y ? x + y : System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
    }

    public static object Stuff(object s, object start, object len, object repl)
    {
        if (s == null || s is DBNull || start is DBNull || len is DBNull) return null;
        string str = System.Convert.ToString(s, Inv);
        int st = (int)ToDouble(start, "int"), n = (int)ToDouble(len, "int");
        if (st < 1 || st > str.Length || n < 0) return null;
        n = Math.Min(n, str.Length - st + 1);
        return str[..(st - 1)] + (repl as string ?? "") + str[(st - 1 + n)..];
    }

    public static object Str(object x, int scale) =>
        x == null || x is DBNull ? null : Math.Round((decimal)ToDouble(x, "numeric"), scale).ToString("F" + scale, Inv);

    public static object CharIndex(object f, object s, object start)
    {
        if (f is not string a || s is not string b) return null;
        int st = Math.Max(1, start is long l ? (int)l : 1);
        // The search always ignores case here, while SQL Server's CHARINDEX follows the collation
        // of its arguments.
        return st > b.Length ? 0L : b.IndexOf(a, st - 1, StringComparison.OrdinalIgnoreCase) + 1L;
    }
}
