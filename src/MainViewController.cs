/*
 * Hosts a single WKWebView showing a presenter page served on the device, wired to native code
 * through HostBridge. ViewDidLoad builds the web view, then a hidden hint panel, then calls
 * LoadWeb. LoadWeb installs the workspace if its server script is missing, starts the local server
 * and loads its URL. Each finished navigation runs OnPageLoaded, which probes notification
 * permission and injects a floating menu button. Page messages reach OnHostMessage on the main
 * thread and are dispatched by type, while the nested delegates keep navigation on the local host
 * and turn JavaScript dialogs into native alerts.
 */
using System;
using System.Diagnostics;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;
using UserNotifications;
using WebKit;
using Torveto.Services.Meeting;

namespace Torveto
{
    public sealed class MainViewController : UIViewController
    {
        /// <summary>
        /// _web and _bridge are set once in BuildWebView, and _bridge must exist before a recording
        /// can start.
        /// </summary>
        WKWebView? _web;
        HostBridge? _bridge;

        UIView? _hintPanel;
        UILabel? _hintLabel;
        /// <summary>
        /// The hint panel, label and spinner cover the page while the workspace is being installed,
        /// and again after a boot or navigation failure.
        /// </summary>
        UIActivityIndicatorView? _spinner;

        /// <summary>
        /// Created on the first successful recording start and reused for later starts.
        /// </summary>
        RecordingHost? _recorder;

        bool _setupShown;
        bool _pageLoaded;
        /// <summary>
        /// Set while RequestRecordingStart awaits the microphone prompt and stream setup, so a
        /// second start message in that window is ignored.
        /// </summary>
        bool _recordingPermissionPending;

        // 通知授权状态只探测一次，避免每次 page ready 都反复弹/读。
        bool _notificationAlertShown;

        // 把 presenter 的 console.log/warn/error 及未捕获错误通过 host bridge 回传到原生层。
        const string JsConsoleProxy = """
(function () {
  function send(type, args) {
    try {
      var text = Array.prototype.map.call(args, function (x) {
        if (typeof x === 'string') return x;
        try { return JSON.stringify(x); } catch (e) { return String(x); }
      }).join(' ');
      if (window.webkit && window.webkit.messageHandlers && window.webkit.messageHandlers.torveto) {
        window.webkit.messageHandlers.torveto.postMessage(JSON.stringify({ type: type, message: text }));
      }
    } catch (e) { }
  }
  var log = console.log, warn = console.warn, err = console.error;
  console.log = function () { send('js-log', arguments); log.apply(console, arguments); };
  console.warn = function () { send('js-log', arguments); warn.apply(console, arguments); };
  console.error = function () { send('js-error', arguments); err.apply(console, arguments); };
  window.addEventListener('error', function (e) {
    send('js-error', [e.message + ' @' + e.filename + ':' + e.lineno]);
  });
})();
""";

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            View!.BackgroundColor = UIColor.FromRGB(0x12, 0x1A, 0x28);
            // The web view is added before the hint panel, so the panel sits above it in the view
            // hierarchy.
            BuildWebView();
            BuildHint();
            LoadWeb();
        }

        void BuildWebView()
        {
            var config = DesktopPresenterSetup.BuildConfiguration();
            _bridge = new HostBridge(dataDir: DesktopPresenterSetup.PresenterHome());
            // Bridge messages are moved onto the main thread because OnHostMessage presents alerts
            // and touches UIKit.
            _bridge.MessageReceived += json => BeginInvokeOnMainThread(() => OnHostMessage(json));
            config.UserContentController.AddScriptMessageHandler(_bridge, HostBridge.MessageName);

            // The script is injected at document start into every frame, so the console wrappers
            // are in place before any page script runs. OnHostMessage has no branch for js-log, so
            // those messages are dropped, while js-error ones go to the debug output.
            var consoleProxy = new WKUserScript(
                new NSString(JsConsoleProxy),
                WKUserScriptInjectionTime.AtDocumentStart /* 页面 <head> 之前 */,
                false);
            config.UserContentController.AddUserScript(consoleProxy);

            _web = new WKWebView(View!.Bounds, config);
            _web.BackgroundColor = UIColor.FromRGB(0x12, 0x1A, 0x28);
            _web.Opaque = false;
            // Insets are left to the page, which can read env(safe-area-inset-*) as the injected
            // menu does.
            _web.ScrollView.ContentInsetAdjustmentBehavior = UIScrollViewContentInsetAdjustmentBehavior.Never;
            _web.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;

            // Both delegates hold this controller so their callbacks can reach its methods.
            _web.NavigationDelegate = new LocalNavigationDelegate(this);
            _web.UIDelegate = new LocalUiDelegate(this);

            View!.AddSubview(_web);
        }

