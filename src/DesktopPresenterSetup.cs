using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using WebKit;
using Torveto.Services.Meeting;

namespace Torveto;

/// <summary>
/// Installs the workspace (a web app with its own Node server) into Documents/presenter and runs
/// its server on the loopback address.
/// </summary>
public static class DesktopPresenterSetup
{
    static readonly object _gate = new();
    static Process? _server;
    static int _port;

    public static string PresenterUrl => $"http://127.0.0.1:{_port}/";

    public static string PresenterHome()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "presenter");

    public static string LogDir() => Path.Combine(PresenterHome(), "logs");

    public static WKWebViewConfiguration BuildConfiguration()
        => new() { UserContentController = new WKUserContentController() };

    /// <summary>
    /// When server/server.cjs is missing, downloads the workspace package (a zip) from the setting
    /// TORVETO_PRESENTER_URL and extracts it. Returns the workspace folder, or null on any failure.
    /// </summary>
    public static async Task<string?> RunDailyIfNeededAsync()
    {
        var home = PresenterHome();
        var entry = Path.Combine(home, "server", "server.cjs");
        try
        {
            if (File.Exists(entry)) return home;
            var url = Environment.GetEnvironmentVariable("TORVETO_PRESENTER_URL");
            if (string.IsNullOrWhiteSpace(url)) return null;
            using var http = new HttpClient();
            var zip = await http.GetByteArrayAsync(url).ConfigureAwait(false);
            ZipFile.ExtractToDirectory(new MemoryStream(zip), home, overwriteFiles: true);
            return File.Exists(entry) ? home : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Starts the workspace server once per run of the app, its output appended to
    /// LogDir()/server.log, and returns once it accepts connections. It ends when the app ends.
    /// </summary>
    public static void EnsureServerStarted()
    {
        lock (_gate)
        {
            if (_server != null) return;
            // 每次运行取一个空闲的本机端口
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Directory.CreateDirectory(LogDir());
            var log = Path.Combine(LogDir(), "server.log");
            var logGate = new object();
            var psi = new ProcessStartInfo("node", "server/server.cjs")
            {
                WorkingDirectory = PresenterHome(),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.Environment["PORT"] = _port.ToString();
            Process server;
            try
            {
                server = Process.Start(psi)!;
            }
            catch (Exception ex)
            {
                // 起不来时页面加载失败，由导航失败提示带出日志目录
                File.AppendAllText(log, $"start failed: {ex.Message}\n");
                return;
            }
            DataReceivedEventHandler append = (_, e) =>
            {
                if (e.Data != null) lock (logGate) File.AppendAllText(log, e.Data + "\n");
            };
            server.OutputDataReceived += append;
            server.ErrorDataReceived += append;
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { server.Kill(entireProcessTree: true); } catch { }
            };
            _server = server;

            // 等端口可连，最多 15 秒
            for (var i = 0; i < 150 && !server.HasExited; i++)
            {
                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, _port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    /// <summary>
    /// A recorder for meeting audio in the workspace's recordings folder.
    /// </summary>
    public static RecordingStream CreateRecordingStream() => new(Path.Combine(PresenterHome(), "recordings"));
}
