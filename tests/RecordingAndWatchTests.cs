/*
 * Tests recording and watch flows using two WAV files made once per class: spoken words from
 * espeak-ng, and silence. The host lines mic, watch-audio and watch-file supply the audio, and
 * counting the .txt transcripts under the workspace's recordings folder shows what was saved.
 * Counts are compared with a value read at the start because the shared sandbox keeps files from
 * earlier tests.
 */
using Xunit;

namespace Torveto.Tests;

public class RecordingAndWatchTests
{
    static readonly string Speech = AppRun.Audio("please schedule the design review for next monday morning");
    static readonly string Silence = AppRun.Audio(null);

    /// <summary>
    /// Gives an empty array when the recordings folder does not exist yet.
    /// </summary>
    static string[] Transcripts(string prefix)
        => Directory.Exists(Path.Combine(AppRun.Workspace, "recordings"))
            ? Directory.GetFiles(Path.Combine(AppRun.Workspace, "recordings"), prefix + "*.txt") : [];

    [Fact]
    public void RecordingIsTranscribedAndSavedBesideTheAudioAndCanBeRepeated()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        var before = Transcripts("meeting-").Length;
        for (var i = 0; i < 2; i++)
        {
            app.Type($"mic {Speech}", "{\"type\":\"start-recording\"}", "sleep 0.5", "{\"type\":\"stop-recording\"}");
            // The third word of "recording stopped <path>" is the WAV path; its transcript is
            // expected at the same path with a .txt extension.
            var wav = app.WaitFor("recording stopped ").Split(' ')[2];
            app.WaitFor($"transcript saved {Path.ChangeExtension(wav, ".txt")}: ");
        }
        Assert.Equal(before + 2, Transcripts("meeting-").Length);

        app.Type($"mic {Silence}", "{\"type\":\"start-recording\"}", "sleep 0.5", "{\"type\":\"stop-recording\"}");
        // Silence is reported as no speech and adds no transcript.
        app.WaitFor("no speech");
        Assert.Equal(before + 2, Transcripts("meeting-").Length);
    }

    [Fact]
    public void RecordingFailuresShowAlerts()
    {
        using (var app = new AppRun(settings: ("TORVETO_MICROPHONE", "denied")))
        {
            app.WaitFor("script evaluated");
            app.Type("{\"type\":\"start-recording\"}");
            app.WaitFor("alert \"需要麦克风权限\"");
        }
        using (var app = new AppRun())
        {
            app.WaitFor("script evaluated");
            // A missing audio file makes recording fail with an alert.
            app.Type("mic /nonexistent.wav", "{\"type\":\"start-recording\"}");
            app.WaitFor("alert \"录音失败\"");
        }
    }

    [Fact]
    public void WatchSessionActivatesAndReactivatesAfterASwitch()
    {
        using var app = new AppRun();
        app.WaitFor("WC activation state=Activated");
        app.Type("watch-switch");
        app.WaitFor("WC watchState changed");
        // Matches only an activation line printed after the watchState change.
        app.WaitFor("WC activation state=Activated", fromStart: false);
        Assert.Contains("WC activation", File.ReadAllText(Path.Combine(DesktopPresenterSetup.LogDir(), "handoff.log")));
    }

    [Fact]
    public void LiveAudioIsTranscribedForTheWatchIncludingChunksBeforeStart()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        var before = Transcripts("watch-live-").Length;
        // Audio sent before live-start must still be transcribed.
        app.Type($"watch-audio {Speech}", "watch {\"type\":\"live-start\"}", "watch {\"type\":\"live-end\"}");
        app.WaitFor("to watch: {type: draft, text: ");
        app.WaitFor("to watch: {type: transcript, text: ");
        // With the watch unreachable, the transcript is sent through the application context
        // instead of a message.
        app.Type("watch-reachable off", "watch {\"type\":\"live-start\"}", $"watch-audio {Speech}", "watch {\"type\":\"live-end\"}");
        app.WaitFor("to watch (application context): {transcript: ");
        app.WaitFor("transcript saved");
        // Nothing sent to the watch after this mark is allowed, because this session carries only
        // silence.
        var mark = AppRun.Log.Length;
        app.Type("watch-reachable on", "watch-ask {\"type\":\"live-start\"}", $"watch-audio {Silence}", "watch {\"type\":\"live-end\"}");
        // watch-ask expects a reply, which is empty here.
        app.WaitFor("watch got reply {}");
        app.WaitFor("live transcription: no speech");
        Assert.Equal(before + 2, Transcripts("watch-live-").Length);
        Assert.DoesNotContain(AppRun.Log.Skip(mark), l => l.StartsWith("to watch"));
    }

    [Fact]
    public void WatchFileIsTranscribedAndSavedButSilenceIsNot()
    {
        using var app = new AppRun();
        app.WaitFor("script evaluated");
        // The "watch-2" prefix counts file transcripts and leaves out watch-live- ones.
        var before = Transcripts("watch-2").Length;
        app.Type($"watch-file {Speech}");
        app.WaitFor("to watch: {type: status, status: transcribing}");
        app.WaitFor("to watch: {type: transcript, text: ");
        app.WaitFor("to watch: {type: status, status: done}");
        app.Type($"watch-file {Silence}");
        app.WaitFor("watch file: no speech");
        Assert.Equal(before + 1, Transcripts("watch-2").Length);
        // The whole log holds only one transcript line, so the silent file sent none.
        Assert.Single(AppRun.Log, l => l.Contains("type: transcript"));
    }
}
