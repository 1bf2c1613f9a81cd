// Stand-in for Apple's SwiftUI and CoreGraphics (stubs/): only the types and members the app calls.
using UIKit;

namespace CoreGraphics
{
    public readonly record struct CGRect(double X, double Y, double Width, double Height);
}

namespace SwiftUI
{
    public interface View;

    /// <summary>A SwiftUI view that wraps a UIKit view controller.</summary>
    public interface UIViewControllerRepresentable : View
    {
        UIViewController MakeUIViewController();
    }

    /// <summary>Hosts a SwiftUI view; a wrapped controller becomes its child when the view loads.</summary>
    public class UIHostingController(View rootView) : UIViewController
    {
        public override void ViewDidLoad()
        {
            if (rootView is not UIViewControllerRepresentable wrapper) return;
            var child = wrapper.MakeUIViewController();
            Children.Add(child);
            View!.AddSubview(child.View!);
        }
    }
}
