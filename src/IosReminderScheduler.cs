/*
 * Mirrors one-time reminders from ReminderStore into the system notification center. Start runs a
 * timer that routes each tick to the main thread and calls Reconcile there, and Stop disposes the
 * timer. Start, Stop and Reconcile share the _gate lock, so a restart never runs during a pass.
 * Each pass clears the app's delivered and pending notifications and re-adds one
 * calendar-triggered request per qualifying reminder.
 */
using System;
using System.Linq;
using System.Threading;
using Foundation;
using UIKit;
using UserNotifications;
using Torveto.Services.Reminder;

namespace Torveto
{
    public static class IosReminderScheduler
    {
        private static Timer? _timer;
        private static readonly object _gate = new();

        public static void Start()
        {
            lock (_gate)
            {
                // 每 60 秒轮询一次提醒（前台时生效）
                _timer?.Dispose();
                // A zero due time runs the first pass at once. Later ticks arrive on a thread-pool
                // thread, which is why the callback goes through SafeReconcile.
                _timer = new Timer(_ => SafeReconcile(), null, TimeSpan.Zero, TimeSpan.FromSeconds(60));
            }
        }

        public static void Stop()
        {
            lock (_gate)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private static void SafeReconcile()
        {
            NSRunLoop.Main.InvokeOnMainThread(() => Reconcile());
        }

        public static void Reconcile()
        {
            lock (_gate)
            {
                try
                {
                    // Only enabled reminders set to Once qualify, and only if they fall between
                    // one second and 90 days from now. A reminder 30 seconds ahead is kept, while
                    // a past one or one 100 days out gets no request.
                    var alerts = ReminderStore.GetAll()
                        .Where(x => x.Enabled && x.Repeat == ReminderRepeat.Once && x.RemindAt > DateTime.Now.AddSeconds(1) && x.RemindAt < DateTime.Now.AddDays(90))
                        .ToList();

                    var center = UNUserNotificationCenter.Current;
                    // Clearing first means reminders that were deleted, disabled or moved in the
                    // store lose their old request.
                    center.RemoveAllDeliveredNotifications();
                    center.RemoveAllPendingNotificationRequests();

                    foreach (var a in alerts)
                    {
                        var content = new UNMutableNotificationContent
                        {
                            Title = a.Title,
                            Body = string.IsNullOrWhiteSpace(a.Note) ? a.Title : a.Note,
                            Sound = UNNotificationSound.Default,
                        };
                        var comps = new NSDateComponents
                        {
                            Year = a.RemindAt.Year,
                            Month = a.RemindAt.Month,
                            Day = a.RemindAt.Day,
                            Hour = a.RemindAt.Hour,
                            Minute = a.RemindAt.Minute,
                            Second = a.RemindAt.Second,
                        };
                        var trigger = UNCalendarNotificationTrigger.CreateTrigger(comps, false);
                        // 截断 id 到 60 字符以内（原生通知 ID 建议保持短小）
                        var reqId = $"torveto-{(a.Id.Length > 40 ? a.Id[..40] : a.Id)}";
                        center.AddNotificationRequest(
                            UNNotificationRequest.FromIdentifier(reqId, content, trigger),
                            null);
                    }
                }
                catch { }
            }
        }
    }
}
