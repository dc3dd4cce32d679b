// Test helper, not a test: starts the built FhirApiStandIn stand-in (stubs/FhirApiStandIn) on a free
// 127.0.0.1 port with its own temporary data folder, waits until it answers, and kills it on Dispose.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Backend.Tests;

public sealed class FhirApiStandInHost : IDisposable
{
    private readonly Process _process;

    public string BaseUrl { get; }
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "fhir-standin-" + Guid.NewGuid().ToString("N"));

    public FhirApiStandInHost()
    {
        var dll = StandInDll("FhirApiStandIn");
        var port = FreePort();
        BaseUrl = $"http://127.0.0.1:{port}";
        _process = Process.Start("dotnet", new[] { dll, "--port", port.ToString(), "--data", DataFolder })!;

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            try
            {
                http.Send(new HttpRequestMessage(HttpMethod.Get, BaseUrl + "/api/v1/fhir/templates"));
                return;
            }
            catch (Exception) when (!_process.HasExited && DateTime.UtcNow < deadline) { }
            catch (Exception e)
            {
                Dispose();
                throw new InvalidOperationException("FhirApiStandIn did not answer at " + BaseUrl, e);
            }
        }
    }

    /// <summary>The built dll of a stand-in under stubs/, built first when it is missing.</summary>
    public static string StandInDll(string name)
    {
#if DEBUG
        const string configuration = "Debug";
#else
        const string configuration = "Release";
#endif
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", name, name + ".csproj")))
            dir = dir.Parent ?? throw new InvalidOperationException($"stubs/{name} not found above " + AppContext.BaseDirectory);
        var project = Path.Combine(dir.FullName, "stubs", name);
        var dll = Path.Combine(project, "bin", configuration, "net10.0", name + ".dll");
        if (!File.Exists(dll))
        {
            using var build = Process.Start("dotnet", new[] { "build", project, "-c", configuration })!;
            build.WaitForExit();
            if (build.ExitCode != 0) throw new InvalidOperationException($"building {name} failed");
        }
        return dll;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
        if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
    }
}
