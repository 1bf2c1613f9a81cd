/*
 * Drives notification permission prompts, the page's notify and live-activity messages, and
 * reminder scheduling at launch, by typing lines at AppRun and waiting for what the host prints.
 */
using Xunit;

namespace Torveto.Tests;

public class NotificationTests
{
    [Fact]
    public void PermissionPromptShowsOncePerControllerAndAsksTheSystem()
    {
        using (var app = new AppRun(settings: ("TORVETO_NOTIFICATIONS", "notDetermined")))
        {
            // The third word of "page loaded <url> (...)" is the page URL; linking to it again
            // reloads the page so the test can check the prompt is not shown a second time.
            var page = app.WaitFor("page loaded").Split(' ')[2];
            app.WaitFor("alert \"开启提醒推送\"");
            app.Type("tap 去开启");
            app.WaitFor("alert \"“行知”想给你发送通知\"");
            app.Type("tap 允许");
            app.WaitFor("debug: [notify] authorization granted=True");
            // The next alert is expected to be the page's own "提示", not the permission prompt
            // again.
            app.Type($"link {page}", "alert again");
            app.WaitFor("alert \"提示\": again");
        }
        using (var app = new AppRun(settings: ("TORVETO_NOTIFICATIONS", "denied")))
        {
            var page = app.WaitFor("page loaded").Split(' ')[2];
            app.WaitFor("alert \"推送已关闭\"");
            app.Type("tap 好的", $"link {page}", "alert again");
            app.WaitFor("alert \"提示\": again");
            // Despite the reload, the denied notice is printed exactly once.
            Assert.Single(AppRun.Log, l => l.Contains("推送已关闭"));
        }
    }

    [Fact]
    public void NotifyDeliversNowOnlyWithATitle()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        // The first message has no title and must produce no notification.
        app.Type("{\"type\":\"notify\",\"body\":\"untitled\"}", "{\"type\":\"notify\",\"title\":\"T1\"}", "{\"type\":\"notify\",\"title\":\"T2\",\"body\":\"B2\"}");
        // The expected line holds the title, the body (empty when it is missing), then "now".
        app.WaitFor("\"T1\" \"\" now");
        app.WaitFor("\"T2\" \"B2\" now");
        Assert.False(app.Printed("untitled"));
    }

    [Fact]
    public void LiveMessagesReachTheNativeBridgeWithDefaults()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        app.Type("{\"type\":\"live-start\",\"title\":\"会议\",\"progress\":\"half\"}",
            "{\"type\":\"live-start\",\"id\":\"m1\",\"title\":\"会议\",\"subtitle\":\"A\",\"kind\":\"timer\",\"progress\":0.25}",
            "{\"type\":\"live-update\",\"id\":\"m1\",\"progress\":0.5}", "{\"type\":\"live-end\",\"id\":\"m1\"}", "{\"type\":\"live-end\",\"id\":\"m1\"}");
        // With no id, an 8-hex-digit id is made; a missing subtitle becomes "", a missing kind
        // becomes countdown, and a non-numeric progress becomes null.
        Assert.Matches("^live activity start \\{\"id\":\"[0-9a-f]{8}\",\"title\":\"会议\",\"subtitle\":\"\",\"kind\":\"countdown\",\"progress\":null\\}$", app.WaitFor("live activity start"));
        app.WaitFor("live activity start {\"id\":\"m1\",\"title\":\"会议\",\"subtitle\":\"A\",\"kind\":\"timer\",\"progress\":0.25}");
        Assert.EndsWith("\"progress\":0.5}", app.WaitFor("live activity update {\"id\":\"m1\""));
        Assert.EndsWith("\"progress\":null}", app.WaitFor("live activity end {\"id\":\"m1\""));
        // Ending the same id a second time reports no such activity.
        Assert.EndsWith("(no such activity)", app.WaitFor("live activity end {\"id\":\"m1\""));
    }

    [Fact]
    public void ReconcileSchedulesEnabledOneShotRemindersWithinTheWindow()
    {
        var now = DateTime.Now;
        // A 50-character id checks truncation: the notification id keeps only its first 40
        // characters after "torveto-".
        var longId = new string('r', 50);
        object Item(string id, DateTime at, string repeat = "once", bool enabled = true, string? note = "note")
            => new { id, title = "T-" + id, note, remindAt = at, repeat, enabled };
        // reminders.json is written before the app starts because it is read at launch.
        Directory.CreateDirectory(AppRun.Workspace);
        File.WriteAllText(Path.Combine(AppRun.Workspace, "reminders.json"), System.Text.Json.JsonSerializer.Serialize(new[]
        {
            Item("soon", now.AddHours(1)), Item(longId, now.AddMinutes(5), note: null), Item("far", now.AddDays(100)),
            Item("past", now.AddMinutes(-1)), Item("off", now.AddHours(2), enabled: false), Item("daily", now.AddHours(3), "Daily"),
        }));
        try
        {
            using var app = new AppRun();
            app.WaitFor($"notification torveto-soon \"T-soon\" \"note\" at {now.AddHours(1):yyyy-MM-dd HH:mm:ss}");
            // With a null note, the title is also used as the body.
            app.WaitFor($"notification torveto-{longId[..40]} \"T-{longId}\" \"T-{longId}\" at", fromStart: true);
            // Excluded: 100 days ahead, one minute in the past, disabled, and repeating daily.
            Assert.DoesNotContain(AppRun.Log, l => l.Contains("T-far") || l.Contains("T-past") || l.Contains("T-off") || l.Contains("T-daily"));
        }
        finally { File.Delete(Path.Combine(AppRun.Workspace, "reminders.json")); }
    }
}
