// Stand-in for Apple's runtime and the iOS host (stubs/): the main-thread queue, the device log that
// tests read, the user's earlier answers as settings, and the typed lines that play the user, the page
// and the watch. Not Apple's code; only what the app needs to run here.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using AVFoundation;
using UIKit;
using WatchConnectivity;
using WebKit;

namespace ObjCRuntime;

public static class Host
{
    /// <summary>Every line the device printed, in order.</summary>
    public static readonly List<string> Log = new();

    static BlockingCollection<Action> _queue = new();
    static Thread? _main;
    internal static readonly CoreGraphics.CGRect Screen = new(0, 0, 390, 844);
    internal static WKWebView? Web;
    internal static UIViewController? Presented;

    delegate void NativePrint(string line);
    static readonly NativePrint _nativePrint = Print;
    [DllImport("__Internal")] static extern void torveto_stub_set_printer(NativePrint print);

    public static void Print(string line)
    {
        lock (Log) Log.Add(line);
        Console.WriteLine(line);
    }

    internal static string Setting(string name, string fallback)
        => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

    internal static void Post(Action action)
    {
        try { _queue.Add(action); } catch (InvalidOperationException) { } // 应用已结束
    }

    internal static void Invoke(Action action)
    {
        if (Thread.CurrentThread == _main) { action(); return; }
        using var done = new ManualResetEventSlim();
        Post(() => { try { action(); } finally { done.Set(); } });
        done.Wait();
    }

    /// <summary>Runs the app: launch on the main queue, then one typed line at a time until end of input.</summary>
    internal static void Run(Action launch)
    {
        var queue = _queue = new BlockingCollection<Action>();
        _main = Thread.CurrentThread;
        Presented = null;
        SynchronizationContext.SetSynchronizationContext(new MainContext());
        if (!Trace.Listeners.OfType<DebugLog>().Any()) Trace.Listeners.Add(new DebugLog());
        try { torveto_stub_set_printer(_nativePrint); } catch (DllNotFoundException) { }
        Post(launch);
        new Thread(() =>
        {
            while (Console.In.ReadLine() is { } line)
            {
                line = line.Trim();
                try
                {
                    if (line.StartsWith("sleep ")) Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line[6..], CultureInfo.InvariantCulture)));
                    // 手表回调走 WatchConnectivity 自己的串行队列（这里即读入线程）
                    else if (line.StartsWith("watch")) WCSession.DefaultSession.Typed(line);
                    else Post(() => Typed(line));
                }
                catch (Exception e) { Print($"bad line \"{line}\": {e.Message}"); }
            }
            Post(queue.CompleteAdding);
        }) { IsBackground = true }.Start();
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); } catch (Exception e) { Print("unhandled: " + e); }
        }
    }

    static void Typed(string line)
    {
        var (verb, arg) = line.IndexOf(' ') is var i and > 0 ? (line[..i], line[(i + 1)..]) : (line, "");
        var web = Web;
        if (line.StartsWith('{')) web?.Post(line);
        else if (verb == "link") web?.Navigate(new Foundation.NSUrlRequest(new Foundation.NSUrl(arg)));
        else if (verb is "alert" or "confirm" or "prompt" && web?.UIDelegate is { } ui)
        {
            var frame = new WKFrameInfo();
            if (verb == "alert") ui.RunJavaScriptAlertPanel(web, arg, frame, () => Print("page alert closed"));
            else if (verb == "confirm") ui.RunJavaScriptConfirmPanel(web, arg, frame, ok => Print($"page confirm returned {ok}"));
            else
            {
                // prompt 问题|默认值
                var parts = arg.Split('|', 2);
                ui.RunJavaScriptTextInputPanel(web, parts[0], parts.Length > 1 ? parts[1] : "", frame, s => Print($"page prompt returned \"{s}\""));
            }
        }
        else if (verb == "tap") Tap(arg);
        else if (verb == "type" && Presented is UIAlertController { TextFields.Length: > 0 } typing) typing.TextFields[0].Text = arg;
        else if (verb == "mic") AVAudioRecorder.Microphone = arg;
        else Print($"not understood: {line}");
    }

    internal static void Present(UIViewController vc, Action? completion)
    {
        if (Presented != null)
        {
            Print($"not presented, already presenting: {vc.Describe()}");
            return;
        }
        Presented = vc;
        Print(vc.Describe());
        completion?.Invoke();
    }

    static void Tap(string title)
    {
        if (Presented is UIAlertController alert)
        {
            var action = alert.Actions.FirstOrDefault(a => a.Title == title);
            if (action == null) { Print($"no button \"{title}\""); return; }
            Presented = null;
            Print($"tapped \"{title}\"");
            action.Handler?.Invoke(action);
        }
        else if (Presented != null)
        {
            Presented = null;
            Print("sheet dismissed");
        }
    }

    sealed class MainContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => Host.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
    }

    sealed class DebugLog : TraceListener
    {
        public override void Write(string? message) => Print("debug: " + message);
        public override void WriteLine(string? message) => Print("debug: " + message);
    }
}
