using UIKit;

namespace Torveto;

/// <summary>
/// The SwiftUI root view. It wraps MainViewController, which hosts the workspace.
/// </summary>
public sealed class AppShell : UIViewControllerRepresentable
{
    public UIViewController MakeUIViewController() => new MainViewController();
}
