// Stand-in for Apple's UIKit (stubs/): only the types and members the app calls. Alerts, sheets,
// opened URLs and the shown window print one line each through the host.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit;

public class UIResponder : NSObject;
public class UISceneSession : NSObject { public NSString Role { get; } = new("UIWindowSceneSessionRoleApplication"); }
public class UISceneConnectionOptions : NSObject;
/// <summary>
/// The name and session role are dropped here, while UIKit keeps them on the configuration as its
/// name and role.
/// </summary>
public class UISceneConfiguration(string? name, NSString sessionRole) : NSObject { public Type? DelegateType { get; set; } }
public class UIScene : UIResponder;
public class UIWindowScene : UIScene { public IUICoordinateSpace CoordinateSpace { get; } = new UIView(Host.Screen); }
public interface IUICoordinateSpace { CGRect Bounds { get; } }

public interface IUIWindowSceneDelegate
{
    void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions);
}

public class UIApplicationDelegate : UIResponder
{
    public virtual bool FinishedLaunching(UIApplication application, NSDictionary? launchOptions) => true;
    public virtual UISceneConfiguration GetConfiguration(UIApplication application, UISceneSession connectingSceneSession, UISceneConnectionOptions options)
        => new("Default Configuration", connectingSceneSession.Role);
}

public sealed class UIApplication : UIResponder
{
    public static UIApplication SharedApplication { get; } = new();

    /// <summary>The host's part of a launch, then the typed lines until end of input.</summary>
    public static void Main(string[] args, string? principalClassName, Type delegateType) => Host.Run(() =>
    {
        var appDelegate = (UIApplicationDelegate)Activator.CreateInstance(delegateType)!;
        appDelegate.FinishedLaunching(SharedApplication, null);
        var session = new UISceneSession();
        var options = new UISceneConnectionOptions();
        var config = appDelegate.GetConfiguration(SharedApplication, session, options);
        var sceneDelegate = (IUIWindowSceneDelegate)Activator.CreateInstance(config.DelegateType!)!;
        sceneDelegate.WillConnect(new UIWindowScene(), session, options);
    });

    public void OpenUrl(NSUrl url, NSDictionary options, Action<bool>? completion)
    {
        // Nothing is opened and the completion always gets true here, while UIKit reports whether
        // the URL could be opened.
        Host.Print($"open URL {url}");
        completion?.Invoke(true);
    }
}

public class UIView(CGRect frame) : UIResponder, IUICoordinateSpace
{
    readonly List<UIView> _subviews = new();
    bool _hidden;

    public UIView() : this(default(CGRect)) { }
    public CGRect Bounds { get; } = frame with { X = 0, Y = 0 };
    public UIColor? BackgroundColor { get; set; }
    public UIViewAutoresizing AutoresizingMask { get; set; }
    public UIView[] Subviews => _subviews.ToArray();
    public void AddSubview(UIView view) => _subviews.Add(view);

    public bool Hidden
    {
        get => _hidden;
        set
        {
            if (_hidden != value) Host.Print($"{GetType().Name} {(value ? "hidden" : "shown")}");
            _hidden = value;
        }
    }
}

public sealed class UIWindow(CGRect frame) : UIView(frame)
{
    public UIWindowScene? WindowScene { get; set; }
    public UIViewController? RootViewController { get; set; }

    public void MakeKeyAndVisible()
    {
        var root = RootViewController!;
        _ = root.View; // 显示即加载根视图
        var hosted = root.Children.Select(c => $" hosting {c.GetType().Name} with {string.Join(", ", c.View!.Subviews.Select(v => v.GetType().Name))}");
        Host.Print($"window shown {Bounds.Width}x{Bounds.Height}, root {root.GetType().Name}{string.Concat(hosted)}");
    }
}

public class UIViewController : UIResponder
{
    UIView? _view;
    internal readonly List<UIViewController> Children = new();

    /// <summary>Loads once, calling ViewDidLoad.</summary>
    public UIView? View
    {
        get
        {
            if (_view != null) return _view;
            _view = new UIView(Host.Screen);
            ViewDidLoad();
            return _view;
        }
    }

    public virtual void ViewDidLoad() { }

    /// <summary>
    /// The animated flag is ignored here, while UIKit animates the presentation when it is true.
    /// </summary>
    public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action? completionHandler)
        => Host.Present(viewControllerToPresent, completionHandler);

    internal virtual string Describe() => GetType().Name;
}

