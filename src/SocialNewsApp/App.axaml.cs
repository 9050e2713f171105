/*
 * Starts the Avalonia application: loads the markup, then on a classic desktop lifetime builds the
 * one window, whose content is a MainView bound to a MainViewModel over an API for the chosen
 * server address.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SocialNewsApp.Models;
using SocialNewsApp.ViewModels;
using SocialNewsApp.Views;

namespace SocialNewsApp
{
    public partial class App : Application
    {
        public override void Initialize() => AvaloniaXamlLoader.Load(this);

        /// <summary>
        /// Opens the main window over the server whose address is the first command-line
        /// argument, else the local one.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            // Only the classic desktop lifetime has Args and MainWindow, so on any other lifetime
            // no window is created here.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The pattern needs Args to be non-null with at least one entry; the first
                // argument is used as given, without checks, and with no arguments the built-in
                // local address is used.
                var address = desktop.Args is { Length: > 0 } args ? args[0] : "http://localhost:5000/api/";
                desktop.MainWindow = new Window
                {
                    Title = "Social News",
                    Content = new MainView { DataContext = new MainViewModel(new API(address)) },
                };
            }
            base.OnFrameworkInitializationCompleted();
        }
    }
}
