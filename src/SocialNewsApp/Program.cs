/*
 * Starts Avalonia with App on the desktop lifetime and passes args through, so the first argument
 * becomes the server address.
 */
using Avalonia;

namespace SocialNewsApp
{
    internal class Program
    {
        public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont();
    }
}
