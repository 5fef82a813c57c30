using System.Net;
using System.Net.Sockets;

// Die Tests setzen XDG_DATA_HOME (= LocalApplicationData unter Linux) je Test um.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VideoWallpaper.Tests;

/// <summary>App-Daten in einem eigenen temporären Ordner, solange der Test läuft.</summary>
public sealed class TempAppData : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("vw-test-").FullName;

    public TempAppData() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);

    public void Dispose() => Directory.Delete(Root, recursive: true);
}

/// <summary>Kleiner HTTP-Server auf 127.0.0.1: liefert die hinterlegten Pfade, sonst 404.</summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, byte[]> _files;

    public int Requests { get; private set; }
    public string BaseUrl { get; }

    public LocalServer(Dictionary<string, byte[]> files)
    {
        _files = files;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            Requests++;
            if (_files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
            {
                await context.Response.OutputStream.WriteAsync(body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
