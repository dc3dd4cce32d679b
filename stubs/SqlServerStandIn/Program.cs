// STAND-IN, not the real server: a small local replacement for SQL Server, for local runs and tests.
// The workers' database is SQL Server, which can't run here. This program speaks enough TDS on
// 127.0.0.1 for Microsoft.Data.SqlClient and EF Core's SqlServer provider to talk to it unchanged
// (PRELOGIN with TLS inside PRELOGIN packets, LOGIN7, SQL batches, RPC sp_executesql, transaction
// requests), rewrites the T-SQL forms the project uses into PostgreSQL (TSqlRewriter.cs) and runs
// them on a private PostgreSQL cluster made from Debian's binaries in a temporary folder, loaded
// with sql/functions.sql, sql/schema.sql and sql/seed.sql, and removed again when it exits.
// Run: dotnet run --project stubs/SqlServerStandIn -- --port 14330 [--settings <file>]
// The settings file (default: appsettings.json beside the program) holds the login User/Password.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using Npgsql;
using SqlServerStandIn;

var port = 14330;
var settingsFile = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--settings") settingsFile = args[i + 1];
}
var settings = JsonDocument.Parse(File.ReadAllText(settingsFile)).RootElement;
var login = (settings.GetProperty("User").GetString()!, settings.GetProperty("Password").GetString()!);

using var cluster = new PostgresCluster();
var stop = new ManualResetEventSlim();
AppDomain.CurrentDomain.ProcessExit += (_, _) => cluster.Dispose();
using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
using var sigHup = PosixSignalRegistration.Create(PosixSignal.SIGHUP, c => { c.Cancel = true; stop.Set(); });

var listener = new TcpListener(IPAddress.Loopback, port);
try
{
    cluster.Start();
    foreach (var file in new[] { "functions.sql", "schema.sql", "seed.sql" })
        cluster.RunFile(Path.Combine(AppContext.BaseDirectory, "sql", file));
    listener.Start();
}
catch (Exception e) when (e is InvalidOperationException or NpgsqlException or SocketException or IOException)
{
    Console.Error.WriteLine("SqlServerStandIn could not start: " + e.Message);
    return 1; // the cluster is removed on the way out
}
var certificate = TdsSession.MakeCertificate();
new Thread(() =>
{
    try
    {
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new TdsSession(client, cluster.ConnectionString, login, certificate).Run()) { IsBackground = true }.Start();
        }
    }
    catch (SocketException) { }
    catch (ObjectDisposedException) { }
}) { IsBackground = true }.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");

stop.Wait();
listener.Stop();
NpgsqlConnection.ClearAllPools();
return 0;

/// <summary>
/// A private PostgreSQL cluster in a temporary folder, on a free loopback port, with trust login for
/// the user postgres. Run as root, initdb and postgres run as the postgres user through runuser.
/// </summary>
sealed class PostgresCluster : IDisposable
{
    private readonly string _bin = (Directory.Exists("/usr/lib/postgresql") ? Directory.GetDirectories("/usr/lib/postgresql") : [])
        .OrderBy(d => int.TryParse(Path.GetFileName(d), out var v) ? v : 0).LastOrDefault() is { } version
        ? Path.Combine(version, "bin") : throw new InvalidOperationException("PostgreSQL is not installed: apt-get install -y postgresql");
    private readonly string _folder = Directory.CreateTempSubdirectory("sqlserver-standin-").FullName;
    private readonly bool _root = Environment.UserName == "root";
    private Process? _server;
    private int _disposed;

    public string ConnectionString { get; private set; } = "";
    private string Data => Path.Combine(_folder, "data");

    public void Start()
    {
        if (_root)
        {
            using var chown = Process.Start("chown", ["postgres:postgres", _folder])!;
            chown.WaitForExit();
        }
        using (var initdb = Run("initdb", "-D", Data, "-U", "postgres", "-A", "trust", "-E", "UTF8", "--locale=C", "-N"))
        {
            var log = Output(initdb);
            if (initdb.ExitCode != 0) throw new InvalidOperationException("initdb failed: " + log);
        }

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _server = Run("postgres", "-D", Data, "-p", port.ToString(), "-c", "listen_addresses=127.0.0.1",
            "-c", "unix_socket_directories=", "-c", "max_connections=250", "-c", "fsync=off", "-c", "log_min_messages=panic");
        ConnectionString = $"Host=127.0.0.1;Port={port};Username=postgres;Database=postgres;Maximum Pool Size=240";

        for (var deadline = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(100))
        {
            try
            {
                using var c = new NpgsqlConnection(ConnectionString);
                c.Open();
                return;
            }
            catch (NpgsqlException) when (DateTime.UtcNow < deadline && !_server.HasExited) { }
        }
    }

    public void RunFile(string file)
    {
        using var c = new NpgsqlConnection(ConnectionString);
        c.Open();
        using var cmd = new NpgsqlCommand(File.ReadAllText(file), c);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Starts a PostgreSQL program, as the postgres user when root; the output of all but the server is captured.</summary>
    private Process Run(string tool, params string[] args)
    {
        var exe = Path.Combine(_bin, tool);
        var start = new ProcessStartInfo(_root ? "runuser" : exe) { RedirectStandardOutput = tool != "postgres", RedirectStandardError = tool != "postgres" };
        if (_root) foreach (var a in new[] { "-u", "postgres", "--", exe }) start.ArgumentList.Add(a);
        foreach (var a in args) start.ArgumentList.Add(a);
        return Process.Start(start)!;
    }

    private static string Output(Process p)
    {
        var error = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd() + error.Result;
        p.WaitForExit();
        return output;
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
        if (_server is { HasExited: false })
        {
            // Fails harmlessly when a Ctrl+C in the terminal has already stopped the server.
            using var stopping = Run("pg_ctl", "-D", Data, "-m", "fast", "-w", "stop");
            Output(stopping);
            if (!_server.WaitForExit(10000)) _server.Kill(true);
        }
        try { Directory.Delete(_folder, true); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
