/*
 * Covers first-run install and failure, and the page's bridge messages: console relay, external
 * links, maps, sharing, information alerts, failed navigation and page dialogs.
 */
using System.Globalization;
using Xunit;

namespace Torveto.Tests;

public class WorkspaceTests
{
    [Fact]
    public void FirstRunInstallsStartsTheServerLoadsThePageAndAddsTheMenu()
    {
        // A fresh sandbox forces the presenter package to be downloaded and installed.
        using var app = new AppRun(freshSandbox: true);
        app.WaitFor("spinner started");
        app.WaitFor("page loaded http://127.0.0.1:");
        app.WaitFor("script evaluated: (function () {");
        Assert.True(File.Exists(Path.Combine(AppRun.Workspace, "server", "server.cjs")));
    }

    [Fact]
    public async Task InstallFailureShowsTheBootError()
    {
        // Port 1 on loopback makes the package download fail.
        using (var app = new AppRun(freshSandbox: true, ("TORVETO_PRESENTER_URL", "http://127.0.0.1:1/none.zip")))
        {
            app.WaitFor("alert \"初始化失败\"");
            app.WaitFor("label \"初始化失败，请重新打开 App 重试。\"");
        }
        Environment.SetEnvironmentVariable("TORVETO_PRESENTER_URL", null);
        // With no package URL set, the daily run yields null.
        Assert.Null(await DesktopPresenterSetup.RunDailyIfNeededAsync());
    }

    [Fact]
    public void ConsoleRelayLogsErrorsOnlyAndDropsMalformedMessages()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        // js-log is not logged, and the malformed line is dropped without stopping the message
        // that follows it.
        app.Type("{\"type\":\"js-log\",\"message\":\"quiet\"}", "{bad json", "{\"type\":\"js-error\",\"message\":\"boom\"}");
        app.WaitFor("debug: [presenter-js-error] boom");
        Assert.False(app.Printed("quiet"));
    }

    [Fact]
    public void ExternalLinksOpenBySchemeAndLoopbackPagesStay()
    {
        using var app = new AppRun();
        var page = app.WaitFor("page loaded").Split(' ')[2];
        // The ftp and blank URLs are ignored, and the space in the https URL is percent-encoded.
        // The mailto link is cancelled in the view and opened externally, while the loopback page
        // stays in the view even though it returns 404.
        app.Type("{\"type\":\"open-external\",\"url\":\"ftp://example.org/f\"}", "{\"type\":\"open-external\",\"url\":\" \"}",
            "{\"type\":\"open-external\",\"url\":\"https://example.org/a b\"}", "link mailto:team@example.org", $"link {page}x");
        // Awaited first; the other lines are then searched from the start of the log.
        app.WaitFor($"page loaded {page}x (404");
        app.WaitFor("open URL https://example.org/a%20b", fromStart: true);
        app.WaitFor("navigation cancelled mailto:team@example.org", fromStart: true);
        app.WaitFor("open URL mailto:team@example.org", fromStart: true);
        Assert.False(app.Printed("ftp:"));
    }

    [Fact]
    public void MapOpenPrefersRegionThenQueryThenHome()
    {
        // de-DE writes decimals with commas; the URL must still use dots. The default culture also
        // applies to the thread AppRun starts.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            using var app = new AppRun();
            app.WaitFor("script evaluated");
            app.Type("{\"type\":\"map-open\",\"region\":{\"lat\":48.85,\"lon\":2.35},\"query\":\"x y\"}",
                "{\"type\":\"map-open\",\"query\":\"Café & Bar\"}", "{\"type\":\"map-open\",\"query\":\"a\"}");
            // region wins over query.
            app.WaitFor("open URL http://maps.apple.com/?ll=48.85,2.35");
            // The query is percent-encoded as UTF-8: é becomes %C3%A9, & becomes %26 and the space
            // becomes %20.
            app.WaitFor("open URL http://maps.apple.com/?q=Caf%C3%A9%20%26%20Bar");
            // The query "a" falls back to the bare home URL.
            Assert.EndsWith("open URL http://maps.apple.com/", app.WaitFor("open URL"));
        }
        finally { CultureInfo.DefaultThreadCurrentCulture = null; }
    }

    [Fact]
    public void ShareSheetAndInformationAlerts()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        // An empty path opens no share sheet.
        app.Type("{\"type\":\"share-file\",\"path\":\"\"}", "{\"type\":\"share-file\",\"path\":\"/tmp/report.pdf\"}");
        app.WaitFor("share sheet file:///tmp/report.pdf");
        app.Type("tap Close", "{\"type\":\"screen-recorder-start\"}");
        app.WaitFor("alert \"提示\": 屏幕录制仅在在线会议中可用。 [OK]");
        app.Type("tap OK", "{\"type\":\"data-dir\"}");
        app.WaitFor($"alert \"工作区位置\": {AppRun.Workspace} [OK]");
        Assert.Single(AppRun.Log, l => l.Contains("share sheet"));
    }

    [Fact]
    public void FailedNavigationShowsTheLogAndWorkspaceFolders()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        // Linking the presenter URL twice cancels the first load, and that cancellation must not
        // raise the failure alert.
        app.Type($"link {DesktopPresenterSetup.PresenterUrl}", $"link {DesktopPresenterSetup.PresenterUrl}");
        app.WaitFor("page cancelled");
        app.Type("link http://127.0.0.1:1/");
        app.WaitFor("page failed http://127.0.0.1:1/");
        app.WaitFor($"alert \"工作区启动失败\": ");
        Assert.Single(AppRun.Log, l => l.Contains("工作区启动失败"));
        // The failure alert text names both the log folder and the workspace folder.
        Assert.True(app.Printed($"日志：{DesktopPresenterSetup.LogDir()} / 目录：{AppRun.Workspace}"));
    }

    [Fact]
    public void PageDialogsReturnWhatTheUserChose()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        app.Type("alert hi", "tap OK");
        app.WaitFor("page alert closed");
        app.Type("confirm sure?", "tap 取消", "confirm sure?", "tap OK");
        app.WaitFor("page confirm returned False");
        app.WaitFor("page confirm returned True");
        // "prompt text|default": cancelling returns the default "anon", not the typed "Li".
        app.Type("prompt name?|anon", "type Mei", "tap OK", "prompt name?|anon", "type Li", "tap 取消");
        app.WaitFor("alert \"提示\": name? [取消 | OK] field \"anon\"");
        app.WaitFor("page prompt returned \"Mei\"");
        app.WaitFor("page prompt returned \"anon\"");
    }
}
