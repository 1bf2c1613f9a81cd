/*
 * Connects the phone app to the paired watch over WatchConnectivity. Start activates the default
 * session with the shared instance as its delegate, and the deactivation and watch-state callbacks
 * reactivate it. Incoming dictionaries go to HandleMessage, raw message data goes to HandleAudio,
 * and received files go to TranscribeAsync without awaiting. Text and status go back to the watch
 * through SendToWatch and NotifyWatch, which both take the session as a parameter rather than
 * reading _session.
 */
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Foundation;
using Torveto.Services.Meeting;
using WatchConnectivity;

namespace Torveto;

/// <summary>手机 WatchConnectivity 桥。转写只走 Speech/本机转写（SpeechTranscriber·
/// Apple SpeechAnalyzer · iOS 26+），Apple Intelligence 离线只补全（Foundation-Intelligence-AI
/// 分支）——与 Android 手机端一致、转写引擎同一条路。录音用 AVAudioRecorder（稳）而非 AVAudioEngine
/// （噪声主因 + 崩）；无识别文本则不出不存（决策回归 2026-06-24，旧版 WhisperKit 已拆）。
/// 兼容 watchOS 18（不能强依赖 iOS 26 SpeechTranscriber）。手机=总模型·看文字+播报。</summary>
public sealed partial class WatchBridge : WCSessionDelegate
{
    /// <summary>
    /// There is one shared instance because the session holds a single delegate, and Start must be
    /// called on this object.
    /// </summary>
    public static readonly WatchBridge Instance = new();

    WCSession? _session;

    // 手机端实时转写：把收到的手表 PCM 直接送本机 SpeechTranscriber 转写，
    // 再把「手机端识别文本」回推手表（与 Android 手机一致；手表自身不转写）。
    // _live* 字段由 WC 线程 + livePump 线程并发读写，统一锁 _liveGate；
    // session/channel 一并做成局部变量传入闭包，避免 livePump 读 _session/_liveAudio 时被
    // WC 回调改写而把「当前会话」抓错。
    readonly object _liveGate = new();
    readonly StringBuilder _liveFinal = new();
    Channel<byte[]>? _liveAudio;
    Task? _livePump;
    readonly List<byte[]> _pendingLive = new();    // channel 建好前先到的片段（锁内操作）
    string _livePartial = "";

    public void Start()
    {
        // Without WatchConnectivity support, Start returns early and _session stays null.
        if (!WCSession.IsSupported) return;
        _session = WCSession.DefaultSession;
        _session.Delegate = this;
        // The delegate is assigned before activation so that ActivationDidComplete is delivered
        // here.
        _session.ActivateSession();
    }

    /// <summary>
    /// This only logs the outcome; a failed activation is not retried here.
    /// </summary>
    public override void ActivationDidComplete(WCSession session, WCSessionActivationState activationState, NSError? error)
        => Services.HandoffLog.Note($"WC activation state={activationState} reachable={session.Reachable} watchInstalled={session.WatchAppInstalled} paired={session.Paired}" + (error is null ? "" : " err=" + error.LocalizedDescription));

    /// <summary>
    /// Reactivating right away lets the session attach to a newly selected watch instead of staying
    /// inactive.
    /// </summary>
    public override void DidDeactivate(WCSession session) => session.ActivateSession();

    // 配对 / 手表端 app 安装状态变化：手表端常因装/迁 app 变化 invalidate。让旧会话失效 + 自动激活，
    // 避免单次失败后会话永久失效（曾因手机 app 重装/换签而断）。
    public override void SessionWatchStateDidChange(WCSession session)
    {
        Services.HandoffLog.Note($"WC watchState changed installed={session.WatchAppInstalled} paired={session.Paired} reachable={session.Reachable}");
        session.ActivateSession();
    }

    public override void DidReceiveMessage(WCSession session, NSDictionary<NSString, NSObject> message)
        => HandleMessage(session, message);

    public override void DidReceiveMessage(WCSession session, NSDictionary<NSString, NSObject> message, WCSessionReplyHandler replyHandler)
    {
        // The message is handled before the empty reply is sent.
        HandleMessage(session, message);
        // 手表等回复，否则它的发送会超时报错
        replyHandler(new NSDictionary<NSString, NSObject>());
    }

    // 实现基类虚拟方法 [Export("session:didReceiveMessageData:")]：binding 的 `new` 重声明没有 trampoline，
    // 基类 callback_48 转发不到 C#，手表实时转写直接丢包。
    public override void DidReceiveMessageData(WCSession session, NSData data) => HandleAudio(session, data);

    // 手机端转写：把「手机端识别文本」推手表（"transcript" / "draft"）；
    // 手表不可达时退回 applicationContext。
    static void SendToWatch(WCSession session, string type, string text)
    {
        var payload = new NSMutableDictionary<NSString, NSObject>();
        payload[(NSString)"type"] = new NSString(type);
        payload[(NSString)"text"] = new NSString(text);
        // When the watch is unreachable, the text is stored under the "transcript" key only and
        // the type is dropped. Each update replaces the previous context, so only the newest text
        // survives.
        if (session.Reachable)
            session.SendMessage(payload, null, err =>
                Services.HandoffLog.Note($"WC sendMessage({type}) err=" + (err is null ? "nil" : err.LocalizedDescription)));
        else
        {
            var ctx = new NSMutableDictionary<NSString, NSObject>();
            ctx[(NSString)"transcript"] = new NSString(text);
            session.UpdateApplicationContext(ctx, out _);
            Services.HandoffLog.Note($"WC background fallback({type}) via applicationContext");
        }
    }

    public override void DidReceiveFile(WCSession session, WCSessionFile file)
    {
        var path = file.FileUrl?.Path;
        if (path is null) return;
        // The call is fire-and-forget: the callback returns at once and exceptions from the task
        // are not observed here.
        _ = TranscribeAsync(session, path);
    }

    // 手机向手表回执处理状态。
    static void NotifyWatch(WCSession session, string status)
    {
        var payload = new NSMutableDictionary<NSString, NSObject>();
        payload[(NSString)"type"] = new NSString("status");
        payload[(NSString)"status"] = new NSString(status);
        // Unlike SendToWatch, there is no applicationContext fallback, so an unreachable watch
        // gets no status.
        if (session.Reachable)
            session.SendMessage(payload, null, err =>
                Services.HandoffLog.Note($"WC Notify(status={status}) err=" + (err is null ? "nil" : err.LocalizedDescription)));
    }
}
