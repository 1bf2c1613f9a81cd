/*
 * Runs the app's Program.Main on a background thread, with Console input replaced by a blocking
 * queue, so tests can type lines at it and read what the host prints into Host.Log. Before start,
 * environment variables point the app at a sandbox HOME and a locally served presenter package,
 * and grant notification and microphone access; per-run settings override these. WaitFor scans the
 * shared log under its lock and moves a cursor forward, so successive waits match lines in order.
 * Environment, Console and Host.Log are process-wide, which is why test parallelization is
 * disabled for the assembly.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using ObjCRuntime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torveto.Tests;

/// <summary>
/// Launches the app through Program.Main on the stand-in host and types lines at it, as the README's
/// start command does. Each run has its own sandbox unless it shares the installed one.
/// </summary>
sealed class AppRun : IDisposable
{
    /// <summary>
    /// Built once per test process: the stubs/presenter folder is found by walking up from the
    /// build output, zipped and served over loopback.
    /// </summary>
    static readonly string Package = ServePackage();
    /// <summary>
    /// One home shared by every run that does not ask for a fresh sandbox, so installed files
    /// persist from test to test.
    /// </summary>
    static readonly string SharedHome = Directory.CreateTempSubdirectory("torveto-").FullName;
    readonly Input _in = new();
    readonly Thread _main;
    /// <summary>
    /// Index just past the last line matched without fromStart; WaitFor starts its search here.
    /// </summary>
    int _seen;

    public AppRun(bool freshSandbox = false, params (string Name, string? Value)[] settings)
    {
        var home = freshSandbox ? Directory.CreateTempSubdirectory("torveto-").FullName : SharedHome;
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("TORVETO_PRESENTER_URL", Package);
        Environment.SetEnvironmentVariable("TORVETO_NOTIFICATIONS", "authorized");
        Environment.SetEnvironmentVariable("TORVETO_MICROPHONE", "granted");
        // Applied after the defaults so they win; a null value removes the variable.
        foreach (var (name, value) in settings) Environment.SetEnvironmentVariable(name, value);
        // Cleared before Main starts so that lines from an earlier run cannot satisfy this run's
        // waits.
        lock (Host.Log) Host.Log.Clear();
        Console.SetIn(_in);
        _main = new Thread(() => Program.Main([]));
        _main.Start();
    }

    public static string Workspace => DesktopPresenterSetup.PresenterHome();

    public void Type(params string[] lines) { foreach (var line in lines) _in.Lines.Add(line); }

    /// <summary>
    /// The first printed line containing text, after the last line found (or from the start).
    /// </summary>
    public string WaitFor(string text, bool fromStart = false, int seconds = 30)
    {
        // Polls every 50 ms until the deadline. For example, with _seen at 3 and a match at index
        // 5, _seen becomes 6 and the next wait skips that line; a fromStart search leaves _seen
        // unchanged.
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            lock (Host.Log)
                for (var i = fromStart ? 0 : _seen; i < Host.Log.Count; i++)
                    if (Host.Log[i].Contains(text))
                    {
                        if (!fromStart) _seen = i + 1;
                        return Host.Log[i];
                    }
        lock (Host.Log) throw new Xunit.Sdk.XunitException($"no line with \"{text}\" in:\n{string.Join("\n", Host.Log)}");
    }

    public static string[] Log { get { lock (Host.Log) return Host.Log.ToArray(); } }

    public bool Printed(string text) => Log.Any(l => l.Contains(text));

    public void Dispose()
    {
        _in.Lines.CompleteAdding();
        _main.Join(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// A 16 kHz mono 16-bit WAV: the words spoken by espeak-ng, or two seconds of silence.
    /// </summary>
    public static string Audio(string? words)
    {
        var path = Path.Combine(Path.GetTempPath(), $"torveto-test-{Guid.NewGuid():N}.wav");
        // With no words, sox -n generates the audio and trim 0 2 keeps two seconds; either source
        // is written at 16000 Hz, one channel, 16 bits.
        var make = words == null ? "sox -n" : $"espeak-ng --stdout '{words}' | sox -t wav -";
        Process.Start("bash", ["-c", $"{make} -r 16000 -c 1 -b 16 {path} {(words == null ? "trim 0 2" : "")}"])!.WaitForExit();
        return path;
    }

    static string ServePackage()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "presenter"))) dir = Path.GetDirectoryName(dir)!;
        var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(Path.Combine(dir, "stubs", "presenter"), zip);
        // Binding port 0 lets the OS pick a free port; the probe releases it so HttpListener can
        // take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Every request gets the same zip bytes, whatever path it asks for.
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                context.Response.OutputStream.Write(zip.ToArray());
                context.Response.Close();
            }
        });
        return $"http://127.0.0.1:{port}/presenter.zip";
    }

    sealed class Input : TextReader
    {
        public readonly BlockingCollection<string> Lines = new();
        /// <summary>
        /// Blocks until a line is typed; once Dispose completes the queue and it is empty, TryTake
        /// fails and ReadLine returns null, which is end of input for Main.
        /// </summary>
        public override string? ReadLine() => Lines.TryTake(out var line, Timeout.Infinite) ? line : null;
    }
}
