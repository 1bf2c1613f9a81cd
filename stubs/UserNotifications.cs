// Stand-in for Apple's UserNotifications (stubs/): only the types and members the app calls. Keeps the
// pending requests and prints each delivery, schedule and removal. The user's earlier answer is the
// setting TORVETO_NOTIFICATIONS (notDetermined, denied or authorized).
using Foundation;
using ObjCRuntime;
using UIKit;

namespace UserNotifications;

public enum UNAuthorizationStatus { NotDetermined, Denied, Authorized, Provisional, Ephemeral }

[Flags]
public enum UNAuthorizationOptions { None = 0, Badge = 1, Sound = 2, Alert = 4 }

public sealed class UNNotificationSettings : NSObject { public UNAuthorizationStatus AuthorizationStatus { get; init; } }
public sealed class UNNotificationSound : NSObject { public static UNNotificationSound Default { get; } = new(); }
public abstract class UNNotificationTrigger : NSObject;

public class UNNotificationContent : NSObject
{
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public UNNotificationSound? Sound { get; set; }
}

public sealed class UNMutableNotificationContent : UNNotificationContent;

public sealed class UNCalendarNotificationTrigger(NSDateComponents dateComponents) : UNNotificationTrigger
{
    public NSDateComponents DateComponents { get; } = dateComponents;
    /// <summary>
    /// The repeats flag is dropped here, while UserNotifications keeps it and fires the trigger
    /// again at each matching date.
    /// </summary>
    public static UNCalendarNotificationTrigger CreateTrigger(NSDateComponents dateComponents, bool repeats) => new(dateComponents);
}

public sealed class UNNotificationRequest(string identifier, UNNotificationContent content, UNNotificationTrigger? trigger) : NSObject
{
    public string Identifier { get; } = identifier;
    public UNNotificationContent Content { get; } = content;
    public UNNotificationTrigger? Trigger { get; } = trigger;
    public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger? trigger) => new(identifier, content, trigger);
}

public sealed class UNUserNotificationCenter : NSObject
{
    public static UNUserNotificationCenter Current { get; } = new();

    readonly Dictionary<string, UNNotificationRequest> _pending = new();

    static UNAuthorizationStatus Status
        => Enum.Parse<UNAuthorizationStatus>(Host.Setting("TORVETO_NOTIFICATIONS", "notDetermined"), ignoreCase: true);

    /// <summary>
    /// The completion handler is never called here, while UserNotifications calls it once the
    /// request is added or fails.
    /// </summary>
    public void AddNotificationRequest(UNNotificationRequest request, Action<NSError>? completionHandler)
    {
        var when = "now";
        if (request.Trigger is UNCalendarNotificationTrigger { DateComponents: var c })
        {
            lock (_pending) _pending[request.Identifier] = request;
            when = $"at {c.Year:0000}-{c.Month:00}-{c.Day:00} {c.Hour:00}:{c.Minute:00}:{c.Second:00}";
        }
        var shown = Status == UNAuthorizationStatus.Authorized ? "" : " (not shown: notifications not allowed)";
        Host.Print($"notification {request.Identifier} \"{request.Content.Title}\" \"{request.Content.Body}\" {when}{shown}");
    }

    public void RemoveAllPendingNotificationRequests()
    {
        int count;
        lock (_pending) { count = _pending.Count; _pending.Clear(); }
        Host.Print($"pending notifications removed ({count})");
    }

    /// <summary>
    /// This only prints a line here, while UserNotifications takes the app's delivered
    /// notifications out of Notification Center.
    /// </summary>
    public void RemoveAllDeliveredNotifications() => Host.Print("delivered notifications removed");

    /// <summary>Answers on a background thread, as iOS does.</summary>
    public void GetNotificationSettings(Action<UNNotificationSettings> completionHandler)
    {
        var settings = new UNNotificationSettings { AuthorizationStatus = Status };
        ThreadPool.QueueUserWorkItem(_ => completionHandler(settings));
    }

    /// <summary>Asks the user once with the system's prompt; later calls answer with the earlier choice.</summary>
    public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError?> completionHandler)
    {
        if (Status != UNAuthorizationStatus.NotDetermined)
        {
            completionHandler(Status == UNAuthorizationStatus.Authorized, null);
            return;
        }
        var prompt = UIAlertController.Create("“行知”想给你发送通知", $"system prompt ({options})", UIAlertControllerStyle.Alert);
        foreach (var (title, answer) in new[] { ("不允许", UNAuthorizationStatus.Denied), ("允许", UNAuthorizationStatus.Authorized) })
            prompt.AddAction(UIAlertAction.Create(title, UIAlertActionStyle.Default, _ =>
            {
                Environment.SetEnvironmentVariable("TORVETO_NOTIFICATIONS", answer.ToString());
                completionHandler(answer == UNAuthorizationStatus.Authorized, null);
            }));
        Host.Invoke(() => Host.Present(prompt, null));
    }
}
