// Stand-in for Apple's AVFoundation (stubs/): only the types and members the app calls. The microphone
// permission is the setting TORVETO_MICROPHONE (granted or denied); the recorder records what the typed
// `mic FILE` line set.
using Foundation;
using ObjCRuntime;

namespace AVFoundation;

public enum AVAudioSessionCategory { Ambient, SoloAmbient, Playback, Record, PlayAndRecord }

public sealed class AVAudioSession : NSObject
{
    static readonly AVAudioSession Shared = new();
    public static AVAudioSession SharedInstance() => Shared;

    public void RequestRecordPermission(Action<bool> responseCallback)
    {
        var granted = Host.Setting("TORVETO_MICROPHONE", "granted") == "granted";
        Host.Print($"microphone permission {(granted ? "granted" : "denied")}");
        ThreadPool.QueueUserWorkItem(_ => responseCallback(granted));
    }

    public NSError? SetCategory(AVAudioSessionCategory category) { Host.Print($"audio session category {category}"); return null; }
    public NSError? SetActive(bool beActive) { Host.Print($"audio session active {beActive}"); return null; }
}

public sealed class AudioSettings
{
    public double? SampleRate { get; set; }
    public int? NumberChannels { get; set; }
    public int? LinearPcmBitDepth { get; set; }
}

public sealed class AVAudioRecorder : NSObject
{
    /// <summary>The WAV file the microphone hears (16 kHz mono 16-bit), set by the typed `mic FILE` line.</summary>
    internal static string? Microphone;

    readonly NSUrl _url;
    string? _heard;

    AVAudioRecorder(NSUrl url) => _url = url;

    public static AVAudioRecorder? Create(NSUrl url, AudioSettings settings, out NSError? error)
    {
        error = null;
        return new AVAudioRecorder(url);
    }

    public bool Record()
    {
        _heard = Microphone;
        var ok = _heard != null && File.Exists(_heard);
        Host.Print(ok ? $"recording {_url.Path}" : "recorder could not start: no microphone input (mic FILE)");
        return ok;
    }

    public void Stop()
    {
        if (_heard == null) return;
        File.Copy(_heard, _url.Path!, overwrite: true);
        Host.Print($"recording stopped {_url.Path}");
    }
}
