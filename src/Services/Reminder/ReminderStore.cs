using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torveto.Services.Reminder;

public enum ReminderRepeat
{
    Once,
    Daily,
}

/// <summary>
/// One reminder the workspace keeps. RemindAt is local time.
/// </summary>
public sealed class ReminderItem
{
    DateTime _remindAt;

    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string? Note { get; set; }

    public DateTime RemindAt
    {
        get => _remindAt;
        set => _remindAt = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
    }

    public ReminderRepeat Repeat { get; set; }
    public bool Enabled { get; set; }
}

/// <summary>
/// Reads the reminders the workspace keeps in reminders.json, a JSON array in the workspace folder.
/// </summary>
public static class ReminderStore
{
    static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// A missing file is an empty list; a malformed one throws.
    /// </summary>
    public static List<ReminderItem> GetAll()
    {
        var path = Path.Combine(DesktopPresenterSetup.PresenterHome(), "reminders.json");
        if (!File.Exists(path)) return new();
        return JsonSerializer.Deserialize<List<ReminderItem>>(File.ReadAllText(path), _json) ?? new();
    }
}
