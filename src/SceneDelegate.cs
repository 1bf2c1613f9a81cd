using Foundation;
using UIKit;

namespace Torveto;

/// <summary>UIScene 窗口宿主。SwiftUI 作为 <c>UIHostingController</c> 嵌入一个常规
/// <c>UIWindow</c>——<b>不用</b> <c>UIHostingSceneDelegate</c>（那条路在这套环境里
/// 进不去 app：见 AppDelegate 头注释的生死线教训）。这是原生 SwiftUI 的通用嵌入做法。</summary>
[Register("SceneDelegate")]
public class SceneDelegate : UIResponder, IUIWindowSceneDelegate
{
    /// <summary>
    /// Exported as "window" so UIKit can read it; this reference also keeps the window alive after
    /// WillConnect returns.
    /// </summary>
    [Export("window")]
    public UIWindow? Window { get; set; }

    [Export("scene:willConnectToSession:options:")]
    public void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions)
    {
        // Scenes that are not window scenes get no UI.
        if (scene is not UIWindowScene windowScene) return;

        var rect = windowScene.CoordinateSpace.Bounds;
        // Setting WindowScene attaches the window to this scene, sized to the scene's bounds.
        var window = new UIWindow(rect) { WindowScene = windowScene };
        window.RootViewController = new UIHostingController(new AppShell());
        Window = window;
        window.MakeKeyAndVisible();
    }

    // Xamarin.iOS 要求实现这些 IUIWindowSceneDelegate 协议方法的 [Export]，否则
    // registrar 把该转发 trampoline 标成错 selector（构造期 puts 崩）。当前无需操作，
    // 空实现。
    [Export("sceneDidBecomeActive:")] public void DidBecomeActive(UIScene scene) { }
    [Export("sceneWillResignActive:")] public void WillResignActive(UIScene scene) { }
    [Export("sceneDidEnterBackground:")] public void DidEnterBackground(UIScene scene) { }
    [Export("sceneDidDisconnect:")] public void DidDisconnect(UIScene scene) { }
}
