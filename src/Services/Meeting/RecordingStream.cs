using AVFoundation;
using Foundation;

namespace Torveto.Services.Meeting;

/// <summary>
/// Records the microphone with AVAudioRecorder to 16 kHz mono 16-bit WAV files in the
/// workspace's recordings folder, one file a recording.
/// </summary>
public sealed class RecordingStream
{
    readonly string _dir;
    AVAudioRecorder? _recorder;
    string? _path;

    public RecordingStream(string dir) { _dir = dir; }

    /// <summary>
    /// Sets the audio session up for recording and makes the recordings folder.
    /// </summary>
    public Task EnsureReadyAsync()
    {
        var session = AVAudioSession.SharedInstance();
        var error = session.SetCategory(AVAudioSessionCategory.Record) ?? session.SetActive(true);
        if (error != null) throw new InvalidOperationException(error.LocalizedDescription);
        Directory.CreateDirectory(_dir);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts a new recording file; throws when the recorder cannot start.
    /// </summary>
    public void Start()
    {
        _path = Path.Combine(_dir, $"meeting-{DateTime.Now:yyyyMMdd-HHmmss-fff}.wav");
        var settings = new AudioSettings { SampleRate = 16000, NumberChannels = 1, LinearPcmBitDepth = 16 };
        _recorder = AVAudioRecorder.Create(new NSUrl(_path, false), settings, out var error);
        if (_recorder == null || !_recorder.Record())
        {
            _recorder = null;
            throw new InvalidOperationException(error?.LocalizedDescription ?? L.Text("麦克风未能开始录音。"));
        }
    }

    /// <summary>
    /// Stops the recording and returns its file, or null when none is running.
    /// </summary>
    public string? Stop()
    {
        if (_recorder == null) return null;
        _recorder.Stop();
        _recorder = null;
        return _path;
    }
}
