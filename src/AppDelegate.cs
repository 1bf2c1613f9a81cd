using Foundation;
using UIKit;

namespace Torveto;

/// <summary>
/// Application delegate. 生死线教训：UI 不走 UIHostingSceneDelegate——那条路在这套环境里场景连不上窗口，
/// app 停在启动画面进不去；所以每个场景都交给 SceneDelegate，由它把 SwiftUI 的 UIHostingController
/// 放进一个常规 UIWindow。
/// </summary>
[Register("AppDelegate")]
public class AppDelegate : UIApplicationDelegate
{
    /// <summary>
    /// Starts the reminder scheduler and the watch bridge once per launch.
    /// </summary>
    public override bool FinishedLaunching(UIApplication application, NSDictionary? launchOptions)
    {
        IosReminderScheduler.Start();
        WatchBridge.Instance.Start();
        return true;
    }

    /// <summary>
    /// Every connecting scene is handled by SceneDelegate.
    /// </summary>
    public override UISceneConfiguration GetConfiguration(UIApplication application, UISceneSession connectingSceneSession, UISceneConnectionOptions options)
        => new("Default Configuration", connectingSceneSession.Role) { DelegateType = typeof(SceneDelegate) };
}
