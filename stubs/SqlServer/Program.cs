// SQL Server stand-in (stubs/): the program. Not SQL Server: it loads the .sql files given on a new SQLite
// database file (or opens the existing one) and serves it over TDS on 127.0.0.1, one thread per connection.
// Usage: SqlServer --db <file> [--port 14330] [file.sql ...]
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

string db = null;
int port = 14330;
var scripts = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--db") db = args[++i];
    else if (args[i] == "--port") port = int.Parse(args[++i]);
    else scripts.Add(args[i]);
}
if (db == null)
{
    Console.Error.WriteLine("usage: SqlServer --db <file> [--port 14330] [file.sql ...]");
    return 2;
}
if (scripts.Count > 0)
    foreach (var f in new[] { db, db + "-wal", db + "-shm" })
        File.Delete(f);
var engine = new Engine(db);
foreach (var f in scripts)
{
    try { engine.LoadScript(File.ReadAllText(f)); }
    catch (Exception e)
    {
        Console.Error.WriteLine(f + ": " + e.Message);
        return 1;
    }
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() =>
    {
        try
        {
            using var session = engine.OpenSession();
            new TdsConnection(client, session).Run();
        }
        catch (Exception e) { Console.Error.WriteLine("connection: " + e.Message); }
        finally { client.Close(); }
    }) { IsBackground = true }.Start();
}
