using UIKit;

namespace Torveto;

/// <summary>
/// The app's entry point: UIKit takes over with AppDelegate as the application delegate.
/// </summary>
public static class Program
{
    public static void Main(string[] args) => UIApplication.Main(args, null, typeof(AppDelegate));
}
