using AVFoundation;

namespace Torveto;

/// <summary>
/// Microphone permission through AVAudioSession's record permission.
/// </summary>
public static class MicAuth
{
    /// <summary>
    /// Asks for record permission (the system prompts only the first time) and returns whether
    /// it was granted.
    /// </summary>
    public static Task<bool> TryRequestAsync()
    {
        var done = new TaskCompletionSource<bool>();
        AVAudioSession.SharedInstance().RequestRecordPermission(granted => done.TrySetResult(granted));
        return done.Task;
    }
}
