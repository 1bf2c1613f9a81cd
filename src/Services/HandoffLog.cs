namespace Torveto.Services;

/// <summary>
/// Timestamped log of the watch handoff and transcription in LogDir()/handoff.log. Each note also
/// goes to the debug log.
/// </summary>
public static class HandoffLog
{
    static readonly object _gate = new();

    public static void Note(string text)
    {
        System.Diagnostics.Debug.WriteLine("[handoff] " + text);
        try
        {
            lock (_gate)
            {
                Directory.CreateDirectory(DesktopPresenterSetup.LogDir());
                File.AppendAllText(Path.Combine(DesktopPresenterSetup.LogDir(), "handoff.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}\n");
            }
        }
        catch { } // 日志写不进去不影响转写
    }
}
