// Stand-in for Apple's WebKit (stubs/): only the types and members the app calls. No JavaScript runs
// here: a load asks the navigation delegate, fetches the URL over HTTP and reports the outcome; the
// page's messages and dialogs come from the host's typed lines.
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace WebKit;

public class WKWebViewConfiguration : NSObject { public WKUserContentController UserContentController { get; set; } = new(); }

public class WKUserContentController : NSObject
{
    internal readonly Dictionary<string, WKScriptMessageHandler> Handlers = new();
    public void AddScriptMessageHandler(WKScriptMessageHandler scriptMessageHandler, string name) => Handlers[name] = scriptMessageHandler;
    /// <summary>
    /// WebKit injects this user script into each page at its injection time, but this stub ignores
    /// it.
    /// </summary>
    public void AddUserScript(WKUserScript userScript) { }
}

public abstract class WKScriptMessageHandler : NSObject
{
    public abstract void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
}

public sealed class WKScriptMessage(NSObject body) : NSObject { public NSObject Body { get; } = body; }

public enum WKUserScriptInjectionTime { AtDocumentStart, AtDocumentEnd }

public sealed class WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly) : NSObject;

public enum WKNavigationActionPolicy { Cancel, Allow }

public sealed class WKNavigationAction(NSUrlRequest request) : NSObject { public NSUrlRequest Request { get; } = request; }

public sealed class WKNavigation : NSObject;

public sealed class WKFrameInfo : NSObject;

public class WKNavigationDelegate : NSObject
{
    public virtual void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        => decisionHandler(WKNavigationActionPolicy.Allow);
    public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
    public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
    public virtual void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
}

public class WKUIDelegate : NSObject
{
    public virtual void RunJavaScriptAlertPanel(WKWebView webView, string message, WKFrameInfo frame, Action completionHandler) => completionHandler();
    public virtual void RunJavaScriptConfirmPanel(WKWebView webView, string message, WKFrameInfo frame, Action<bool> completionHandler) => completionHandler(false);
    public virtual void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler) => completionHandler(defaultText);
}

public class WKWebView(CGRect frame, WKWebViewConfiguration configuration) : UIView(frame)
{
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    CancellationTokenSource? _loading;

    public WKWebViewConfiguration Configuration { get; } = configuration;
    public bool Opaque { get; set; } = true;
    public UIScrollView ScrollView { get; } = new();
    public WKNavigationDelegate? NavigationDelegate { get; set; }
    public WKUIDelegate? UIDelegate { get; set; }

    public WKNavigation? LoadRequest(NSUrlRequest request)
    {
        Host.Web = this;
        Navigate(request);
        // This stub always returns null, whereas WebKit returns a WKNavigation object that
        // identifies the load.
        return null;
    }

    public Task<NSObject> EvaluateJavaScriptAsync(string javascript)
    {
        Host.Print($"script evaluated: {javascript.Trim().Split('\n')[0]} ({javascript.Length} chars)");
        // This stub runs no script and always returns an empty string, whereas WebKit evaluates
        // the script in the page and returns its value.
        return Task.FromResult<NSObject>(new NSString(""));
    }

    internal void Navigate(NSUrlRequest request)
    {
        var decide = NavigationDelegate ?? new WKNavigationDelegate();
        decide.DecidePolicy(this, new WKNavigationAction(request), policy =>
        {
            if (policy == WKNavigationActionPolicy.Allow) _ = FetchAsync(request.Url);
            else Host.Print($"navigation cancelled {request.Url}");
        });
    }

    async Task FetchAsync(NSUrl url)
    {
        var navigation = new WKNavigation();
        // 新的导航打断仍在加载的上一个，后者以 NSURLErrorCancelled 失败
        _loading?.Cancel();
        var loading = _loading = new CancellationTokenSource();
        try
        {
            using var response = await Http.GetAsync(url.ToString(), loading.Token);
            var body = await response.Content.ReadAsStringAsync(loading.Token);
            Host.Print($"page loaded {url} ({(int)response.StatusCode}, {body.Length} chars)");
            NavigationDelegate?.DidFinishNavigation(this, navigation);
        }
        catch (OperationCanceledException) when (loading.IsCancellationRequested)
        {
            Host.Print($"page cancelled {url}");
            NavigationDelegate?.DidFailProvisionalNavigation(this, navigation, new NSError("cancelled", (nint)NSUrlError.Cancelled));
        }
        catch (Exception e)
        {
            Host.Print($"page failed {url}: {e.Message}");
            NavigationDelegate?.DidFailProvisionalNavigation(this, navigation, new NSError(e.Message));
        }
    }

    /// <summary>The page posts a message body to each of its script message handlers.</summary>
    internal void Post(string body)
    {
        var controller = Configuration.UserContentController;
        // This stub hands the message to every registered handler, whereas WebKit delivers it only
        // to the handler whose name the page posts to.
        foreach (var handler in controller.Handlers.Values)
            handler.DidReceiveScriptMessage(controller, new WKScriptMessage(new NSString(body)));
    }
}