public sealed class UIColor : NSObject
{
    public static UIColor White { get; } = new();
    /// <summary>
    /// The components are ignored and each call gives a blank color here, while UIKit builds the
    /// color from the given values.
    /// </summary>
    public static UIColor FromRGB(int red, int green, int blue) => new();
    public static UIColor FromRGBA(int red, int green, int blue, int alpha) => new();
}

public enum UIFontWeight { Medium }
/// <summary>
/// Size and weight are ignored here, while UIKit returns the system font at that size and weight.
/// </summary>
public sealed class UIFont : NSObject { public static UIFont SystemFontOfSize(double size, UIFontWeight weight) => new(); }
public enum UITextAlignment { Left, Center, Right }

public class UILabel : UIView
{
    string? _text;
    public string? Text { get => _text; set { _text = value; Host.Print($"label \"{value}\""); } }
    public UIFont? Font { get; set; }
    public UIColor? TextColor { get; set; }
    public UITextAlignment TextAlignment { get; set; }
}

public enum UIActivityIndicatorViewStyle { Medium, Large }

/// <summary>
/// The style is ignored here, while UIKit sizes the spinner by it.
/// </summary>
public sealed class UIActivityIndicatorView(UIActivityIndicatorViewStyle style) : UIView
{
    public UIColor? Color { get; set; }
    public void StartAnimating() => Host.Print("spinner started");
    public void StopAnimating() => Host.Print("spinner stopped");
}

[Flags]
public enum UIViewAutoresizing { None = 0, FlexibleWidth = 2, FlexibleHeight = 16 }
public enum UIScrollViewContentInsetAdjustmentBehavior { Automatic, ScrollableAxes, Never, Always }
public sealed class UIScrollView : UIView { public UIScrollViewContentInsetAdjustmentBehavior ContentInsetAdjustmentBehavior { get; set; } }
public enum UITextFieldViewMode { Never, WhileEditing, UnlessEditing, Always }

public sealed class UITextField : UIView
{
    public string? Text { get; set; }
    public UITextFieldViewMode ClearButtonMode { get; set; }
}

public enum UIAlertActionStyle { Default, Cancel, Destructive }
public enum UIAlertControllerStyle { ActionSheet, Alert }

public sealed class UIAlertAction : NSObject
{
    public string Title { get; private init; } = "";
    internal Action<UIAlertAction>? Handler { get; private init; }
    /// <summary>
    /// The style is dropped here, while UIKit uses it to draw cancel and destructive buttons
    /// differently.
    /// </summary>
    public static UIAlertAction Create(string title, UIAlertActionStyle style, Action<UIAlertAction>? handler) => new() { Title = title, Handler = handler };
}

public sealed class UIAlertController : UIViewController
{
    internal readonly List<UIAlertAction> Actions = new();
    string? _title, _message;

    /// <summary>
    /// The preferred style is ignored here, while UIKit shows either an action sheet or an alert by
    /// it.
    /// </summary>
    public static UIAlertController Create(string? title, string? message, UIAlertControllerStyle preferredStyle)
        => new() { _title = title, _message = message };

    public UITextField[] TextFields { get; private set; } = [];
    public void AddAction(UIAlertAction action) => Actions.Add(action);

    public void AddTextField(Action<UITextField> configurationHandler)
    {
        var field = new UITextField();
        configurationHandler(field);
        TextFields = [.. TextFields, field];
    }

    internal override string Describe()
        => $"alert \"{_title}\": {_message?.Replace("\n", " / ")} [{string.Join(" | ", Actions.Select(a => a.Title))}]"
           + string.Concat(TextFields.Select(f => $" field \"{f.Text}\""));
}

public sealed class UIPopoverPresentationController : NSObject
{
    public UIView? SourceView { get; set; }
    public CGRect SourceRect { get; set; }
}

public sealed class UIActivityViewController(NSObject[] activityItems, NSObject[]? applicationActivities) : UIViewController
{
    /// <summary>Null on an iPhone, where the sheet is not a popover.</summary>
    public UIPopoverPresentationController? PopoverPresentationController => null;

    internal override string Describe() => $"share sheet {string.Join(", ", activityItems.Select(i => i.ToString()))}";
}
