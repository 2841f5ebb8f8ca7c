// SQL Server stand-in (stubs/): the T-SQL side. Not SQL Server: it parses each batch with ScriptDom,
// rewrites only what SQLite can't take, and runs it on a SQLite file through Microsoft.Data.Sqlite.
namespace SqlServerStandIn;

/// <summary>Column types sent in COLMETADATA.</summary>
public enum SqlType { Int, BigInt, Decimal, NVarChar, DateTime, Bit, Float }

public sealed class Column
{
    public string Name;
    public SqlType Type;
    public byte Precision = 18, Scale;   // Decimal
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

public sealed class Engine
{
    public Engine(string dbPath) => throw new NotImplementedException();
    /// <summary>Runs a .sql file's text (batches split on GO) on the database: CREATE TABLE/VIEW/FUNCTION/PROCEDURE, INSERT ...</summary>
    public void LoadScript(string sqlText) => throw new NotImplementedException();
    public Session OpenSession() => throw new NotImplementedException();
}

/// <summary>One TDS connection's state: its own SQLite connection and transaction. Used by one thread at a time.</summary>
public sealed class Session : IDisposable
{
    /// <summary>Runs a batch (one or more statements); a failing statement throws SqlError (results before it are lost).</summary>
    public List<Result> Execute(string sql, IReadOnlyList<Param> parameters) => throw new NotImplementedException();
    public void Begin() => throw new NotImplementedException();
    public void Commit() => throw new NotImplementedException();
    public void Rollback() => throw new NotImplementedException();
    public bool InTransaction => throw new NotImplementedException();
    /// <summary>Reset of a pooled connection: rolls back an open transaction.</summary>
    public void Reset() => throw new NotImplementedException();
    public void Dispose() { }
}
