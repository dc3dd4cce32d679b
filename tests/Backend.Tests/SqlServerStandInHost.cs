// Test helper, not a test: starts the built SqlServerStandIn stand-in (stubs/SqlServerStandIn) on a free
// 127.0.0.1 port, waits for its "listening on" line, runs SQL through it with Microsoft.Data.SqlClient,
// and stops it on Dispose with SIGTERM, so that it also stops and removes its PostgreSQL cluster.
using System.Diagnostics;
using Microsoft.Data.SqlClient;

namespace Backend.Tests;

public sealed class SqlServerStandInHost : IDisposable
{
    private readonly Process _process;

    public int Port { get; }
    public string ConnectionString => $"Server=127.0.0.1,{Port};Database=smart;User Id=smart;Password=smart;TrustServerCertificate=True";

    public SqlServerStandInHost()
    {
        var dll = FhirApiStandInHost.StandInDll("SqlServerStandIn");
        Port = FhirApiStandInHost.FreePort();

        var ready = new TaskCompletionSource();
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var a in new[] { dll, "--port", Port.ToString() }) start.ArgumentList.Add(a);
        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null) ready.TrySetException(new InvalidOperationException("SqlServerStandIn exited before it was ready"));
            else if (e.Data.StartsWith("listening on")) ready.TrySetResult();
        };
        _process.BeginOutputReadLine();
        try
        {
            if (!ready.Task.Wait(TimeSpan.FromSeconds(120))) throw new TimeoutException("SqlServerStandIn did not get ready");
        }
        catch (Exception)
        {
            Dispose();
            throw;
        }
    }

    /// <summary>Runs a statement through the stand-in and returns the rows it affected.</summary>
    public int Execute(string sql, params SqlParameter[] parameters) => Run(sql, parameters, c => c.ExecuteNonQuery());

    /// <summary>Runs a query through the stand-in and returns the first column of its first row.</summary>
    public object Scalar(string sql, params SqlParameter[] parameters) => Run(sql, parameters, c => c.ExecuteScalar());

    private T Run<T>(string sql, SqlParameter[] parameters, Func<SqlCommand, T> run)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddRange(parameters);
        return run(command);
    }

    public void Dispose()
    {
        SqlConnection.ClearAllPools();
        if (!_process.HasExited)
        {
            using (var term = Process.Start("kill", new[] { "-TERM", _process.Id.ToString() })!) term.WaitForExit();
            if (!_process.WaitForExit(30000)) _process.Kill(true);
        }
        _process.WaitForExit();
        _process.Dispose();
    }
}
