/*
 * Checks that launching shows the hosted web view and starts the watch session and notification
 * cleanup, and that model types serialize as asserted.
 */
using System.Text.Json;
using Torveto.Models;
using Xunit;

namespace Torveto.Tests;

public class LaunchAndModelTests
{
    [Fact]
    public void LaunchShowsTheHostedControllerAndStartsSchedulerAndWatch()
    {
        using var app = new AppRun();
        app.WaitFor("window shown 390x844, root UIHostingController hosting MainViewController with WKWebView");
        // Searched from the start because these lines may be printed before the window line.
        app.WaitFor("WC session activating", fromStart: true);
        app.WaitFor("pending notifications removed", fromStart: true);
    }

    [Fact]
    public void ModelsRoundTripAsTheirCommentsSay()
    {
        var camel = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        var sent = new CollectedMessage { Id = "m1", OccurredAt = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.FromHours(8)), Tags = ["a"] };
        var json = JsonSerializer.Serialize(sent, camel);
        // Id keeps its capital letter even under the camel-case policy.
        Assert.Contains("\"Id\":\"m1\"", json);
        var back = JsonSerializer.Deserialize<CollectedMessage>(json, camel)!;
        Assert.Equal(TimeSpan.FromHours(8), back.OccurredAt.Offset);
        Assert.Equal(["a"], back.Tags);
        // Read without options: a missing Body comes back null.
        Assert.Null(JsonSerializer.Deserialize<CollectedMessage>("{\"Id\":\"x\"}")!.Body);

        var result = JsonSerializer.Serialize(new AnalysisResult { Confidence = 0.5 }, camel);
        Assert.Contains("\"confidence\":0.5", result);
        // A null Tags property is written out, not omitted.
        Assert.Contains("\"tags\":null", result);
    }
}
