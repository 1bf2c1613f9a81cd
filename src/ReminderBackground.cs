using UserNotifications;

namespace Torveto;

/// <summary>
/// System notifications for the page's reminders.
/// </summary>
public static class ReminderBackground
{
    /// <summary>
    /// Delivers a notification now: a request without a trigger fires at once.
    /// </summary>
    public static void Notify(string title, string body)
    {
        var content = new UNMutableNotificationContent
        {
            Title = title,
            Body = body,
            Sound = UNNotificationSound.Default,
        };
        UNUserNotificationCenter.Current.AddNotificationRequest(
            UNNotificationRequest.FromIdentifier($"torveto-now-{Guid.NewGuid():N}", content, null),
            null);
    }

    public static string NotificationEnabledHint()
        => L.Text("提醒需要通知权限。请在 iPhone 设置 → 行知 → 通知中开启「允许通知」，提醒才能按时送达。");

    /// <summary>
    /// Asks the system for alert, sound and badge permission; the system prompts only once.
    /// </summary>
    public static void RequestAuthorization()
        => UNUserNotificationCenter.Current.RequestAuthorization(
            UNAuthorizationOptions.Alert | UNAuthorizationOptions.Sound | UNAuthorizationOptions.Badge,
            (granted, error) => System.Diagnostics.Debug.WriteLine($"[notify] authorization granted={granted}"));
}