        void BuildHint()
        {
            _hintPanel = new UIView();
            _hintPanel.Hidden = true;
            // The panel starts hidden with a translucent black background. LoadWeb, ShowBootError
            // and OnNavigationFailed show or hide it.
            _hintPanel.BackgroundColor = UIColor.FromRGBA(0, 0, 0, 0xC0);
            View!.AddSubview(_hintPanel);

            _spinner = new UIActivityIndicatorView(UIActivityIndicatorViewStyle.Large);
            _spinner.Color = UIColor.White;
            _hintPanel.AddSubview(_spinner);

            _hintLabel = new UILabel
            {
                Text = L.Text("首次启动正在初始化…"),
                Font = UIFont.SystemFontOfSize(15, UIFontWeight.Medium),
                TextColor = UIColor.White,
                TextAlignment = UITextAlignment.Center,
            };
            _hintPanel.AddSubview(_hintLabel);
        }

        void LoadWeb()
        {
            var home = DesktopPresenterSetup.PresenterHome();
            // The workspace counts as installed only when server/server.cjs exists under the
            // presenter home; otherwise setup runs first.
            if (!System.IO.Directory.Exists(home) || !System.IO.File.Exists(System.IO.Path.Combine(home, "server", "server.cjs")))
            {
                if (_spinner != null) _spinner.StartAnimating();
                if (_hintPanel != null) _hintPanel.Hidden = false;
                // The continuation runs off the main thread, so it hops back before touching
                // views. A successful setup with a non-null result calls LoadWeb again, which
                // repeats the file check. A fault, a cancellation or a null result ends in
                // ShowBootError.
                _ = DesktopPresenterSetup.RunDailyIfNeededAsync().ContinueWith(t =>
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        if (t.IsCompletedSuccessfully && t.Result != null) LoadWeb();
                        else ShowBootError();
                    });
                });
                return;
            }

            // The local server is started before the request so the page has something to connect
            // to. If the connection fails, DidFailProvisionalNavigation reports it.
            DesktopPresenterSetup.EnsureServerStarted();
            _spinner?.StopAnimating();
            if (_hintPanel != null) _hintPanel.Hidden = true;
            var url = new NSUrl(DesktopPresenterSetup.PresenterUrl);
            // Local cache is bypassed so a reinstalled or updated workspace is not shown from
            // stale cached files.
            var request = new NSMutableUrlRequest(url)
            {
                CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData,
            };
            _web?.LoadRequest(request);
        }

        void ShowBootError()
        {
            _spinner?.StopAnimating();
            // The panel stays up with a message, so after a failed install the user sees
            // instructions instead of a blank page.
            ShowAlert("初始化失败", "未能安装工作区，请检查网络后重试。");
            if (_hintPanel != null) _hintPanel.Hidden = false;
            if (_hintLabel != null) _hintLabel.Text = "初始化失败，请重新打开 App 重试。";
        }

        internal void OnPageLoaded()
        {
            _pageLoaded = true;
            // This runs after every finished navigation, reloads included. The permission probe
            // repeats on each load until one of the notification alerts has been shown, and its
            // callback is marshalled back to the main thread.
            if (!_notificationAlertShown)
                UNUserNotificationCenter.Current.GetNotificationSettings(s => BeginInvokeOnMainThread(() => OnNotificationStatus(s.AuthorizationStatus)));

            // iOS 无原生菜单栏，改用 JS 注入一个浮动「设置」按钮
            var setupText = L.Text("设置");
            // The localized labels are spliced into single-quoted JS string literals, so they must
            // not contain a quote or a backslash. The menu is read from window.torveto.menu at tap
            // time, so items set after load still show. Tapping the dim backdrop closes the sheet.
            var script = $$"""
(function () {
  var btn = document.createElement('button');
  btn.id = 'iosMenuBtn';
  btn.textContent = '{{setupText}}';
  btn.style.cssText = 'position:fixed;top:env(safe-area-inset-top,16px);right:14px;z-index:9999;padding:7px 12px;font-size:12px;border-radius:20px;border:1px solid rgba(255,255,255,.25);background:rgba(18,26,40,.82);color:#e8eef8;cursor:pointer;';
  btn.onclick = function () {
    if (!window.torveto || !window.torveto.menu) return;
    var items = window.torveto.menu;
    var html = '<div style="padding:4px"><div style="font:600 12px system-ui;color:#8fa0b8;margin-bottom:8px;padding:0 4px">' + '{{L.Text("菜单")}}' + '</div>';
    for (var i = 0; i < items.length; i++) {
      var dis = items[i].enabled === false ? 'opacity:.45;pointer-events:none;' : '';
      html += '<button style="width:100%;text-align:left;padding:11px 14px;margin:2px 0;border:0;border-radius:10px;background:#212C44;color:#e8eef8;font:15px system-ui;' + dis + '" data-i="' + i + '">' + items[i].label + '</button>';
    }
    html += '<button style="width:100%;text-align:left;padding:11px 14px;margin:6px 0 2px;border:0;border-radius:10px;background:#d9534f;color:#fff;font:15px system-ui;" id="iosMenuCancel">' + '{{L.Text("取消")}}' + '</button></div>';
    var panel = document.createElement('div');
    panel.style.cssText = 'position:fixed;inset:0;z-index:10000;background:rgba(0,0,0,.55);display:flex;align-items:flex-end;justify-content:center;padding:0;';
    panel.innerHTML = '<div style="background:#0f1623d9;width:100%;max-width:420px;border-radius:18px 18px 0 0;padding:10px 12px calc(env(safe-area-inset-bottom,8px) + 10px);box-shadow:0 -12px 30px rgba(0,0,0,.35);">' + html + '</div>';
    document.body.appendChild(panel);
    panel.querySelectorAll('button[data-i]').forEach(function (b) {
      b.onclick = function () {
        var it = items[Number(b.getAttribute('data-i'))];
        document.body.removeChild(panel);
        if (it && it.enabled !== false && it.action) it.action();
      };
    });
    var cancel = panel.querySelector('#iosMenuCancel');
    if (cancel) cancel.onclick = function () { document.body.removeChild(panel); };
    panel.addEventListener('click', function (e) { if (e.target === panel) document.body.removeChild(panel); });
  };
  document.body.appendChild(btn);
})();
""";
            // In the $$ raw string, {{...}} is C# interpolation and single braces stay literal
            // JavaScript. Each new document gets its own button, and the evaluation result is
            // discarded. Menu items are read as label, enabled and action. An item whose enabled
            // is false is drawn dimmed and cannot be tapped, and labels are inserted into
            // innerHTML as markup.
            _ = _web?.EvaluateJavaScriptAsync(script);
        }

        void OnHostMessage(string json)
        {
            try
            {
                // A payload that is not valid JSON, or a field of the wrong JSON kind, throws into
                // the outer catch and the message is dropped. A missing type leaves type null, so
                // no branch runs.
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var data = doc.RootElement;
                var type = data.TryGetProperty("type", out var t) ? t.GetString() : null;
                if (type == "open-external" && data.TryGetProperty("url", out var url))
                {
                    OpenExternal(url.GetString() ?? "");
                }
                else if (type == "map-open")
                {
                    // 用系统地图打开当前视图区域，或按搜索关键词/坐标跳转。
                    try
                    {
                        // When region is absent, default yields an Undefined element, so the
                        // object check fails and the query or plain map branch is used.
                        var region = data.TryGetProperty("region", out var r) ? r : default;
                        if (region.ValueKind == System.Text.Json.JsonValueKind.Object &&
                            region.TryGetProperty("lat", out var lat) &&
                            region.TryGetProperty("lon", out var lon))
                        {
                            var latD = lat.GetDouble();
                            var lonD = lon.GetDouble();
                            // Invariant culture keeps a dot as the decimal separator, so lat 31.23
                            // and lon 121.47 become ?ll=31.23,121.47. A non-numeric lat throws
                            // into the inner catch and nothing opens.
                            OpenExternal($"http://maps.apple.com/?ll={latD.ToString(System.Globalization.CultureInfo.InvariantCulture)},{lonD.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                        }
                        else if (data.TryGetProperty("query", out var q) && q.GetString() is { Length: > 1 } query)
                        {
                            // A query needs at least two characters; a one-character query falls
                            // through to the plain map link. Escaping turns a space into %20.
                            var safeQ = Uri.EscapeDataString(query);
                            OpenExternal($"http://maps.apple.com/?q={safeQ}");
                        }
                        else
                        {
                            OpenExternal("http://maps.apple.com");
                        }
                    }
                    catch { }
                }
                else if (type == "share-file" && data.TryGetProperty("path", out var path))
                {
                    // The path is passed on as given, and ShareExportedFile wraps it in a file
                    // URL.
                    ShareExportedFile(path.GetString() ?? "");
                }
                else if (type == "notify")
                {
                    // A notify message without a title is ignored, and a missing body becomes an
                    // empty string.
                    var title = data.TryGetProperty("title", out var ti) ? ti.GetString() : null;
                    var body = data.TryGetProperty("body", out var bo) ? bo.GetString() : null;
                    // 通知提醒（JS 调度的到期提醒）由原生层推送为系统通知
                    if (title != null)
                        ReminderBackground.Notify(title, body ?? "");
                }
                else if (
                    type == "live-start" ||
                    type == "live-update" ||
                    type == "live-end"
                )
                {
                    // 灵动岛（WidgetKit）桥接：由原生调用 ActivityKit
                    var id = data.TryGetProperty("id", out var iv) && iv.ValueKind == System.Text.Json.JsonValueKind.String ? iv.GetString()! : Guid.NewGuid().ToString("N")[..8];
                    // A missing or non-string id is replaced by the first 8 hex characters of a
                    // new GUID. Kind defaults to countdown. Progress is passed only when it is a
                    // JSON number and is null otherwise.
                    var title = data.TryGetProperty("title", out var ti) ? ti.GetString() ?? "" : "";
                    var subtitle = data.TryGetProperty("subtitle", out var su) ? su.GetString() ?? "" : "";
                    var kind = data.TryGetProperty("kind", out var ki) ? ki.GetString() ?? "countdown" : "countdown";
                    double? progress = data.TryGetProperty("progress", out var pv) && pv.ValueKind == System.Text.Json.JsonValueKind.Number ? pv.GetDouble() : null;

                    // Anything other than live-start or live-update in this branch is live-end.
                    // The native success flags are not checked.
                    if (type == "live-start")
                    {
                        LiveActivityService.Start(id, title, subtitle, kind, progress);
                    }
                    else if (type == "live-update")
                    {
                        LiveActivityService.Update(id, title, subtitle, kind, progress);
                    }
                    else
                    {
                        LiveActivityService.End(id, title: title, subtitle: subtitle, kind: kind, progress: progress);
                    }
                }
                else if (type == "start-recording")
                {
                    RequestRecordingStart();
                }
                else if (type == "stop-recording")
                {
                    // The returned task is not awaited, and with no recorder yet the message does
                    // nothing.
                    _ = _recorder?.Stop();
                }
                else if (type == "screen-recorder-open" || type == "screen-recorder-start")
                {
                    // 屏幕录制仅用于在线会议，iOS 无调起入口，提示用户
                    ShowAlert(L.Text("提示"), L.Text("屏幕录制仅在在线会议中可用。"));
                }
                else if (type == "data-dir")
                {
                    ShowDataDir();
                }
                else if (type == "js-error")
                {
                    // A message without a message field logs an empty text.
                    Debug.WriteLine("[presenter-js-error] " + (data.TryGetProperty("message", out var m) ? m.GetString() : ""));
                }
            }
            catch
            {
                /* ignore malformed */
            }
        }

        /// <summary>
        /// Only absolute http, https and mailto URIs leave the app; anything else, such as a tel:
        /// link, is dropped without notice. What gets opened is the normalized AbsoluteUri.
        /// </summary>
        void OpenExternal(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return;
            if (!Uri.TryCreate(raw.Trim(), UriKind.Absolute, out var uri)) return;
            var scheme = uri.Scheme;
            if (scheme is not ("http" or "https" or "mailto")) return;
            var ns = new NSUrl(uri.AbsoluteUri);
            BeginInvokeOnMainThread(() =>
            {
                UIApplication.SharedApplication.OpenUrl(ns, new NSDictionary(), null);
            });
        }

        void ShareExportedFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            BeginInvokeOnMainThread(() =>
            {
                // NSUrl(path, false) makes a file URL for a path that is not a directory.
                var sheet = new UIActivityViewController(new NSObject[] { new NSUrl(path, false) }, null);
                // iPad requires popover anchor; provide minimal anchor.
                if (sheet.PopoverPresentationController != null && View != null)
                {
                    sheet.PopoverPresentationController.SourceView = View;
                    // The 1x1 rect centres the popover's anchor on the view.
                    sheet.PopoverPresentationController.SourceRect = new CGRect(View.Bounds.Width / 2, View.Bounds.Height / 2, 1, 1);
                }
                PresentViewController(sheet, true, null);
            });
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and any exception after the guard ends
        /// as an alert on the main thread. It returns at once while already recording, while a
        /// previous request is still pending, or before the bridge exists.
        /// </summary>
        async void RequestRecordingStart()
        {
            if (_recorder is { IsRecording: true } || _recordingPermissionPending || _bridge == null) return;
            _recordingPermissionPending = true;
            try
            {
                var granted = await MicAuth.TryRequestAsync();
                if (!granted)
                {
                    ShowMicDenied();
                    return;
                }
                var stream = DesktopPresenterSetup.CreateRecordingStream();
                await stream.EnsureReadyAsync();
                // The recorder is built on the first successful start with that start's stream and
                // reused afterwards.
                _recorder ??= new RecordingHost(_bridge, stream);
                await _recorder.Start();
            }
            catch (Exception ex)
            {
                BeginInvokeOnMainThread(() => ShowAlert(L.Text("录音失败"), ex.Message));
            }
            finally
            {
                // The flag is cleared in finally so a denial or failure does not block later start
                // requests.
                _recordingPermissionPending = false;
            }
        }

        void ShowMicDenied()
        {
            ShowAlert(
                L.Text("需要麦克风权限"),
                L.Text("录音转写需要访问麦克风。请在 iPhone 设置 → 行知 → 麦克风中开启，然后回到 App 重试。"));
        }

        void ShowDataDir()
        {
            var path = DesktopPresenterSetup.PresenterHome(); // 应用内沙盒路径不需脱敏
            var action = UIAlertAction.Create("OK", UIAlertActionStyle.Default, null);
            var alert = UIAlertController.Create(
                L.Text("工作区位置"),
                path,
                UIAlertControllerStyle.Alert);
            alert.AddAction(action);
            PresentViewController(alert, true, null);
        }

        void ShowAlert(string title, string message)
        {
            var action = UIAlertAction.Create("OK", UIAlertActionStyle.Default, null);
            var alert = UIAlertController.Create(title, message, UIAlertControllerStyle.Alert);
            alert.AddAction(action);
            PresentViewController(alert, true, null);
        }

        /// <summary>
        /// Shows the error together with the log and workspace folders, then leaves the hint panel
        /// showing the message over the page.
        /// </summary>
        internal void OnNavigationFailed(string message)
        {
            _spinner?.StopAnimating();
            ShowAlert(
                L.Text("工作区启动失败"),
                message + "\n\n" +
                L.TextFormat("日志：{0}", DesktopPresenterSetup.LogDir()) + "\n" +
                L.TextFormat("目录：{0}", DesktopPresenterSetup.PresenterHome()));
            if (_hintPanel != null) _hintPanel.Hidden = false;
            if (_hintLabel != null) _hintLabel.Text = message;
        }

        /// <summary>
        /// Denied shows the denied alert and NotDetermined offers to request permission. Any other
        /// status, such as authorized, returns without setting the flag, so the next page load
        /// probes again.
        /// </summary>
        void OnNotificationStatus(UNAuthorizationStatus status)
        {
            if (_notificationAlertShown) return;
            if (status == UNAuthorizationStatus.Denied)
            {
                ShowNotificationDeniedAlert();
                return;
            }
            if (status != UNAuthorizationStatus.NotDetermined) return;

            // The flag is set before presenting, so a later probe answer does not stack a second
            // prompt.
            _notificationAlertShown = true;
            BeginInvokeOnMainThread(() =>
            {
                var alert = UIAlertController.Create(
                    L.Text("开启提醒推送"),
                    ReminderBackground.NotificationEnabledHint(),
                    UIAlertControllerStyle.Alert);

                // Permission is requested only when the user taps this action; the cancel-style
                // action just dismisses the alert.
                alert.AddAction(UIAlertAction.Create(L.Text("去开启"), UIAlertActionStyle.Default, _ =>
                {
                    ReminderBackground.RequestAuthorization();
                }));
                alert.AddAction(UIAlertAction.Create(L.Text("稍后"), UIAlertActionStyle.Cancel, null));

                PresentViewController(alert, animated: true, completionHandler: null);
            });
        }

        void ShowNotificationDeniedAlert()
        {
            // Setting the flag here means a denied status is reported only once for this
            // controller.
            _notificationAlertShown = true;
            var alert = UIAlertController.Create(
                L.Text("推送已关闭"),
                ReminderBackground.NotificationEnabledHint(),
                UIAlertControllerStyle.Alert);
            alert.AddAction(UIAlertAction.Create(L.Text("好的"), UIAlertActionStyle.Cancel, null));
            PresentViewController(alert, animated: true, completionHandler: null);
        }

        internal sealed class LocalNavigationDelegate : WKNavigationDelegate
        {
            readonly MainViewController _owner;
            public LocalNavigationDelegate(MainViewController owner) { _owner = owner; }

            public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
            {
                // 仅允许加载本机 presenter；其余 URL 交给系统浏览器
                var url = navigationAction.Request.Url;
                var host = url?.Host ?? "";
                // The host must match exactly. A URL with no host, such as about:blank, yields an
                // empty string and is cancelled too. Cancelled URLs go to OpenExternal, which
                // opens only http, https and mailto ones.
                if (host == "127.0.0.1" || host == "localhost")
                {
                    decisionHandler(WKNavigationActionPolicy.Allow);
                    return;
                }
                decisionHandler(WKNavigationActionPolicy.Cancel);
                if (url != null)
                {
                    _owner.OpenExternal(url.ToString());
                }
            }

            /// <summary>
            /// This is what triggers the notification probe and the menu injection.
            /// </summary>
            public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
            {
                _owner.OnPageLoaded();
            }

            public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
            {
                // A navigation interrupted by a newer one (e.g. a reload while loading) is cancelled,
                // not failed; the newer one reports its own outcome.
                if (error?.Code == (nint)NSUrlError.Cancelled) return;
                _owner.OnNavigationFailed(error?.LocalizedDescription ?? "导航失败");
            }

            public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
            {
                // Same cancellation rule as DidFailNavigation. This path covers failures before
                // any content arrives, such as the local server not answering.
                if (error?.Code == (nint)NSUrlError.Cancelled) return;
                _owner.OnNavigationFailed(error?.LocalizedDescription ?? "无法连接本机服务");
            }
        }

        internal sealed class LocalUiDelegate : WKUIDelegate
        {
            readonly MainViewController _owner;
            public LocalUiDelegate(MainViewController owner) { _owner = owner; }

            public override void RunJavaScriptAlertPanel(WKWebView webView, string message, WKFrameInfo frame, Action completionHandler)
            {
                // WebKit waits for the completion handler, so the page's alert() stays blocked
                // until OK is tapped.
                var action = UIAlertAction.Create("OK", UIAlertActionStyle.Default, _ => completionHandler());
                var alert = UIAlertController.Create(L.Text("提示"), message, UIAlertControllerStyle.Alert);
                alert.AddAction(action);
                _owner.PresentViewController(alert, true, null);
            }

            public override void RunJavaScriptConfirmPanel(WKWebView webView, string message, WKFrameInfo frame, Action<bool> completionHandler)
            {
                // Cancel answers false and OK answers true, matching the result of confirm().
                var cancel = UIAlertAction.Create("取消", UIAlertActionStyle.Cancel, _ => completionHandler(false));
                var ok = UIAlertAction.Create("OK", UIAlertActionStyle.Default, _ => completionHandler(true));
                var alert = UIAlertController.Create(L.Text("提示"), message, UIAlertControllerStyle.Alert);
                alert.AddAction(cancel);
                alert.AddAction(ok);
                _owner.PresentViewController(alert, true, null);
            }

            [Obsolete("WKUIDelegate text input is obsolete; kept for iOS 15 compatibility.")]
            public override void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler)
            {
                var alert = UIAlertController.Create(L.Text("提示"), prompt, UIAlertControllerStyle.Alert);
                alert.AddTextField(textField =>
                {
                    textField.Text = defaultText;
                    textField.ClearButtonMode = UITextFieldViewMode.WhileEditing;
                });
                // Cancel returns the default text rather than null. OK returns the field's current
                // text and falls back to the default.
                alert.AddAction(UIAlertAction.Create(L.Text("取消"), UIAlertActionStyle.Cancel, a => completionHandler(defaultText ?? "")));
                alert.AddAction(UIAlertAction.Create("OK", UIAlertActionStyle.Default, a =>
                {
                    var tf = alert.TextFields != null && alert.TextFields.Length > 0 ? alert.TextFields[0].Text : defaultText ?? "";
                    completionHandler(tf ?? "");
                }));
                _owner.PresentViewController(alert, true, null);
            }
        }
    }
}
