using WebKit;

namespace Torveto;

/// <summary>
/// The page's script message handler: the page posts JSON strings to
/// window.webkit.messageHandlers.torveto.
/// </summary>
public sealed class HostBridge : WKScriptMessageHandler
{
    public const string MessageName = "torveto";

    public HostBridge(string dataDir) { DataDir = dataDir; }

    /// <summary>
    /// The workspace folder; recordings and their transcripts are saved under it.
    /// </summary>
    public string DataDir { get; }

    /// <summary>
    /// Raised with each message body, the JSON string the page posted.
    /// </summary>
    public event Action<string>? MessageReceived;

    public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        => MessageReceived?.Invoke(message.Body.ToString() ?? "");
}
