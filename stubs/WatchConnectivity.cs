// Stand-in for Apple's WatchConnectivity (stubs/): only the types and members the app calls. The paired
// watch is played by the host's typed lines; what the phone sends to it is printed.
using System.Text.Json;
using Foundation;
using ObjCRuntime;

namespace WatchConnectivity;

public enum WCSessionActivationState { NotActivated, Inactive, Activated }

public delegate void WCSessionReplyHandler(NSDictionary<NSString, NSObject> replyMessage);

public sealed class WCSessionFile(NSUrl fileUrl) : NSObject { public NSUrl? FileUrl { get; } = fileUrl; }

public abstract class WCSessionDelegate : NSObject
{
    public virtual void ActivationDidComplete(WCSession session, WCSessionActivationState activationState, NSError? error) { }
    public virtual void DidDeactivate(WCSession session) { }
    public virtual void SessionWatchStateDidChange(WCSession session) { }
    public virtual void DidReceiveMessage(WCSession session, NSDictionary<NSString, NSObject> message) { }
    public virtual void DidReceiveMessage(WCSession session, NSDictionary<NSString, NSObject> message, WCSessionReplyHandler replyHandler) { }
    public virtual void DidReceiveMessageData(WCSession session, NSData messageData) { }
    public virtual void DidReceiveFile(WCSession session, WCSessionFile file) { }
}

public sealed class WCSession : NSObject
{
    const int ChunkBytes = 16000; // 0.5 s of 16 kHz mono 16-bit PCM

    /// <summary>
    /// This is always true here, while WatchConnectivity gives false on devices that cannot pair a
    /// watch, such as iPad.
    /// </summary>
    public static bool IsSupported => true;
    public static WCSession DefaultSession { get; } = new();

    public WCSessionDelegate? Delegate { get; set; }
    public bool Reachable { get; private set; } = true;
    /// <summary>
    /// Both are fixed at true here, while WatchConnectivity reports whether a watch is paired and
    /// the watch app is installed.
    /// </summary>
    public bool Paired => true;
    public bool WatchAppInstalled => true;

    /// <summary>Activation completes on a background thread.</summary>
    public void ActivateSession()
    {
        Host.Print("WC session activating");
        ThreadPool.QueueUserWorkItem(_ => Delegate?.ActivationDidComplete(this, WCSessionActivationState.Activated, null));
    }

    /// <summary>
    /// Nothing reaches a watch and the reply handler is never called here, while WatchConnectivity
    /// delivers the message and passes the counterpart's reply to the handler.
    /// </summary>
    public void SendMessage(NSDictionary<NSString, NSObject> message, WCSessionReplyHandler? replyHandler, Action<NSError> errorHandler)
    {
        if (!Reachable) { errorHandler(new NSError("Watch app is not reachable.")); return; }
        Host.Print($"to watch: {message}");
    }

    public bool UpdateApplicationContext(NSDictionary<NSString, NSObject> applicationContext, out NSError? error)
    {
        error = null;
        Host.Print($"to watch (application context): {applicationContext}");
        return true;
    }

    /// <summary>A typed line from the watch: watch JSON, watch-ask JSON, watch-audio FILE, watch-file FILE, watch-reachable on|off, watch-switch.</summary>
    internal void Typed(string line)
    {
        var (verb, arg) = line.IndexOf(' ') is var i and > 0 ? (line[..i], line[(i + 1)..]) : (line, "");
        if (verb is "watch" or "watch-ask")
        {
            var message = new NSMutableDictionary<NSString, NSObject>();
            foreach (var p in JsonDocument.Parse(arg).RootElement.EnumerateObject())
                message[new NSString(p.Name)] = new NSString(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.GetRawText());
            // watch-ask：手表发送时带回复处理，等手机回复
            if (verb == "watch") Delegate?.DidReceiveMessage(this, message);
            else Delegate?.DidReceiveMessage(this, message, reply => Host.Print($"watch got reply {reply}"));
        }
        else if (verb == "watch-audio")
        {
            var wav = File.ReadAllBytes(arg);
            var data = wav.AsSpan().IndexOf("data"u8) + 8;
            var chunks = 0;
            for (var at = data; at < wav.Length; at += ChunkBytes, chunks++)
                Delegate?.DidReceiveMessageData(this, NSData.FromArray(wav[at..Math.Min(wav.Length, at + ChunkBytes)]));
            Host.Print($"watch streamed {chunks} audio chunks");
        }
        else if (verb == "watch-file")
        {
            // 系统把传来的文件放进收件箱，代理返回后即删除
            var inbox = Path.Combine(Path.GetTempPath(), $"wc-inbox-{Guid.NewGuid():N}{Path.GetExtension(arg)}");
            File.Copy(arg, inbox);
            Host.Print($"watch transferred {Path.GetFileName(arg)}");
            try { Delegate?.DidReceiveFile(this, new WCSessionFile(new NSUrl(inbox, false))); }
            finally { File.Delete(inbox); }
        }
        else if (verb == "watch-reachable")
        {
            Reachable = arg == "on";
            Host.Print($"watch reachable {Reachable}");
        }
        else if (verb == "watch-switch")
        {
            // 换表：旧会话失效，手表状态随之变化
            Delegate?.DidDeactivate(this);
            Delegate?.SessionWatchStateDidChange(this);
        }
        else Host.Print($"not understood: {line}");
    }
}
